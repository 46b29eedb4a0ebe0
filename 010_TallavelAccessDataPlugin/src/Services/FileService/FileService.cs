/*
 * Queues attachment downloads and uploads for access users, sends them one at a time over each
 * user's web socket, and reports each result through a completion event. DownloadFile and
 * UploadFile only add a request to fileOperations. A single background task, started in the
 * constructor, takes requests in order, builds a meta/data envelope, records it as
 * currentFileOperation and waits up to 15 seconds on fileOperationResetEvent. HandleMessage gets
 * FileServiceMessage replies from the message aggregator, matches them to currentFileOperation by
 * guid, raises DownloadFileCompleted or UploadFileCompleted, and signals the event so the loop
 * sends the next request. Dispose empties and closes the queue to end that loop.
 */
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using System.IO;

namespace Tallavel.Access.DataPlugin.Services.FileService
{
    internal class FileService : ServiceBase, IFileService
    {
        [NotNull]
        private readonly BlockingCollection<TrackRequestItem<string, UserTable, Object>> fileOperations = new BlockingCollection<TrackRequestItem<string, UserTable, Object>>();
        [NotNull]
        private readonly ServiceHelper serviceHelper;
        [NotNull]
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();
        [NotNull]
        private readonly Task envelopeConsumerTask;
        private readonly CancellationToken envelopeToken;
        /// <summary>
        /// Set by HandleMessage once a matching reply is handled. Because it is an AutoResetEvent,
        /// a reply that arrives before the loop calls WaitOne leaves it signalled, so that wait
        /// returns at once.
        /// </summary>
        private readonly AutoResetEvent fileOperationResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Static, so reply handling is serialized across every FileService instance, not only
        /// within this one.
        /// </summary>
        private static readonly object fileOperationResultLock = new object();

        /// <summary>
        /// The operation whose reply is expected next. Only one operation is in flight at a time;
        /// a reply whose guid is not this operation's (a late one) is ignored.
        /// </summary>
        private TrackRequestItem<string, UserTable, Object> currentFileOperation;
        private Boolean disposed;

        public FileService([NotNull] IWebSocketContainer webSocketContainer,
                           [NotNull] IMessageAggregator messageAggregator,
                           [NotNull] ServiceHelper serviceHelper,
                           [NotNull] IJsonService jsonService)
            : base(webSocketContainer, jsonService)
        {
            Logger.Trace("FileService starting");

            this.serviceHelper = serviceHelper;
            messageAggregator.Subscribe<FileServiceMessage>(this);

            this.envelopeToken = this.tokenSource.Token;
            // The token given to Task.Run only keeps the task from starting if it is already
            // cancelled. The running loop checks envelopeToken itself.
            this.envelopeConsumerTask = Task.Run(() => ConsumeEnvelopes(), this.tokenSource.Token);
        }

        public event EventHandler<FileCompletedEventArgs> DownloadFileCompleted;
        public event EventHandler<FileCompletedEventArgs> UploadFileCompleted;

        public void DownloadFile(AccessUser accessUser, UserTable source, string file)
        {
            // Returns as soon as the request is queued. The content arrives later through
            // DownloadFileCompleted, raised from HandleMessage on the thread that delivers the
            // reply.
            Logger.Debug("Caching download request for file '" + file + "'");

            Guid operationId = Guid.NewGuid();

            fileOperations.TryAdd(new TrackRequestItem<string, UserTable, Object>(operationId, file, source)
            {
                Command = MetaCommand.Table__Get_Attachment,
                SystemId = accessUser.Id
            });
        }

        public void UploadFile(AccessUser accessUser, UserTable target, MemoryStream content, String fileName)
        {
            Logger.Debug("Caching upload request for file '" + fileName + "'");

            Guid operationId = Guid.NewGuid();

            // Encoded right away, so the caller's stream is not read again after this call
            // returns.
            String base64String = GetBas64StringFromMemoryStream(content);

            fileOperations.TryAdd(new TrackRequestItem<string, UserTable, Object>(operationId, fileName, target)
            {
                Parameter = base64String,
                Command = MetaCommand.Client__Announcement,
                SystemId = accessUser.Id
            });
        }

