/*
 * Requests one record table, chosen by RecordTableType, for an entity.
 */
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class TableGetPayload
    {
        public string EntityId { get; set; }

        public RecordTableType TableId { get; set; }
    }
}
