/*
 * ObservableCollection that sorts itself in place by a key selector, either by direction or with a
 * custom comparer. Items are moved one at a time, so bound views get Move notifications instead of
 * a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Tallavel.Access.Commons.Other
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    this.ApplySort(Items.OrderBy(keySelector));
                    break;
                case ListSortDirection.Descending:
                    this.ApplySort(Items.OrderByDescending(keySelector));
                    break;
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            ApplySort(Items.OrderBy(keySelector, comparer));
        }

        private void ApplySort(IEnumerable<T> sortedItems)
        {
            // Materialized first, because the moves below change Items, which OrderBy reads
            // lazily.
            var sortedItemsList = sortedItems.ToList();

            foreach (var item in sortedItemsList)
            {
                // Example: [c,a,b] ascending: a moves 1→0 giving [a,c,b], then b moves 2→1 giving
                // [a,b,c], and c stays at 2.
                Move(IndexOf(item), sortedItemsList.IndexOf(item));
            }
        }
    }
}
