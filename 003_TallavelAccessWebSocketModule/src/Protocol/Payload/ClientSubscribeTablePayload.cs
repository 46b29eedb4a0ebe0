/*
 * Subscribe reply carrying rows of type T in Value, with the record table named by TableId and
 * Table.
 */
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class ClientSubscribeTablePayload<T>
        : ClientSubscribePayload<T>
        where T : class
    {
        public RecordTableType TableId { get; set; }

        public RecordTableType Table { get; set; }

        public T[] Value { get; set; }
    }
}
