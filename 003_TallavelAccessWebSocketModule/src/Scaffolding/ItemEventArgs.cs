/*
 * Wraps one value as event arguments; the implicit conversion lets a bare value of type T be
 * passed wherever these arguments are expected.
 */
using System;

namespace Tallavel.Access.WebSocketModule.Scaffolding
{
    internal class ItemEventArgs<T> : EventArgs
    {
        public ItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; protected set; }

        public static implicit operator ItemEventArgs<T>(T item)
        {
            return new ItemEventArgs<T>(item);
        }
    }
}
