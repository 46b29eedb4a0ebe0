/*
 * Keeps an observable list of call detail records in step with a server-side table reached through
 * the web socket call detail records service. Control runs as a chain: an initialization message
 * aimed at this handler subscribes to the table, the subscription response triggers a full
 * retrieval, and the retrieved records are diffed into the list on the dispatcher thread. Live
 * Create and Remove updates are then applied one at a time. A record counts as unacknowledged when
 * it is an incoming, unsuccessful call newer than the journal tracker's timestamp. After each
 * change the handler publishes a journal message with the newest unacknowledged records. The list
 * is guarded by a static lock, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.JournalViewTrackerService;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services;
using Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;

internal sealed class CallDetailRecordHandlerImplementation : MessageEnabledBaseHandler, ICallDetailRecordHandler
{
    private readonly ICallDetailRecordsService callDetailRecordsService_;
    private readonly IJournalViewTrackerService journalViewTrackerService_;
    /// <summary>
    /// Static, so all instances of this handler share one lock around CallDetailRecordList.
    /// </summary>
    private static readonly object callDetailRecordListBolt_ = new();

    /// <summary>
    /// The journal tracker is initialized on the first successful retrieval. Initialize resets this
    /// flag so the next session initializes the tracker again.
    /// </summary>
    private bool isTrackerInitialized_;
    private bool isDisposed_;

    public ObservableCollection<CallDetailRecordViewModel> CallDetailRecordList { get; } = new();

    public CallDetailRecordHandlerImplementation(
        ILogger logger,
        Dispatcher dispatcher,
        SessionData sessionData,
        SharedData sharedData,
        AppCommons appCommons,
        IBusinessLogicServiceFactory businessLogicServiceFactory,
        IWebSocketUserAgent webSocketUserAgent,
        IMessageManager messageManager)
        : base(logger, dispatcher, sessionData, sharedData, appCommons, messageManager)
    {
        callDetailRecordsService_ = webSocketUserAgent.CallDetailRecordsService;
        journalViewTrackerService_ = businessLogicServiceFactory.CreateIJournalViewTrackerService();

        // These four handlers are detached in Dispose(bool).
        callDetailRecordsService_.TableUpdateReceived += CallDetailRecordsService_TableUpdateReceived;
        callDetailRecordsService_.SubscribeRequestResponseReceived += CallDetailRecordsService_SubscribeRequestResponseReceived;
        callDetailRecordsService_.RecordDeleteResponseReceived += CallDetailRecordsService_RecordDeleteResponseReceived;
        callDetailRecordsService_.TableRecordsRetrieved += CallDetailRecordsService_TableRecordsRetrieved;

        // Starts the subscribe, retrieve and sync chain once a matching initialization message
        // arrives.
        messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(this, DomainLogicHandlerInitializationRequestedMessageReceived);
    }

    public override string DisplayName => nameof(ICallDetailRecordHandler);

    /// <summary>
    /// The explicit interface member forwards to the public method, so both entry points behave the
    /// same.
    /// </summary>
    Result ICallDetailRecordHandler.RemoveCallDetailRecords(in ReadOnlyCollection<CallDetailRecordViewModel> recordsToDelete)
    {
        return RemoveCallDetailRecords(in recordsToDelete);
    }

    public Result RetrieveCallDetailRecords()
    {
        Logger.Info("Retrieving CallDetailRecord from server");
        // Guid.Empty means no request went out. Any other id identifies the request whose result
        // comes back through TableRecordsRetrieved.
        var requestId = callDetailRecordsService_.RetrieveTableRecords();

        if (Equals(requestId, Guid.Empty))
        {
            Logger.Warn("Failed to retrieve CallDetailRecord listing.");
            return Result.Fail("Unable to retrieve CallDetailRecords");
        }

        Logger.Debug("Retrieving CallDetailRecord list, request [{0}]", requestId);
        return Result.Ok();
    }

    public Result RemoveCallDetailRecords(in ReadOnlyCollection<CallDetailRecordViewModel> recordsToDelete)
    {
        // An empty collection is rejected before any request is sent.
        if (!recordsToDelete.Any())
        {
            return Result.Fail("Cannot remove empty record list.");
        }

        Logger.Info("Removing [{0}] CallDetailRecords", recordsToDelete.Count);
        // Only the record ids go to the server, and the list is left as it is. Entries leave the
        // list only on a Remove table update or when a later retrieval no longer contains them.
        var requestId = callDetailRecordsService_.DeleteRecords(recordsToDelete.Select(x => x.Id).ToArray());

        if (Equals(requestId, Guid.Empty))
        {
            Logger.Warn("Failed to remove CallDetailRecord listing.");
            return Result.Fail("Unable to remove CallDetailRecords");
        }

        Logger.Debug("Removing CallDetailRecord list, request [{0}]", requestId);
        return Result.Ok();
    }

    public Result AcknowledgeCallDetailsRecords()
    {
        // The stored timestamp moves forward first, so records created later are compared against
        // the new value in the unacknowledged check.
        journalViewTrackerService_.UpdateCallDetailRecordTimeStamp();

        foreach (var callDetailRecordViewModel in CallDetailRecordList.Where(x => x.IsUnacknowledged))
        {
            callDetailRecordViewModel.IsUnacknowledged = false;
        }

        // Every flag is now false, so this sends the journal message that carries no records.
        CheckForMissedCalls();

        return Result.Ok();
    }

    public override void Initialize()
    {
        base.Initialize();
        
        lock (callDetailRecordListBolt_)
        {
            CallDetailRecordList.Clear();                
        }

        isTrackerInitialized_ = false;
    }

    /// <summary>
    /// Unlike Initialize, this leaves isTrackerInitialized_ set.
    /// </summary>
    public override void CleanUp()
    {
        lock (callDetailRecordListBolt_)
        {
            CallDetailRecordList.Clear();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A second call returns at once. Event handlers are detached only when dispose is true.
    /// </summary>
    private void Dispose(bool dispose)
    {
        if (isDisposed_)
        {
            return;
        }

        if (dispose && callDetailRecordsService_ != null)
        {
            callDetailRecordsService_.TableUpdateReceived -= CallDetailRecordsService_TableUpdateReceived;
            callDetailRecordsService_.SubscribeRequestResponseReceived -= CallDetailRecordsService_SubscribeRequestResponseReceived;
            callDetailRecordsService_.RecordDeleteResponseReceived -= CallDetailRecordsService_RecordDeleteResponseReceived;
            callDetailRecordsService_.TableRecordsRetrieved -= CallDetailRecordsService_TableRecordsRetrieved;
        }

        isDisposed_ = true;
    }

    private void CallDetailRecordsService_TableRecordsRetrieved(object sender, ItemListRetrievedEventArgs<CallDetailRecord> e)
    {
        // A failed retrieval leaves the list untouched but still reports the handler through
        // VerifyHandlerInitialization.
        if (e.HasFailed)
        {
            VerifyHandlerInitialization(InitializedHandler.CallDetailRecordHandler);
            return;
        }

        // The tracker must be ready before the diff, because new view models compare against its
        // CallDetailRecordTimeStamp.
        if (!isTrackerInitialized_)
        {
            journalViewTrackerService_.Initialize();
            isTrackerInitialized_ = true;

        }
        var receivedDictionary = e.RetrievedItems.SafeToDictionary(x => x.Id, x => x);

        // The ObservableCollection belongs to the dispatcher thread. The sync runs inline when
        // already on it and is queued otherwise.
        if (Dispatcher.CheckAccess())
        {
            OnCallDetailRecordUpdateReceived(receivedDictionary);
        }
        else
        {
            Dispatcher.InvokeAsync(() => OnCallDetailRecordUpdateReceived(receivedDictionary));
        }
    }

    private void CallDetailRecordsService_RecordDeleteResponseReceived(object sender, RequestResponseEventArgs e)
    {
        Logger.Debug("Removing CallDetailRecord request [{0}] has {1}", e.RequestId, e.HasFailed ? "failed" : "succeeded");
    }

    private void CallDetailRecordsService_SubscribeRequestResponseReceived(object sender, RequestResponseEventArgs e)
    {
        Logger.Info("CallDetailRecord table subscription response with id [{0}] received has {1}.", e.RequestId, e.HasFailed ? "failed" : "succeeded");
        // Retrieval is attempted whether the subscription succeeded or failed. Only a failure to
        // send the request is reported as initialization.
        var result = RetrieveCallDetailRecords();

        if (result.IsSuccess)
        {
            return;
        }

        Logger.Warn(result.Error);
        VerifyHandlerInitialization(InitializedHandler.CallDetailRecordHandler);
    }

    /// <summary>
    /// Synchronized locks this instance, so concurrent update events are serialized. The actual
    /// list change is queued on the dispatcher and runs later.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void CallDetailRecordsService_TableUpdateReceived(object sender, TableRecordUpdateReceivedEventArgs<CallDetailRecord> e)
    {
        Logger.Debug("CallDetailRecord table update [{0}] received, id [{1}]", e.UpdateType, e.Value.Id);
        
        lock (callDetailRecordListBolt_)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (e.UpdateType == RecordUpdateType.Create)
                {
                    var callDetailRecord = new CallDetailRecordViewModel(e.Value);
                    // An incoming failed call at 10:05 with a tracker timestamp of 10:00 is
                    // flagged. Outgoing or successful calls never are.
                    callDetailRecord.IsUnacknowledged = (callDetailRecord.IsIncoming && !callDetailRecord.IsSuccess) &&
                                                        callDetailRecord.TimeStamp > journalViewTrackerService_.CallDetailRecordTimeStamp;

                    CallDetailRecordList.Add(callDetailRecord);

                    CheckForMissedCalls();
                }
                else if (e.UpdateType == RecordUpdateType.Remove)
                {
                    // A Remove for an id not in the list is ignored and publishes nothing.
                    var callDetailRecord = CallDetailRecordList.FirstOrDefault(x => x.Id == e.Value.Id);

                    if (callDetailRecord != null)
                    {
                        CallDetailRecordList.Remove(callDetailRecord);
                        CheckForMissedCalls();
                    }
                }
            });
        }
    }

    private void CheckForMissedCalls()
    {
        lock (callDetailRecordListBolt_)
        {
            // Only the five newest unacknowledged records are sent. With seven flagged records,
            // the two oldest are left out of the message.
            var missedCalls = CallDetailRecordList.Where(x => x.IsUnacknowledged)
                .OrderByDescending(x => x.TimeStamp)
                .Take(5)
                .ToArray();

            if (missedCalls.Any())
            {
                SendMessage(JournalRecordUpdateMessage.Create(this, JournalSourceHandler.CallDetailRecordHandler, missedCalls));
            }
            else
            {
                // When nothing is unacknowledged, a message without records is still sent.
                SendMessage(JournalRecordUpdateMessage.Create(this, JournalSourceHandler.CallDetailRecordHandler));
            }
        }
    }

    private void OnCallDetailRecordUpdateReceived(IReadOnlyDictionary<Guid, CallDetailRecord> retrievedItemsDictionary)
    {
        lock (callDetailRecordListBolt_)
        {
            // Example: current {A, B} and retrieved {B, C} gives delete A and add C. B keeps its
            // existing view model, so its IsUnacknowledged is not recomputed.
            var currentItemsDictionary = CallDetailRecordList.SafeToDictionary(x => x.Id, x => x);

            var itemsToDelete = currentItemsDictionary.Keys.Except(retrievedItemsDictionary.Keys).ToArray();
            var itemsToAdd = retrievedItemsDictionary.Keys.Except(currentItemsDictionary.Keys).ToArray();

            foreach (var item in itemsToDelete)
            {
                // Keys come from this same dictionary, so the check always passes.
                if (currentItemsDictionary.ContainsKey(item))
                {
                    CallDetailRecordList.Remove(currentItemsDictionary[item]);
                }
            }

            foreach (var id in itemsToAdd)
            {
                var callDetailRecordViewModel = new CallDetailRecordViewModel(retrievedItemsDictionary[id]);
                callDetailRecordViewModel.IsUnacknowledged = (callDetailRecordViewModel.IsIncoming && !callDetailRecordViewModel.IsSuccess) &&
                                                             callDetailRecordViewModel.TimeStamp > journalViewTrackerService_.CallDetailRecordTimeStamp;

                CallDetailRecordList.Add(callDetailRecordViewModel);
            }

            CheckForMissedCalls();
            // Reports the handler after every full sync, once the list and missed-call message are
            // up to date.
            VerifyHandlerInitialization(InitializedHandler.CallDetailRecordHandler);
        }
    }

    private void DomainLogicHandlerInitializationRequestedMessageReceived(DomainLogicHandlerInitializationRequestedMessage message)
    {
        // Initialization messages aimed at other handlers are ignored.
        if (message.Target != InitializedHandler.CallDetailRecordHandler)
        {
            return;
        }
        
        // The response arrives through SubscribeRequestResponseReceived, which then retrieves the
        // records.
        var requestId = callDetailRecordsService_.SubscribeTable();
        Logger.Debug("Subscribing to 'CallDetailsRecordsList', request [{0}]", requestId);
    }
}
