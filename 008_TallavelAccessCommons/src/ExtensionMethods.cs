/*
 * Small helpers on ObservableCollection and object: removing items by predicate, copying a tail of
 * a collection into an array, and a type test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace Tallavel.Access.Commons
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns -1 for a null collection, otherwise the number of items removed, which is 0 when
        /// nothing matches.
        /// </summary>
        public static int Remove<T>(this ObservableCollection<T> coll, Func<T, bool> condition)
        {
            if (coll == null)
            {
                return -1;
            }

            // Matches are copied to a list first, because removing from the collection while Where
            // still enumerates it would throw; each Remove then raises its own change
            // notification.
            var itemsToRemove = coll.Where(condition).ToList();

            foreach (var itemToRemove in itemsToRemove)
            {
                coll.Remove(itemToRemove);
            }

            return itemsToRemove.Count;
        }


        public static T[] ToArray<T>(this ObservableCollection<T> collection, int startIndex)
        {
            if (collection == null)
            {
                return null;
            }

            // Copies the elements from startIndex to the end: with 5 items and startIndex 2, the
            // result holds items 2, 3 and 4, and startIndex must lie between 0 and Count.
            var buffer = new T[collection.Count - startIndex];

            Array.Copy(collection.ToArray(), startIndex, buffer, 0, collection.Count - startIndex);

            return buffer;
        }


        /// <summary>
        /// Determines if an object is a certain type
        /// </summary>
        public static bool IsA<T>(this Object obj)
        {
            return obj is T;
        }
    }
}
