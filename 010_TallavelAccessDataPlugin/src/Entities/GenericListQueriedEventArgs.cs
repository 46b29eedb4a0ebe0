/*
 * Read-only event data for a queried list: the items, the system they belong to and a validity
 * flag that defaults to true, so callers pass false only to mark the result invalid.
 */
using System;

namespace Tallavel.Access.DataPlugin.Entities
{
    public class GenericListQueriedEventArgs<T> : EventArgs
    {
        public GenericListQueriedEventArgs(int systemId, T[] content, bool isValid = true)
        {
            this.Content = content;
            this.IsValid = isValid;
            this.SystemId = systemId;
        }

        public T[] Content { get; }

        public bool IsValid { get; }

        public int SystemId { get; }

        public static GenericListQueriedEventArgs<T> Create(int accessUserId, T[] content, bool isValid = true) => new GenericListQueriedEventArgs<T>(accessUserId, content, isValid);
    }
}