        public override void HandleMessage(BaseServiceMessage serviceMessage)
        {
            if (serviceMessage is FileServiceMessage fsm)
            {
                // wir interessieren uns nur für die Nachrichten des FileService
                if ((fsm.Command != MetaCommand.Table__Get_Attachment) && (fsm.Command != MetaCommand.Client__Announcement))
                {
                    return;
                }

                // 2020-08-17: Ich brauche hier einen Lock, da die Rückmeldungen von Datei-Anforderung und Server leider kommen in beliebiger Reihenfolge kommen.

                lock (fileOperationResultLock)
                {
                    // Compares the reply's guid string with the id of the request in flight. A
                    // reply for a request that timed out and was replaced, or any reply while
                    // nothing is pending, returns here without setting fileOperationResetEvent.
                    if (currentFileOperation == null || JsonService.ToObject<string>(fsm.MetaToken["guid"]) != currentFileOperation.RequestId.ToString())
                    {
                        return;
                    }

                    var status = JsonService.ToObject<HttpStatusCode>(fsm.MetaToken["status"]);

                    if (fsm.Command == MetaCommand.Table__Get_Attachment)
                    {
                        MemoryStream fileContent = null;

                        // A status other than OK, or OK with empty data, leaves fileContent null,
                        // so handlers get a null stream.
                        if (status == HttpStatusCode.OK)
                        {
                            var data = JsonService.ToObject<string>(fsm.DataToken);

                            if (!String.IsNullOrEmpty(data))
                            {
                                Logger.Debug("Downloaded content '" + data + "'");

                                fileContent = GetFileContentFromBase64String(data);
                            }
                            else
                            {
                                Logger.Warn("File content was null or empty");
                            }
                        }

                        FileCompletedEventArgs args = FileCompletedEventArgs.Create(
                            currentFileOperation.Item,
                            currentFileOperation.Value,
                            fileContent
                            );

                        // Handlers run while the static lock is held, so replies for all instances
                        // wait until they return.
                        OnDownloadFileCompleted(args);
                    }
                    else if (fsm.Command == MetaCommand.Client__Announcement)
                    {
                        FileCompletedEventArgs args = FileCompletedEventArgs.Create(
                            currentFileOperation.Item,
                            currentFileOperation.Value,
                            status == HttpStatusCode.OK ? new MemoryStream() : null
                            );

                        OnUploadFileCompleted(args);
                    }

                    // Cleared before signalling, so a second reply with the same guid fails the
                    // check above and is ignored.
                    currentFileOperation = null;
                }

                // Outside the lock. It wakes ConsumeEnvelopes early, so the loop does not sit out
                // the full 15 seconds.
                fileOperationResetEvent.Set();
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.disposed = true;

                Logger.Info("Cleanup of FileService instance.");
                
                // Drops queued requests that were never sent. No completion event is raised for
                // them.
                fileOperations.Clear();

                // Cancels the token and completes the queue before the queue and the token source are
                // disposed, so a loop waiting for the next item wakes and ends instead of waiting on.
                tokenSource.Cancel();
                fileOperations.CompleteAdding();
                // Short pause that gives the consumer loop time to see the cancellation or the
                // completed queue before the collection it enumerates is disposed.
                Thread.Sleep(50);
                tokenSource.Dispose();

                fileOperations.Dispose();
                // Task.Dispose throws for a task that has not completed, so a loop still blocked
                // in WaitOne is left running and not disposed.
                if (envelopeConsumerTask.IsCompleted)
                    envelopeConsumerTask.Dispose();
                
                fileOperationResetEvent.Dispose();
            }
        }

        protected virtual void OnDownloadFileCompleted(FileCompletedEventArgs e)
        {
            EventHandler<FileCompletedEventArgs> handler = DownloadFileCompleted;

            Logger.Trace("Invoking DownloadFileCompleted event, for file '" + e.FileId + "' and result: '" + (e.HasFailed ? "failure" : "success") + "'");

            handler?.Invoke(this, e);
        }

        protected virtual void OnUploadFileCompleted(FileCompletedEventArgs e)
        {
            EventHandler<FileCompletedEventArgs> handler = UploadFileCompleted;

            Logger.Trace("Invoking UploadFileCompleted event, for file '" + e.FileId + "' and result: '" + (e.HasFailed ? "failure" : "success") + "'");

            handler?.Invoke(this, e);
        }

