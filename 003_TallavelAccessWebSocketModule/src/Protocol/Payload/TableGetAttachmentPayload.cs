/*
 * Requests one attachment file from an entity's record table, the table chosen by RecordTableType.
 */
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class TableGetAttachmentPayload
    {
        public string EntityId { get; set; }

        public RecordTableType TableId { get; set; }

        public string File { get; set; }
    }
}
