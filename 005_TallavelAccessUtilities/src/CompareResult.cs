/*
 * Holds the result of comparing two collections: matched pairs split into Equal and Different,
 * plus unmatched items from each side; only Removed, Added and Different count as differences.
 */
namespace Tallavel.Access.Utilities
{
    using System.Collections.Generic;

    public class CompareResult<TLeft, TRight>
    {
        public Dictionary<TLeft, TRight> Equal { get; } = new Dictionary<TLeft, TRight>();

        public Dictionary<TLeft, TRight> Different { get; } = new Dictionary<TLeft, TRight>();

        public List<TLeft> Removed { get; } = new List<TLeft>();

        public List<TRight> Added { get; } = new List<TRight>();

        public bool IsSame => TotalDifferences == 0;

        public int TotalDifferences => Removed.Count + Added.Count + Different.Count;
    }
}
