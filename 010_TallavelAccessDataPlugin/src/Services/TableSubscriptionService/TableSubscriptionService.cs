/*
 * Subscribes to contact, call field, call detail, grab picture and voicemail data through the web
 * socket container given to the base class, and turns the server's JSON replies and pushes into
 * typed events. Requests go out through the base class's SendSubscriptionEnvelope. Replies come
 * back to HandleAddSubscriptionResponse or HandleRemoveSubscriptionResponse, which match them by
 * the guid in the meta token against SubscriptionTargets and remove that entry. Pushed changes go
 * to HandleUpdateServiceMessage, which routes them by target and, for table data, by table id to
 * handlers that stamp every item with the message's SystemId before raising an event. The bulk add
 * and remove methods send five requests in a fixed order and share one AutoResetEvent, waiting on
 * it after each request, so the reply handlers must Set it once for each system subscription
 * reply.
 */
namespace Tallavel.Access.DataPlugin.Services.TableSubscriptionService
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using Tallavel.Access.DataPlugin.EventAggregator;
    using Tallavel.Access.DataPlugin.EventAggregator.Messages;
    using Tallavel.Access.DataPlugin.Services.JsonService;
    using Tallavel.Access.Logging;
    using Tallavel.Access.DataPlugin.Entities;
    using Tallavel.Access.DataPlugin.Entities.Record;
    using Tallavel.Access.DataPlugin.Entities.Video;
    using Tallavel.Access.DataPlugin.Services.ConnectionService;
    using Tallavel.Access.DataPlugin.Services.SubscriptionService;

    internal class TableSubscriptionService : SubscriptionBaseService, ITableSubscriptionService
    {
        /// <summary>
        /// Static, so one lock serialises CallField push handling across every instance of this
        /// service, not just this one.
        /// </summary>
        [NotNull]
        private static readonly object callListLock = new object();

        /// <summary>
        /// Starts unsignalled. Each Set from a reply handler releases one WaitOne in a bulk
        /// sequence and then resets itself. A Set that comes before anyone waits stays latched, so
        /// the next WaitOne returns at once.
        /// </summary>
        private readonly AutoResetEvent systemSubscriptionResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set only on a disposing call, so repeated Dispose(true) calls release the base resources
        /// and the reset event once.
        /// </summary>
        private bool disposed;

        public TableSubscriptionService(
            [NotNull] IJsonService jsonService,
            [NotNull] IWebSocketContainer webSocketContainer,
            [NotNull] IMessageAggregator messageAggregator)
            : base(webSocketContainer, jsonService)
        {
            Logger.Trace("TableSubscriptionService starting");
            // Registers this instance with the aggregator so it receives the
            // SubscriptionServiceMessage instances published there.
            messageAggregator.Subscribe<SubscriptionServiceMessage>(this);
        }

        public event EventHandler<GenericListEventArgs<ContactDto>> ContactListUpdated;

        public event EventHandler<GenericListEventArgs<CallFieldItem>> CallFieldUpdated;

        public event EventHandler<TableSubscriptionUpdatedEventArgs<CallDetailRecordDto>> CallDetailRecordUpdated;

        public event EventHandler<TableSubscriptionUpdatedEventArgs<VoicemailRecordDto>> VoicemailRecordsUpdated;

        public event EventHandler<TableSubscriptionUpdatedEventArgs<GrabPicRecordDto>> GrabPicUpdated;

        public event EventHandler<SystemSubscriptionChangedEventArgs> SystemSubscriptionChanged;

        public void AddSystemSubscriptions(AccessUser accessUser)
        {
            Logger.Info("Adding system subscriptions");
            // Runs the five-step sequence on a thread-pool task so the caller returns at once.
            // Every request uses the EntityId of the AccessUser property, not the accessUser
            // argument.
            Task.Factory.StartNew(() =>
                {
                    // Listeners see Initializing before the first request is sent and Added only
                    // after the fifth confirmation. The reply handlers call Set only for items
                    // whose IsSystemSubscription is true, so if a reply never arrives, or is not
                    // such an item, the task blocks on WaitOne indefinitely and Added is never
                    // raised.
                    this.OnSystemSubscriptionChanged(SystemSubscriptionChangedEventArgs.Create(SystemSubscriptionState.Initializing));

                    // 1st step
                    this.SendSubscriptionEnvelope(SubscriptionTarget.Contact, this.AccessUser.EntityId, true, true);

                    // wait until the subscrption has been confirmed
                    this.systemSubscriptionResetEvent.WaitOne();

                    // 2nd step
                    this.SendSubscriptionEnvelope(SubscriptionTarget.CallField, this.AccessUser.EntityId, true, true);

                    // wait until the subscrption has been confirmed
                    this.systemSubscriptionResetEvent.WaitOne();

                    // 3rd step
                    this.SendSubscriptionEnvelope(SubscriptionTarget.CallDetails, this.AccessUser.EntityId, true, true);

                    // wait until the subscrption has been confirmed
                    this.systemSubscriptionResetEvent.WaitOne();

                    // 4th step
                    this.SendSubscriptionEnvelope(SubscriptionTarget.GrabPic, this.AccessUser.EntityId, true, true);

                    // wait until the subscrption has been confirmed
                    this.systemSubscriptionResetEvent.WaitOne();

                    // 5th step
                    this.SendSubscriptionEnvelope(SubscriptionTarget.Voicemail, this.AccessUser.EntityId, true, true);

                    // wait until the subscrption has been confirmed
                    this.systemSubscriptionResetEvent.WaitOne();

                    this.OnSystemSubscriptionChanged(SystemSubscriptionChangedEventArgs.Create(SystemSubscriptionState.Added));
                });
        }

        /// <summary>
        /// Sends a single request and does not wait for its confirmation;
        /// HandleAddSubscriptionResponse raises ContactListUpdated with the initial list when the
        /// reply comes back.
        /// </summary>
        public void AddContactListSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.Contact, this.AccessUser.EntityId, true, true);
        }

        public void AddCallFieldSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.CallField, this.AccessUser.EntityId, true, true);
        }

        public void AddCallDetailRecordSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.CallDetails, this.AccessUser.EntityId, true, true);
        }

        /// <summary>
        /// Unlike the other single adds, and unlike the GrabPic step of the bulk sequence, this
        /// passes false as the last argument.
        /// </summary>
        public void AddGrabPicSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.GrabPic, this.AccessUser.EntityId, true, false);
        }

        /// <summary>
        /// Runs on the calling thread and blocks it through all five confirmations, in the same
        /// order as the add sequence. Removed is raised on this thread only after the last reply,
        /// and a missing reply blocks the caller indefinitely.
        /// </summary>
        public void RemoveSystemSubscriptions(AccessUser accessUser)
        {
            // 1st step
            this.SendSubscriptionEnvelope(SubscriptionTarget.Contact, this.AccessUser.EntityId, false, true);

            // wait until the subscrption has been confirmed
            this.systemSubscriptionResetEvent.WaitOne();

            // 2nd step
            this.SendSubscriptionEnvelope(SubscriptionTarget.CallField, this.AccessUser.EntityId, false, true);

            // wait until the subscrption has been confirmed
            this.systemSubscriptionResetEvent.WaitOne();

            // 3rd step
            this.SendSubscriptionEnvelope(SubscriptionTarget.CallDetails, this.AccessUser.EntityId, false, true);

            // wait until the subscrption has been confirmed
            this.systemSubscriptionResetEvent.WaitOne();

            // 4th step
            this.SendSubscriptionEnvelope(SubscriptionTarget.GrabPic, this.AccessUser.EntityId, false, true);

            // wait until the subscrption has been confirmed
            this.systemSubscriptionResetEvent.WaitOne();

            // 5th step
            this.SendSubscriptionEnvelope(SubscriptionTarget.Voicemail, this.AccessUser.EntityId, false, true);

            // wait until the subscrption has been confirmed
            this.systemSubscriptionResetEvent.WaitOne();

            this.OnSystemSubscriptionChanged(SystemSubscriptionChangedEventArgs.Create(SystemSubscriptionState.Removed));

        }

        public void RemoveContactListSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.Contact, this.AccessUser.EntityId, false, true);
        }

        public void RemoveCallFieldSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.CallField, this.AccessUser.EntityId, false, true);
        }

        public void RemoveCallDetailRecordSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.CallDetails, this.AccessUser.EntityId, false, true);
        }

        public void RemoveGrabPicSubscription(AccessUser accessUser)
        {
            this.SendSubscriptionEnvelope(SubscriptionTarget.GrabPic, this.AccessUser.EntityId, false, false);
        }

        /// <summary>
        /// A call with disposing false returns without setting the flag, so a later Dispose(true)
        /// still does the full cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                // Already disposed
                return;
            }

            if (!disposing)
            {
                // Not cleaning up managed objects, returoning ...
                return;
            }

            this.disposed = true;
            // The base class is disposed before the reset event is closed.
            base.Dispose(true);

            this.systemSubscriptionResetEvent.Close();
            this.systemSubscriptionResetEvent.Dispose();
        }

        /// <summary>
        /// Matches the unsubscribe reply by the guid in its meta token. A guid not in
        /// SubscriptionTargets is ignored, including a second reply for a guid that was already
        /// handled and removed.
        /// </summary>
        protected override void HandleRemoveSubscriptionResponse(SubscriptionServiceMessage message)
        {
            var subscriptionData = message.DataToken;
            var subscriptionMeta = message.MetaToken;
            var guid = this.JsonService.ToObject<string>(subscriptionMeta["guid"]);
            if (!this.SubscriptionTargets.ContainsKey(guid))
            {
                return;
            }

            this.SubscriptionTargets.TryRemove(guid, out var item);
            var unSubscribeStatus = false;
            // Releases the waiter before the status is parsed, so a malformed or false status
            // still lets the remove sequence go on; the failure is only logged.
            if (item.IsSystemSubscription)
            {
                this.systemSubscriptionResetEvent.Set();
            }

            try
            {
                // The reply data must deserialise to true. Only JsonReaderException is caught
                // here, which leaves the status false for the warning below; other exceptions from
                // ToObject propagate.
                unSubscribeStatus = this.JsonService.ToObject<bool>(subscriptionData);
            }
            catch (JsonReaderException ex)
            {
                Console.WriteLine(ex);
            }

            if (!unSubscribeStatus)
            {
                Logger.Warn("Unsubscribe failed");
            }
        }

        /// <summary>
        /// Uses the same guid matching and one-shot removal as the remove handler. For Contact and
        /// CallField it turns the reply's data.value into the initial list event; the other three
        /// targets are only logged.
        /// </summary>
        protected override void HandleAddSubscriptionResponse(SubscriptionServiceMessage message)
        {
            var subscriptionData = message.DataToken;
            var subscriptionMeta = message.MetaToken;
            var guid = this.JsonService.ToObject<string>(subscriptionMeta["guid"]);
            if (!this.SubscriptionTargets.ContainsKey(guid))
            {
                return;
            }

            this.SubscriptionTargets.TryRemove(guid, out var subscriptionItem);
            var target = subscriptionItem.Target;
            switch (target)
            {
                case SubscriptionTarget.Voicemail:
                    {
                        Logger.Info("Voicemail subscription answer received.");
                        break;
                    }

                case SubscriptionTarget.CallDetails:
                    {
                        Logger.Info("CallDetails subscription answer received.");
                        break;
                    }

                case SubscriptionTarget.GrabPic:
                    {
                        Logger.Info("GrabPic subscription answer received.");
                        break;
                    }

                case SubscriptionTarget.CallField:
                    {
                        // A null CallField list raises no event, whereas a null contact list below
                        // becomes an empty array and still raises one.
                        var callFieldItems = this.JsonService.ToObject<CallFieldItem[]>(subscriptionData["value"]);
                        if (callFieldItems == null)
                        {
                            Logger.Warn("CallField content was null");
                            break;
                        }

                        // Each item gets the message's SystemId, so listeners can tell which
                        // system a list came from.
                        Array.ForEach(callFieldItems, cfi => cfi.SystemId = message.SystemId);
                        this.OnCallFieldUpdated(GenericListEventArgs<CallFieldItem>.Create(message.SystemId, callFieldItems));

                        break;
                    }

                case SubscriptionTarget.Contact:
                    {
                        var contactsDto = this.JsonService.ToObject<ContactDto[]>(subscriptionData["value"]) ?? new ContactDto[0];
                        Array.ForEach(contactsDto, c => c.SystemId = message.SystemId);
                        this.OnContactListUpdated(GenericListEventArgs<ContactDto>.Create(message.SystemId, contactsDto));
                        break;
                    }
            }

            // Set comes after the switch, so listeners to the events above have run before the
            // bulk sequence sends its next request.
            if (subscriptionItem.IsSystemSubscription)
            {
                this.systemSubscriptionResetEvent.Set();
            }
        }

        /// <summary>
        /// Pushes are routed first by data.target. Table pushes are routed again by
        /// data.address.tableId. Targets or tables not handled here are dropped after the info log.
        /// </summary>
        protected override void HandleUpdateServiceMessage(SubscriptionServiceMessage message)
        {
            var target = message.JObject["data"]["target"];
            var subscriptionTarget = this.JsonService.ToObject<SubscriptionTarget>(target);

            Logger.Info($"'{subscriptionTarget}' subscription update received.");

            switch (subscriptionTarget)
            {
                case SubscriptionTarget.Contact:
                    {
                        Logger.Trace("Contact update received.");
                        var dataValue = message.JObject["data"]["value"];
                        var contacts = this.JsonService.ToObject<ContactDto[]>(dataValue) ?? new ContactDto[0];
                        Array.ForEach(contacts, dt =>
                        {
                            dt.SystemId = message.SystemId;
                        });

                        this.OnContactListUpdated(GenericListEventArgs<ContactDto>.Create(message.SystemId, contacts));
                        break;
                    }

                case SubscriptionTarget.CallField:
                    {
                        // Parsing, stamping, the optional delay and the event all run under the
                        // static lock, so two CallField pushes never interleave and listeners see
                        // them in the order the lock was taken.
                        lock (callListLock)
                        {
                            Logger.Trace("CallField update received.");

                            var dataValue = message.JObject["data"]["value"];
                            var callInformationItems = this.JsonService.ToObject<CallFieldItem[]>(dataValue) ?? new CallFieldItem[0];
                            // An empty list still raises CallFieldUpdated. When IsCtiViewer is
                            // true it first sleeps 50 ms while holding the lock, which also holds
                            // back any other CallField push.
                            if (callInformationItems
                                .Any())
                            {
                                Array.ForEach(callInformationItems, dt =>
                                    {
                                        dt.SystemId = message.SystemId;
                                    });
                            }
                            else if (this.AccessUser != null && this.AccessUser.IsCtiViewer)
                            {
                                Thread.Sleep(50);
                            }

                            this.OnCallFieldUpdated(GenericListEventArgs<CallFieldItem>.Create(message.SystemId, callInformationItems));
                        }

                        break;
                    }

                case SubscriptionTarget.Table:
                    {
                        // The table id comes from data.address, while the row data for all three
                        // tables is read from data.value and passed to the matching handler.
                        var tableIdToken = message.JObject["data"]["address"]["tableId"];
                        var userTable = this.JsonService.ToObject<UserTable>(tableIdToken);
                        switch (userTable)
                        {
                            case UserTable.CallDetails:
                                {
                                    Logger.Trace("CallDetails update received.");
                                    var itemToken = message.JObject["data"]["value"];
                                    this.HandleCallDetailRecords(message.SystemId, itemToken);
                                    break;
                                }

                            case UserTable.GrabPic:
                                {
                                    Logger.Trace("GrabPic update received.");
                                    var itemToken = message.JObject["data"]["value"];
                                    this.HandleGrabPicRecords(message.SystemId, itemToken);
                                    break;
                                }

                            case UserTable.Voicemail:
                                {
                                    Logger.Trace("VoiceMail update received.");
                                    var itemToken = message.JObject["data"]["value"];
                                    this.HandleVoicemailRecords(message.SystemId, itemToken);
                                    break;
                                }
                        }

                        break;
                    }
            }
        }

        protected virtual void OnCallDetailRecordUpdated(TableSubscriptionUpdatedEventArgs<CallDetailRecordDto> e)
        {
            // Copies the delegate to a local first, so a subscriber removed on another thread
            // between the check and the call cannot cause a null invocation.
            var handler = this.CallDetailRecordUpdated;
            Logger.Trace($"Invoking {nameof(this.CallDetailRecordUpdated)} event with '{e.Items.Length}' items, for table '{e.Table}' and action '{e.Update}'");

            handler?.Invoke(this, e);
        }

        protected virtual void OnContactListUpdated([NotNull] GenericListEventArgs<ContactDto> e)
        {
            var handler = this.ContactListUpdated;
            Logger.Trace($"Invoking {nameof(this.ContactListUpdated)} event, with '{e.Content.Length}' contacts");
            if (handler == null)
            {
                return;
            }

            handler(this, e);
        }

        protected virtual void OnVoicemailRecordsUpdated(TableSubscriptionUpdatedEventArgs<VoicemailRecordDto> e)
        {
            var handler = this.VoicemailRecordsUpdated;
            Logger.Trace($"Invoking {nameof(this.VoicemailRecordsUpdated)} event with '{e.Items.Length}' items, for table '{e.Table}' and action '{e.Update}'");

            handler?.Invoke(this, e);
        }

        protected virtual void OnCallFieldUpdated([NotNull] GenericListEventArgs<CallFieldItem> e)
        {
            var handler = this.CallFieldUpdated;
            Logger.Trace($"Invoking {nameof(this.CallFieldUpdated)} event, with '{e.Content?.Length}' callfield items.");
            if (handler == null)
            {
                return;
            }

            handler(this, e);
        }

        protected virtual void OnGrabPicUpdated(TableSubscriptionUpdatedEventArgs<GrabPicRecordDto> e)
        {
            var handler = this.GrabPicUpdated;
            Logger.Trace($"Invoking {nameof(this.GrabPicUpdated)} event with '{e.Items.Length}' items, for table '{e.Table}' and action '{e.Update}'");

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Raised from the thread-pool task for Initializing and Added, and from the caller's
        /// thread for Removed.
        /// </summary>
        protected virtual void OnSystemSubscriptionChanged([NotNull] SystemSubscriptionChangedEventArgs e)
        {
            var handler = this.SystemSubscriptionChanged;
            Logger.Trace($"Invoking '{nameof(this.SystemSubscriptionChanged)}' event, with '{e.State}'");
            if (handler == null)
            {
                return;
            }

            handler(this, e);
        }

        /// <summary>
        /// Reads updateType from the pushed value and branches on it. TableCreated raises nothing,
        /// a missing record raises an empty list, a JSON array raises every row, and any other
        /// token is read as one row. Example: a record array of three objects raises one event with
        /// three items, each stamped with messageSystemId.
        /// </summary>
        private void HandleCallDetailRecords(int messageSystemId, JToken jToken)
        {
            var updateToken = jToken["updateType"];
            var tableUpdate = this.JsonService.ToObject<TableUpdateType>(updateToken);
            // The enum's default value is treated as unrecognised, so the push is logged with its
            // full JSON and dropped.
            if (tableUpdate == default(TableUpdateType))
            {
                Logger.Warn($"Unknown server response '{jToken}'");
                return;
            }

            if (tableUpdate == TableUpdateType.TableCreated)
            {
                Logger.Info("CallDetails table has been created, not content available in this update.");
                return;
            }

            var recordToken = jToken["record"];
            if (recordToken == null)
            {
                this.OnCallDetailRecordUpdated(TableSubscriptionUpdatedEventArgs<CallDetailRecordDto>.Create(tableUpdate, UserTable.GrabPic, new CallDetailRecordDto[0]));
                return;
            }

            if (recordToken is JArray)
            {
                var records = this.JsonService.ToObject<CallDetailRecordDto[]>(recordToken) ?? new CallDetailRecordDto[0];
                Array.ForEach(records, x => x.SystemId = messageSystemId);
                this.OnCallDetailRecordUpdated(
                    TableSubscriptionUpdatedEventArgs<CallDetailRecordDto>.Create(
                        tableUpdate,
                        UserTable.CallDetails,
                        records
                    )
                );
                return;
            }

            // A single row is wrapped by the one-item Create overload, so listeners always receive
            // an array; a row that deserialises to null raises nothing.
            var record = this.JsonService.ToObject<CallDetailRecordDto>(recordToken);
            if (record == null)
            {
                return;
            }

            record.SystemId = messageSystemId;
            this.OnCallDetailRecordUpdated(
                TableSubscriptionUpdatedEventArgs<CallDetailRecordDto>.Create(
                    tableUpdate,
                    UserTable.CallDetails,
                    record
                )
            );
        }

        /// <summary>
        /// Follows the same branching as HandleCallDetailRecords, producing GrabPicRecordDto rows
        /// for GrabPicUpdated.
        /// </summary>
        private void HandleGrabPicRecords(int messageSystemId, JToken jToken)
        {
            var updateToken = jToken["updateType"];
            var tableUpdate = this.JsonService.ToObject<TableUpdateType>(updateToken);
            if (tableUpdate == default(TableUpdateType))
            {
                Logger.Warn($"Unknown server response '{jToken}'");
                return;
            }

            if (tableUpdate == TableUpdateType.TableCreated)
            {
                Logger.Info("GrabPic table has been created, not content available in this update.");
                return;
            }

            var recordToken = jToken["record"];
            if (recordToken == null)
            {
                this.OnGrabPicUpdated(TableSubscriptionUpdatedEventArgs<GrabPicRecordDto>.Create(tableUpdate, UserTable.GrabPic, new GrabPicRecordDto[0]));
                return;
            }

            if (recordToken is JArray)
            {
                var records = this.JsonService.ToObject<GrabPicRecordDto[]>(recordToken) ?? new GrabPicRecordDto[0];
                Array.ForEach(records, x => x.SystemId = messageSystemId);
                this.OnGrabPicUpdated(
                    TableSubscriptionUpdatedEventArgs<GrabPicRecordDto>.Create(
                        tableUpdate,
                        UserTable.GrabPic,
                        records
                    )
                );
                return;
            }

            var record = this.JsonService.ToObject<GrabPicRecordDto>(recordToken);
            if (record == null)
            {
                return;
            }

            record.SystemId = messageSystemId;
            this.OnGrabPicUpdated(
                TableSubscriptionUpdatedEventArgs<GrabPicRecordDto>.Create(
                    tableUpdate,
                    UserTable.GrabPic,
                    record
                )
            );
        }

        /// <summary>
        /// Writes a trace line and does nothing else.
        /// </summary>
        private void ConsumeSubscriptionServiceMessage()
        {
            Logger.Trace("Starting subscrit");
        }

        /// <summary>
        /// Follows the same branching as the other two table handlers, producing VoicemailRecordDto
        /// rows for VoicemailRecordsUpdated.
        /// </summary>
        private void HandleVoicemailRecords(int messageSystemId, JToken jToken)
        {
            var updateToken = jToken["updateType"];
            var tableUpdate = this.JsonService.ToObject<TableUpdateType>(updateToken);
            if (tableUpdate == default(TableUpdateType))
            {
                Logger.Warn($"Unknown server response '{jToken}'");
                return;
            }

            if (tableUpdate == TableUpdateType.TableCreated)
            {
                Logger.Info("Voicemail table has been created, not content available in this update.");
                return;
            }

            var recordToken = jToken["record"];
            if (recordToken == null)
            {
                this.OnVoicemailRecordsUpdated(TableSubscriptionUpdatedEventArgs<VoicemailRecordDto>.Create(tableUpdate, UserTable.CallDetails, new VoicemailRecordDto[0]));
                return;
            }

            if (recordToken is JArray)
            {
                var records = this.JsonService.ToObject<VoicemailRecordDto[]>(recordToken) ?? new VoicemailRecordDto[0];
                Array.ForEach(records, x => x.SystemId = messageSystemId);
                this.OnVoicemailRecordsUpdated(
                    TableSubscriptionUpdatedEventArgs<VoicemailRecordDto>.Create(
                        tableUpdate,
                        UserTable.CallDetails,
                        records
                    )
                );
                return;
            }

            var record = this.JsonService.ToObject<VoicemailRecordDto>(recordToken);
            if (record == null)
            {
                return;
            }

            record.SystemId = messageSystemId;
            this.OnVoicemailRecordsUpdated(
                TableSubscriptionUpdatedEventArgs<VoicemailRecordDto>.Create(
                    tableUpdate,
                    UserTable.CallDetails,
                    record
                )
            );
        }
    }
}
