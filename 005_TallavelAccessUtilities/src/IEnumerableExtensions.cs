/*
 * Extension methods that compare two sequences, pairing items with an isSame predicate and
 * classifying each pair with an isEqual predicate. The two shorter overloads forward to the
 * four-argument one, passing one function for both roles. Left items with no partner go to
 * Removed, right items with no partner go to Added, and each matched left is stored in Equal or
 * Different, keyed by the left item.
 */
namespace Tallavel.Access.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class IEnumerableExtensions
    {
        public static CompareResult<T, T> Compare<T>(this IEnumerable<T> left, IEnumerable<T> right)
        {
            return Compare(left, right, (x,y) => x.Equals(y));
        }

        public static CompareResult<T, TRight> Compare<T, TRight>(this IEnumerable<T> left, IEnumerable<TRight> right, Func<T, TRight, bool> isEqual)
        {
            return Compare(left, right, isEqual, isEqual);
        }

        public static CompareResult<TLeft, TRight> Compare<TLeft, TRight>(this IEnumerable<TLeft> leftList, IEnumerable<TRight> rightList, Func<TLeft, TRight, bool> isEqual, Func<TLeft, TRight, bool> isSame)
        {
            var compareResult = new CompareResult<TLeft, TRight>();

            // Reuses the input when it is already an array; otherwise copies it once so that the
            // loops below can scan it repeatedly.
            var lefts = leftList as TLeft[] ?? leftList.ToArray();
            // Example: for left [a,b] and right [b,c], a has no match and goes to Removed; c then
            // goes to Added, and b is classified in the loop.
            compareResult.Removed.AddRange(lefts.Where(x => !rightList.Any(y => isSame(x, y))));

            var rights = rightList as TRight[] ?? rightList.ToArray();
            compareResult.Added.AddRange(rights.Where(x => !lefts.Any(y => isSame(y, x))));

            foreach (var left in lefts)
            {
                // Each left takes only its first match. Two equal lefts with the same match share
                // one dictionary entry.
                var right = rights.FirstOrDefault(x => isSame(left, x));
                // FirstOrDefault cannot tell "no match" from a match that equals default, so this
                // separate check decides whether a partner exists.
                if (!rights.Any(x => isSame(left, x)))
                    continue;

                //equal Or changed
                if (isEqual == null)
                    continue;

                if (!isEqual(left, right))
                    compareResult.Different[left] = right;
                else
                    compareResult.Equal[left] = right;
            }
            return compareResult;
        }
    }


}
