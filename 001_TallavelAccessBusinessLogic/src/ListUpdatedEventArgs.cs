/*
 * Event data describing a list change as three sets: added, deleted and updated items. The
 * constructor copies each sequence into an array at once, so lazy queries run a single time and
 * later changes to the source collections do not show. Create is a shorthand for that constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallavel.Access.BusinessLogic
{
    public class ListUpdatedEventArgs<T> : EventArgs
    {
        public ListUpdatedEventArgs(IEnumerable<T> addedItems, IEnumerable<T> deletedItems, IEnumerable<T> updatedItems)
        {
            AddedItems = addedItems.ToArray();
            DeletedItems = deletedItems.ToArray();
            UpdatedItems = updatedItems.ToArray();
        }

        public IReadOnlyList<T> AddedItems { get; }
        public IReadOnlyList<T> DeletedItems { get; }
        public IReadOnlyList<T> UpdatedItems { get; }

        public static ListUpdatedEventArgs<T> Create(IEnumerable<T> addedItems, IEnumerable<T> deletedItems, IEnumerable<T> updatedItems)
            => new ListUpdatedEventArgs<T>(addedItems, deletedItems, updatedItems);
    }
}
