/*
 * Asks for records to be deleted from one table of an entity; each record is named only by its
 * Guid, wrapped in RecordGuidItem.
 */
using System;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class TableDeleteRecordPayload
    {
        public string EntityId { get; set; }

        public RecordTableType TableId { get; set; }

        public RecordGuidItem[] Record { get; set; }
    }

    internal class RecordGuidItem
    {
        /// <summary>
        /// The only constructor requires a Guid, so RecordGuidItem has no parameterless
        /// constructor.
        /// </summary>
        public RecordGuidItem(Guid guid) {
            Guid = guid;
        }

        public Guid Guid { get; set; }
    }
}
