namespace Tallavel.Basics.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class PredicateContainsExtensions
    {
        /// <summary>
        /// True when any item of the sequence matches the predicate.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return items.Any(predicate);
        }
    }
}
