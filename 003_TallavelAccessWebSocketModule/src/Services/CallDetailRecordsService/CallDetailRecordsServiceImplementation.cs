/*
 * Specializes the generic table service for call detail records by passing
 * RecordTableType.CallDetail to the base along with the connection and envelope service; beyond
 * that it only maps the interface's two delete overloads.
 */
using System;
using System.Collections.Generic;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService
{
    internal sealed class CallDetailRecordsServiceImplementation : TableServiceBaseImplementation<CallDetailRecord>, ICallDetailRecordsService
    {
        public CallDetailRecordsServiceImplementation(ILogger loggerParam,
                                                      ClientInfo clientInfo,
                                                      WebSocketConnection webSocketConnection,
                                                      IEnvelopeService envelopeServiceParam)
            : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam, RecordTableType.CallDetail)
        {
        }

        /// <summary>
        /// Explicit interface implementations forward to the inherited DeleteRecords overload with
        /// the same parameter type, one taking records and one their Guids, and return its Guid
        /// unchanged.
        /// </summary>
        Guid ITableService<CallDetailRecord>.DeleteRecords(in IReadOnlyCollection<CallDetailRecord> records)
        {
            return DeleteRecords(in records);
        }

        Guid ITableService<CallDetailRecord>.DeleteRecords(in IReadOnlyCollection<Guid> records)
        {
            return DeleteRecords(in records);
        }
    }
}