        //Muster Base64 Parameter: data:application/octet-stream;base64,SABhAGwAbABvAA==
        private static MemoryStream GetFileContentFromBase64String(String inputStr)
        {
            // Accepts input with or without the prefix that GetBas64StringFromMemoryStream adds.
            // Replace removes every occurrence of it.
            if(inputStr.Contains("data:application/octet-stream;base64,"))
            {
                inputStr = inputStr.Replace("data:application/octet-stream;base64,", string.Empty);
            }
            
            // Input that is not valid base64 throws FormatException here, and the exception
            // propagates out of HandleMessage while the lock is held.
            byte[] asBytes = Convert.FromBase64CharArray(inputStr.ToCharArray(), 0, inputStr.Length);

            return new MemoryStream(asBytes);
        }

        private static String GetBas64StringFromMemoryStream(MemoryStream content)
        {
            content.Seek(0, SeekOrigin.Begin);

            byte[] asBytes = content.ToArray();

            // For example, a 3-byte stream gives the prefix followed by 4 base64 characters, and a
            // 4-byte stream gives 8 characters including padding.
            return "data:application/octet-stream;base64," + Convert.ToBase64String(asBytes);
        }

        private void ConsumeEnvelopes()
        {
            Logger.Info("Waiting for file operations...");

            // Blocks until a request is queued. The loop ends once CompleteAdding has been called
            // and the queue is empty.
            foreach (TrackRequestItem<string, UserTable, Object> fileOperation in fileOperations.GetConsumingEnumerable())
            {
                // Checked only after an item is taken, so cancellation stops the loop at the next
                // request it receives.
                if (envelopeToken.IsCancellationRequested)
                {
                    Logger.Debug("Cancellation for FileService operation loop has been requested.");

                    break;
                }

                AccessUser accessUser = WebSocketContainer.GetAccessUser(fileOperation.SystemId);

                if (accessUser == null)
                {
                    // Requests for an unknown user are dropped without a completion event, so the
                    // caller is never told.
                    Logger.Warn($"An AccessUser with SystemId '{fileOperation.SystemId}' does not exist.");

                    continue;
                }

                if(!accessUser.IsConnected)
                {
                    // A disconnected user's request is dropped the same way, with no completion
                    // event and no retry.
                    Logger.Warn($"AccessUser '{accessUser.Id}' is not connected, no file action possible.");

                    continue;
                }

                IWebSocketWrapper webSocketWrapper = WebSocketContainer.GetWebSocketWrapper(accessUser);

                dynamic meta = new ExpandoObject();
                meta.session = webSocketWrapper.SessionId;
                // The reply echoes this guid, and HandleMessage compares it with
                // currentFileOperation.RequestId.
                meta.guid = fileOperation.RequestId;
                meta.command = fileOperation.Command;

                dynamic data = new ExpandoObject();

                if (fileOperation.Command == MetaCommand.Table__Get_Attachment)
                {
                    data.entityId = accessUser.EntityId;
                    // The server expects its own table id, so the UserTable value is mapped
                    // through serviceHelper.
                    data.tableId = serviceHelper.GetUserTableMapping(fileOperation.Value);
                    data.file = fileOperation.Item; // hier ist der Name des bereitgestellten Dateianhangs hinterlegt

                    Logger.Info($"Downloading file '{fileOperation.Item}' for AccessUser '{accessUser.Id}' from server '{accessUser.Server}'");
                }
                else // MetaCommand.Client__Announcement...
                {
                    data.phoneEntityId = accessUser.EntityId;
                    data.contents = fileOperation.Parameter; // hier ist die Datei base64-Kodiert hinterlegt

                    Logger.Info($"Uploading file '{fileOperation.Parameter}' for AccessUser '{accessUser.Id}' to server '{accessUser.Server}'");
                }

                // Set before the envelope is sent, so a reply that comes back quickly already
                // finds its request.
                currentFileOperation = fileOperation;

                var envelope = new DynamicEnvelope
                {
                    Meta = meta,
                    Data = data
                };

                String envelopeJson = JsonService.Serialize(envelope);

                webSocketWrapper.SendEnvelope(envelopeJson);
                // Waits at most 15000 ms, which is 15 seconds. After a timeout the next request
                // overwrites currentFileOperation, and only one file operation is ever
                // outstanding.
                fileOperationResetEvent.WaitOne(15000);
            }

            Logger.Info("...shutting down, file operations no longer possible.");
        }
    }
}
