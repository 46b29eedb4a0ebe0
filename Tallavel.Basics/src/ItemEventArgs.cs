/*
 * Carries a single item as event data, which ItemEventHandler<T> hands to subscribers along with
 * the sender.
 */
namespace Tallavel.Basics
{
    using System;

    /// <summary>
    /// Event data carrying one item.
    /// </summary>
    public class ItemEventArgs<T> : EventArgs
    {
        public ItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; protected set; }

        /// <summary>
        /// A bare item converts implicitly, each time into a new instance.
        /// </summary>
        public static implicit operator ItemEventArgs<T>(T item)
        {
            return new ItemEventArgs<T>(item);
        }
    }

    public delegate void ItemEventHandler<T>(object sender, ItemEventArgs<T> e);
}
