/*
 * Holds one tracked request: the id, item and value are fixed by the constructor, while the system
 * id, command, parameter and data are set later; the three type parameters type the item, value
 * and data elements.
 */
using Tallavel.Access.DataPlugin.AccessMessages;
using System;

namespace Tallavel.Access.DataPlugin.Services
{
    internal class TrackRequestItem<T,TU,TV>
    {
        /// <summary>
        /// Starts empty rather than null, while Data stays null until assigned.
        /// </summary>
        public string Parameter { get; set; } = string.Empty;
        public TrackRequestItem(Guid requestId, T item, TU value)
        {
            RequestId = requestId;
            Item = item;
            Value = value;
        }

        public Guid RequestId { get; }

        public int SystemId { get; set; }

        public MetaCommand Command { get; set; }

        public T Item { get; }

        public TU Value { get; }

        public TV[] Data { get; set; }
    }
}
