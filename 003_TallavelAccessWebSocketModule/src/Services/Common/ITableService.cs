/*
 * Shared contract for record-table services: each request method returns a Guid, and retrieved
 * records, pushed updates, and subscribe or delete responses are reported through events.
 */
namespace Tallavel.Access.WebSocketModule.Services.Common
{
    using System;
    using System.Collections.Generic;

    using Scaffolding;

    public interface ITableService<T> : ICommonService
        where T : BaseRecord
    {
        event EventHandler<ItemListRetrievedEventArgs<T>> TableRecordsRetrieved;

        event EventHandler<TableRecordUpdateReceivedEventArgs<T>> TableUpdateReceived;

        event EventHandler<RequestResponseEventArgs> SubscribeRequestResponseReceived;

        event EventHandler<RequestResponseEventArgs> RecordDeleteResponseReceived;

        Guid RetrieveTableRecords();

        Guid SubscribeTable();

        Guid UnsubscribeTable();

        /// <summary>
        /// Records can be deleted either as record objects or by their Guids.
        /// </summary>
        Guid DeleteRecords(in IReadOnlyCollection<T> records);
        Guid DeleteRecords(in IReadOnlyCollection<Guid> records);
    }
}
