/*
 * Keeps an observable list of voicemail records in step with a server table and reports the newest
 * unacknowledged ones to the journal. Initialization runs as a chain of callbacks: the
 * initialization message starts a table subscription, its response starts a record retrieval, and
 * the retrieved records are reconciled into the list on the dispatcher thread.
 * VerifyHandlerInitialization is called at the end of that chain, on success and on each failure
 * path alike. After that, table inserts and deletes are applied to the list one at a time.
 * Downloads are tracked by file name, so only requested files raise
 * VoiceMailRecordDownloadCompleted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.JournalViewTrackerService;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService;

namespace Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler
{
    internal sealed class VoiceMailRecordHandlerImplementation : MessageEnabledBaseHandler, IVoiceMailRecordHandler
    {
        private readonly IVoiceMailRecordsService voiceMailRecordsService_;
        private readonly IJournalViewTrackerService journalViewTrackerService_;
        private bool isDisposed_;

        /// <summary>
        /// Maps a file name to the view model that requested its download. Completion events are
        /// matched against it, so untracked downloads are ignored.
        /// </summary>
        private readonly ConcurrentDictionary<string, VoiceMailRecordViewModel> downloadTrackerDictionary_ = new ConcurrentDictionary<string, VoiceMailRecordViewModel>();
        /// <summary>
        /// Static, so every instance of the handler shares this one lock object for guarding the
        /// list.
        /// </summary>
        private static readonly object voiceMailRecordListBolt_ = new object();

        public VoiceMailRecordHandlerImplementation(ILogger logger, Dispatcher dispatcher, SessionData sessionData, SharedData sharedData, AppCommons appCommons, IBusinessLogicServiceFactory businessLogicServiceFactory, IWebSocketUserAgent webSocketUserAgent, IMessageManager messageManager)
            : base(logger, dispatcher, sessionData, sharedData, appCommons, messageManager)
        {
            voiceMailRecordsService_ = webSocketUserAgent.VoiceMailRecordsService;
            journalViewTrackerService_ = businessLogicServiceFactory.CreateIJournalViewTrackerService();

            // Dispose(bool) detaches these five service events again, so any new subscription here
            // needs a matching removal there.
            voiceMailRecordsService_.TableUpdateReceived += VoiceMailRecordsService_TableUpdateReceived;
            voiceMailRecordsService_.SubscribeRequestResponseReceived += VoiceMailRecordsService_SubscribeRequestResponseReceived;
            voiceMailRecordsService_.RecordDeleteResponseReceived += VoiceMailRecordsService_RecordDeleteResponseReceived;
            voiceMailRecordsService_.TableRecordsRetrieved += VoiceMailRecordsService_TableRecordsRetrieved;
            voiceMailRecordsService_.VoiceMailDownloadCompleted += VoiceMailRecordsService_VoiceMailDownloadCompleted;

            // This message starts the initialization chain; nothing is loaded until it arrives for
            // this handler.
            messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(this, DomainLogicHandlerInitializationRequestedMessageReceived);
        }   

        public override string DisplayName { get; } = nameof(IVoiceMailRecordHandler);
        public ObservableCollection<VoiceMailRecordViewModel> VoiceMailRecordList { get; } = new ObservableCollection<VoiceMailRecordViewModel>();
        public event EventHandler VoiceMailRecordDownloadCompleted;

        public Result RetrieveVoiceMailRecords()
        {
            Logger.Info("Retrieving VoiceMailRecords from server");
            // This call only starts the retrieval; the records arrive later through
            // VoiceMailRecordsService_TableRecordsRetrieved.
            Guid requestId = voiceMailRecordsService_.RetrieveTableRecords();

            // An empty id is how the service signals that the request could not be sent.
            if (Equals(requestId, Guid.Empty))
            {
                Logger.Warn("Failed to retrieve VoiceMailRecords.");
                return Result.Fail("Unable to retrieve VoiceMailRecords");
            }

            Logger.Debug("Retrieving VoiceMailRecords list, request [{0}]", requestId);
            return Result.Ok();
        }

        /// <summary>
        /// The explicit interface members forward to the public methods, so both call paths share
        /// one implementation.
        /// </summary>
        Result IVoiceMailRecordHandler.RemoveVoiceMailRecords(in ReadOnlyCollection<VoiceMailRecordViewModel> recordsToDelete)
        {
            return RemoveVoiceMailRecords(in recordsToDelete);
        }

        public Result RemoveVoiceMailRecords(in ReadOnlyCollection<VoiceMailRecordViewModel> recordsToDelete)
        {
            // An empty selection fails before any request reaches the service.
            if(!recordsToDelete.Any())
            {
                return Result.Fail("Cannot remove empty record list.");
            }

            Logger.Info("Removing [{0}] VoiceMailRecords", recordsToDelete.Count);
            // Only the ids are sent. The list is not changed here; it changes only in the table
            // update and retrieval handlers once the server reports the change.
            Guid requestId = voiceMailRecordsService_.DeleteRecords(recordsToDelete.Select(x => x.Id).ToArray());

            if (Equals(requestId, Guid.Empty))
            {
                Logger.Warn("Failed to remove VoiceMailRecords.");
                return Result.Fail("Unable to remove VoiceMailRecords");
            }

            Logger.Debug("Removing VoiceMailRecords from database, request [{0}]", requestId);
            return Result.Ok();
        }

        /// <summary>
        /// Order matters here. The tracker time stamp moves first, so later inserts are compared
        /// against the new value. Then every listed record is cleared, so the journal message sent
        /// last carries an empty record array.
        /// </summary>
        public Result AcknowledgeVoiceMailRecords()
        {
            //update last viewed time stamp
            journalViewTrackerService_.UpdateVoiceMailRecordTimeStamp();

            foreach (VoiceMailRecordViewModel item in VoiceMailRecordList.Where(x => x.IsUnacknowledged))
            {
                item.IsUnacknowledged = false;
            }

            CheckForMissedVoiceMails();
            return Result.Ok();
        }

        Result<MemoryStream> IVoiceMailRecordHandler.GetVoiceMailContent(in VoiceMailRecordViewModel viewModel)
        {
            return GetVoiceMailContent(in viewModel);
        }

        public Result<MemoryStream> GetVoiceMailContent(in VoiceMailRecordViewModel viewModel)
        {
            if(viewModel == null)
            {
                return Result.Fail<MemoryStream>("Parameter viewModel was null");
            }

            if(string.IsNullOrEmpty(viewModel.FileName))
            {
                return Result.Fail<MemoryStream>("Property FileName was empty.");
            }

            // The service decides whether the content is available; a false result becomes a
            // failed result rather than an exception.
            if(voiceMailRecordsService_.TryGetVoiceMail(viewModel.FileName, out MemoryStream stream))
            {
                return Result.Ok(stream);
            }

            return Result.Fail<MemoryStream>("The requested stream could not be loaded");
        }

        public Result DownloadVoiceMail(VoiceMailRecordViewModel recordToDownload, bool force)
        {
            if (recordToDownload == null)
            {
                return Result.Fail<MemoryStream>("Parameter recordToDownload was null");
            }

            if (string.IsNullOrEmpty(recordToDownload.FileName))
            {
                return Result.Fail<MemoryStream>("Property FileName was empty.");
            }

            // A forced download first deletes any local copy, and clears VoiceMail only when that
            // deletion succeeded.
            if (force)
            {
                //remove the local file if it is present cause force download was requested
                if(voiceMailRecordsService_.TryDeleteContentFile(recordToDownload.Id, recordToDownload.FileName))
                {
                    recordToDownload.VoiceMail = null;
                }
            }

            // For a duplicate file name the first tracked view model is kept, but the download
            // request below is still sent each time.
            if (!downloadTrackerDictionary_.ContainsKey(recordToDownload.FileName))
            {
                downloadTrackerDictionary_.TryAdd(recordToDownload.FileName, recordToDownload);
            }
            voiceMailRecordsService_.DownloadVoiceMail(recordToDownload.FileName);
            return Result.Ok();
        }

        public override void Initialize()
        {
            base.Initialize();

            // The list is cleared under the shared lock, which CheckForMissedVoiceMails also takes
            // while reading the list.
            lock (voiceMailRecordListBolt_)
            {
                VoiceMailRecordList.Clear();
            }
        }

        public override void CleanUp()
        {
            lock (voiceMailRecordListBolt_)
            {
                VoiceMailRecordList.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool dispose)
        {
            // Repeated calls return here, so the handlers are detached at most once.
            if (isDisposed_)
            {
                return;
            };

            if (dispose && voiceMailRecordsService_ is not null)
            {
                voiceMailRecordsService_.TableUpdateReceived -= VoiceMailRecordsService_TableUpdateReceived;
                voiceMailRecordsService_.SubscribeRequestResponseReceived -= VoiceMailRecordsService_SubscribeRequestResponseReceived;
                voiceMailRecordsService_.RecordDeleteResponseReceived -= VoiceMailRecordsService_RecordDeleteResponseReceived;
                voiceMailRecordsService_.TableRecordsRetrieved -= VoiceMailRecordsService_TableRecordsRetrieved;
                voiceMailRecordsService_.VoiceMailDownloadCompleted -= VoiceMailRecordsService_VoiceMailDownloadCompleted;
            }

            isDisposed_ = true;
        }

        private void OnVoiceMailRecordDownloadCompleted()
        {
            // The event carries no data; subscribers must fetch the downloaded content themselves,
            // for example through GetVoiceMailContent.
            VoiceMailRecordDownloadCompleted?.Invoke(this, EventArgs.Empty);
        }

        #region checked
        private void VoiceMailRecordsService_TableRecordsRetrieved(object sender, ItemListRetrievedEventArgs<VoicemailRecord> e)
        {
            if (e.HasFailed)
            {
                // A failed retrieval still makes the same VerifyHandlerInitialization call as the
                // success path, so initialization is reported either way.
                VerifyHandlerInitialization(InitializedHandler.VoiceMailRecordHandler);
                return;
            }

            // The received records are keyed by id once, before the work is moved to the
            // dispatcher.
            IReadOnlyDictionary<Guid, VoicemailRecord> receivedItemsDictionary = e.RetrievedItems.SafeToDictionary(x => x.Id, x => x);
            // Reconciles by id. With current {A, B} and received {B, C}, A is removed, C is added
            // with its unacknowledged flag, and B is left as it is without taking the server's
            // values.
            void action()
            {
                lock (voiceMailRecordListBolt_)
                {
                    IReadOnlyDictionary<Guid, VoiceMailRecordViewModel> currentItemsDictionary = VoiceMailRecordList.SafeToDictionary(x => x.Id, x => x);

                    //remove items not on the server side.
                    Guid[] itemsToRemove = currentItemsDictionary.Keys.Except(receivedItemsDictionary.Keys).ToArray();

                    //the items to add
                    Guid[] itemsToAdd = receivedItemsDictionary.Keys.Except(currentItemsDictionary.Keys).ToArray();

                    foreach (var item in itemsToRemove)
                    {
                        if (currentItemsDictionary.ContainsKey(item))
                        {
                            VoiceMailRecordList.Remove(currentItemsDictionary[item]);
                        }
                    }

                    foreach (Guid item in itemsToAdd)
                    {
                        // A record counts as unacknowledged when it is newer than the tracker's
                        // last voicemail view time stamp.
                        var result = new VoiceMailRecordViewModel(receivedItemsDictionary[item])
                        {
                            IsUnacknowledged = receivedItemsDictionary[item].TimeStamp > journalViewTrackerService_.VoiceMailRecordTimeStamp
                        };
                        VoiceMailRecordList.Add(result);
                    }

                    // CheckForMissedVoiceMails locks the same object again. Monitor locks are
                    // reentrant on one thread, so this nested lock does not block.
                    CheckForMissedVoiceMails();
                    VerifyHandlerInitialization(InitializedHandler.VoiceMailRecordHandler);
                };
            }

            // The work runs inline when already on the dispatcher thread and is queued there
            // otherwise, so the list is only changed on the dispatcher thread.
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.InvokeAsync(() => action());
            }
        }

        private void VoiceMailRecordsService_RecordDeleteResponseReceived(object sender, RequestResponseEventArgs e)
        {
            Logger.Debug("Removing VoiceMailRecord request [{0}] has {1}", e.RequestId, e.HasFailed ? "failed" : "succeeded");
        }

        private void VoiceMailRecordsService_SubscribeRequestResponseReceived(object sender, RequestResponseEventArgs e)
        {
            Logger.Info("VoiceMailRecord table subscription response with id [{0}] received has {1}.", e.RequestId, e.HasFailed ? "failed" : "succeeded");

            // The retrieval starts whether the subscription succeeded or failed. The chain ends
            // here with VerifyHandlerInitialization only when the request cannot be sent.
            Result result = RetrieveVoiceMailRecords();
            if (result.IsSuccess)
            {
                return;
            }

            Logger.Warn(result.Error);
            VerifyHandlerInitialization(InitializedHandler.VoiceMailRecordHandler);
        }

        private void VoiceMailRecordsService_TableUpdateReceived(object sender, TableRecordUpdateReceivedEventArgs<VoicemailRecord> e)
        {
            Logger.Debug("CallDetailRecord table update [{0}] received, id [{1}]", e.UpdateType, e.Value.Id);
            lock (voiceMailRecordListBolt_)
            {
                // Every update is queued to the dispatcher, even when called on it. The lock is
                // held only while queuing, and the queued work runs later.
                _ = Dispatcher.InvokeAsync(() =>
                {
                    //insert
                    if (e.UpdateType == RecordUpdateType.Insert)
                    {
                        // An insert is added without checking for an existing id, and the journal
                        // is then refreshed.
                        var viewModel = new VoiceMailRecordViewModel(e.Value)
                        {
                            IsUnacknowledged = e.Value.TimeStamp > journalViewTrackerService_.VoiceMailRecordTimeStamp
                        };

                        VoiceMailRecordList.Add(viewModel);
                        CheckForMissedVoiceMails();
                        return;
                    }

                    //delete
                    if (e.UpdateType == RecordUpdateType.Delete)
                    {
                        //delete.
                        VoiceMailRecordViewModel item = VoiceMailRecordList.FirstOrDefault(x => x.Id == e.Value.Id);
                        // A delete for an id that is not in the list is ignored, and the journal
                        // is not refreshed.
                        if (item is not null)
                        {
                            VoiceMailRecordList.Remove(item);
                            CheckForMissedVoiceMails();
                        }
                    }
                });
            }
        }

        #endregion

        private void VoiceMailRecordsService_VoiceMailDownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
        {
            // The event's FileId is looked up against the file names used as keys in
            // DownloadVoiceMail. Removing the entry first means a failed download still leaves the
            // tracker, and each tracked request raises the event at most once.
            if (!downloadTrackerDictionary_.TryRemove(e.FileId, out _))
            {
                Logger.Warn("FiledId [{0}] was not in the tracked download list.", e.FileId);
                return;
            }

            if (e.HasFailed)
            {
                Logger.Warn("FiledId [{0}] download has failed.", e.FileId);
                return;
            }

            Logger.Debug("FiledId [{0}] download completed, loading image.", e.FileId);
            OnVoiceMailRecordDownloadCompleted();
        }

        private void CheckForMissedVoiceMails()
        {
            lock (voiceMailRecordListBolt_)
            {
                //sorted by timestamp descending, and newly added.
                VoiceMailRecordViewModel[] missedVoiceMails = VoiceMailRecordList.Where(x => x.IsUnacknowledged).OrderByDescending(x => x.TimeStamp).Take(5).ToArray();

                var records = Array.Empty<IJournalRecord>();
                if (missedVoiceMails.Any())
                {
                    records = missedVoiceMails;
                }

                // The message is sent even when the array is empty, so receivers get an empty list
                // once everything is acknowledged or removed.
                SendMessage(JournalRecordUpdateMessage.Create(this, JournalSourceHandler.VoiceMailRecordHandler, records));
            }
        }

        private void DomainLogicHandlerInitializationRequestedMessageReceived(DomainLogicHandlerInitializationRequestedMessage message)
        {
            // Messages aimed at other handlers are ignored.
            if (message.Target != InitializedHandler.VoiceMailRecordHandler)
            {
                return;
            }

            // The subscription response arrives in
            // VoiceMailRecordsService_SubscribeRequestResponseReceived, which continues the chain;
            // the id is only logged here.
            Guid requestId = voiceMailRecordsService_.SubscribeTable();
            Logger.Debug("Subscribing to VoiceMailRecordsList', request [{0}]", requestId);
        }

    }
}
