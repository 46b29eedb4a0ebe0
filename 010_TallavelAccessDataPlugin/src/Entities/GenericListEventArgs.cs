/*
 * Event data carrying an array of items and the system id they came from; Create names that id
 * accessUserId but stores it as SystemId, and Content stays settable.
 */
using System;

namespace Tallavel.Access.DataPlugin.Entities
{
    public class GenericListEventArgs<T> : EventArgs
    {
        internal GenericListEventArgs(int systemId, T[] content)
        {
            this.SystemId = systemId;
            this.Content = content;
        }

        public T[] Content { get; set; }

        public int SystemId { get; }

        public static GenericListEventArgs<T> Create(int accessUserId, T[] content) => new GenericListEventArgs<T>(accessUserId, content);
    }
}
