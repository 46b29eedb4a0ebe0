/*
 * Reply to a record-table subscription, listing the tables and giving a success flag.
 */
using System.Collections.Generic;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class ClientSubscribeTableResponsePayload
    {
        public List<RecordTableType> Tables { get; set; }

        public bool Result { get; set; }
    }
}
