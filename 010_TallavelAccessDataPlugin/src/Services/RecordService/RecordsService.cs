/*
 * Sends record requests for an access user over the shared WebSocket and turns the server's JSON
 * replies into typed events. Contact add, update and delete go out as one-way envelopes. Table
 * loads and record deletes are given a fresh GUID and stored in trackedRequests before they are
 * sent. HandleMessage parses each RecordServiceMessage and takes its tracked entry out by the GUID
 * echoed in meta.guid. It then uses the stored UserTable to pick the handler that deserializes,
 * stamps and orders the records before raising the matching Loaded event.
 */
using JetBrains.Annotations;
using Ninject;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;

namespace Tallavel.Access.DataPlugin.Services.RecordService
{
    /// <summary>
    /// Service for one or more access users that share the connection wrapper returned by
    /// WebSocketContainer.GetWebSocketWrapper, with request and reply matched through meta.guid.
    /// </summary>
    internal class RecordsService : ServiceBase, IRecordsService
    {
        [NotNull]
        private readonly ServiceHelper serviceHelper;
        /// <summary>
        /// Pending requests keyed by the GUID sent as meta.guid. LoadRecords and DeleteRecord add
        /// to it, and HandleMessage removes from it. Item holds the MetaCommand and Value the
        /// UserTable, which HandleMessage uses to route a Table__Get reply.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TrackRequestItem<MetaCommand, UserTable, int>> trackedRequests = new ConcurrentDictionary<Guid, TrackRequestItem<MetaCommand, UserTable, int>>();

        public RecordsService([NotNull]IWebSocketContainer webSocketContainer,
                              [NotNull]IMessageAggregator messageAggregator,
                              [NotNull]IJsonService jsonService,
                              [NotNull]ServiceHelper serviceHelper)
            : base(webSocketContainer, jsonService)
        {
            Logger.Trace("RecordsService starting");
            this.serviceHelper = serviceHelper;
            // Registers this instance for RecordServiceMessage. HandleMessage also ignores any
            // other BaseServiceMessage it is given.
            messageAggregator.Subscribe<RecordServiceMessage>(this);
        }

        /// <summary>
        /// Raised if remote contact list is successfully loaded.
        /// </summary>
        public event EventHandler<GenericListQueriedEventArgs<ContactDto>> ContactListLoaded;

        /// <summary>
        /// Raised if remote CallDetailRecords are successfully loaded.
        /// </summary>
        public event EventHandler<GenericListQueriedEventArgs<CallDetailRecordDto>> CallDetailRecordsLoaded;

        /// <summary>
        /// Raised if remote VoicemailRecords are successfully loaded.
        /// </summary>
        public event EventHandler<GenericListQueriedEventArgs<VoicemailRecordDto>> VoicemailRecordsLoaded;

        /// <summary>
        /// Raised if remote GrabPicRecords are successfully loaded.
        /// </summary>
        public event EventHandler<GenericListQueriedEventArgs<GrabPicRecordDto>> GrabPicRecordsLoaded;

        public void AddContact(ContactDto contact)
        {
            // The add, modify and delete calls differ only in the command passed. None of them is
            // tracked, so no reply is routed back to a caller.
            SendContactDtoEnvelope(MetaCommand.Contact__Add_Record, contact);
        }

        public void ModifyContact(ContactDto contact)
        {
            SendContactDtoEnvelope(MetaCommand.Contact__Update_Record, contact);
        }

        public void DeleteContact(ContactDto contact)
        {
            SendContactDtoEnvelope(MetaCommand.Contact__Delete_Record, contact);
        }

        public void LoadRecords(UserTable userTable)
        {
            // Uses the AccessUser property inherited from ServiceBase.
            LoadRecords(userTable, AccessUser);
        }

        public void LoadRecords(UserTable userTable, AccessUser accessUser)
        {
            // An unknown user is an error and throws. A known but disconnected user only logs and
            // returns, so nothing is tracked or sent.
            if (!WebSocketContainer.WebSocketDictionary.ContainsKey(accessUser))
            {
                Logger.Warn(String.Format("AccessUser '{0}' not found in internal listing.", accessUser.Id));
                throw new AccessUserNotFoundException();
            }

            if (!accessUser.IsConnected)
            {
                Logger.Warn(String.Format("AccessUser '{0}' ist not connected, no contact list available", accessUser.Id));
                return;
            }

            // The new GUID is both the dictionary key and the meta.guid sent to the server, which
            // lets the reply be matched to this table.
            var trackRequestItem = new TrackRequestItem<MetaCommand, UserTable, int>(Guid.NewGuid(), MetaCommand.Table__Get, userTable);

            var requestTag = trackRequestItem.RequestId.ToString();

            var webSocketWrapper = WebSocketContainer.GetWebSocketWrapper();

            dynamic meta = new ExpandoObject();
            meta.session = webSocketWrapper.SessionId;
            meta.guid = requestTag;
            meta.command = trackRequestItem.Item;

            dynamic data = new ExpandoObject();
            data.entityId = accessUser.EntityId;
            // The server expects its own table id, so the UserTable enum is translated through
            // serviceHelper rather than sent as is.
            data.tableId = serviceHelper.GetUserTableMapping(userTable);

            var accessMessageEnvelope = new DynamicEnvelope
            {
                Meta = meta,
                Data = data
            };

            // The entry is registered before sending so that a reply handled on another thread can
            // always find it. If TryAdd fails, nothing is sent and no event will follow.
            if (trackedRequests.TryAdd(trackRequestItem.RequestId, trackRequestItem))
            {
                var envelopeJson = JsonService.Serialize(accessMessageEnvelope);
                Logger.Info(String.Format("Loading '{0}' for AccessUser '{1}' from server '{2}'", userTable, accessUser.Id, accessUser.Server));
                webSocketWrapper.SendEnvelope(envelopeJson);
            }
            else
                Logger.Warn(String.Format("Could not add request '{0}' => '{1}'  to the trackedRequests dictionary.", trackRequestItem.Item, trackRequestItem.Value));
        }

        /// <summary>
        /// Delete a set of Records in the specified <see cref="UserTable"/>.
        /// </summary>
        public void DeleteRecord(UserTable userTable, Guid[] recordId)
        {
            // Delegates with the inherited AccessUser, so the same existence and connection checks
            // apply.
            DeleteRecord(userTable, AccessUser, recordId);
        }

        /// <summary>
        /// Delete a set of Records in the specified <see cref="UserTable"/>.
        /// </summary>
        public void DeleteRecord(UserTable userTable, AccessUser accessUser, Guid[] recordId)
        {
            if (!WebSocketContainer.WebSocketDictionary.ContainsKey(accessUser))
            {
                Logger.Warn(String.Format("AccessUser '{0}' not found in internal listing.", accessUser.Id));
                throw new AccessUserNotFoundException();
            }

            if (!accessUser.IsConnected)
            {
                Logger.Warn(String.Format("AccessUser '{0}' ist not connected, no contact list available", accessUser.Id));
                return;
            }

            // This check runs after the user checks, so an unknown user still throws even when
            // recordId is null or empty. An empty request is only logged.
            if (recordId == null || !recordId.Any())
            {
                Logger.Warn("No record to delete from server.");
                return;
            }

            var recordIdClone = new object[recordId.Length];
            Array.Copy(recordId, recordIdClone, recordId.Length);

            // Tracked under Table__Delete_Record. HandleMessage switches on message.Command, and
            // only its Table__Get branch routes by table, so a delete reply just consumes its
            // tracked entry.
            var trackRequestItem = new TrackRequestItem<MetaCommand, UserTable, int>(Guid.NewGuid(), MetaCommand.Table__Delete_Record, userTable);

            var requestTag = trackRequestItem.RequestId.ToString();

            var webSocketWrapper = WebSocketContainer.GetWebSocketWrapper();

            dynamic meta = new ExpandoObject();
            meta.session = webSocketWrapper.SessionId;
            meta.guid = requestTag;
            meta.command = trackRequestItem.Item;

            dynamic data = new ExpandoObject();
            data.entityId = accessUser.EntityId;
            data.tableId = serviceHelper.GetUserTableMapping(userTable);

            // The payload shape depends on the count. One GUID becomes a single record object,
            // while three GUIDs become an array of three RecordDto, each carrying only its Guid.
            if (recordId.Length == 1)
            {
                Logger.Debug("Deleting record with id '{0}'", recordId[0]);
                data.record = new RecordDto() { Guid = recordId[0] };
            }
            else
            {
                Logger.Debug("Deleting '{0}' records from the server.", recordId.Length);
                data.record = recordId.Select(guid => new RecordDto() { Guid = guid }).ToArray();
            }

            var accessMessageEnvelope = new DynamicEnvelope
            {
                Meta = meta,
                Data = data
            };

            if (trackedRequests.TryAdd(trackRequestItem.RequestId, trackRequestItem))
            {
                var envelopeJson = JsonService.Serialize(accessMessageEnvelope);
                Logger.Info(String.Format("Deleting records from '{0}' for AccessUser '{1}' from server '{2}'", userTable, accessUser.Id, accessUser.Server));
                webSocketWrapper.SendEnvelope(envelopeJson);
            }
            else
                Logger.Warn(String.Format("Could not add request '{0}' => '{1}'  to the trackedRequests dictionary.", trackRequestItem.Item, trackRequestItem.Value));
        }

        public override void HandleMessage(BaseServiceMessage serviceMessage)
        {
            // Pattern match and guard in one step. Non-record messages return before any parsing.
            if (!(serviceMessage is RecordServiceMessage message))
                return;

            // meta.status and meta.guid are read from every reply before dispatch. A reply missing
            // either property fails here, before the tracked entry is touched.
            var jsonToken = Newtonsoft.Json.Linq.JObject.Parse(message.Content);
            var statusToken = jsonToken["meta"]["status"];
            var status = JsonService.ToObject<HttpStatusCode>(statusToken);

            var guidToken = jsonToken["meta"]["guid"];
            var requestId = JsonService.ToObject<Guid>(guidToken);

            // The entry is removed before the command is inspected, so every matched reply
            // consumes its entry, even a failed one. A GUID that was never tracked, or was already
            // removed or cleared by Dispose, is dropped with a warning.
            if (!trackedRequests.TryRemove(requestId, out TrackRequestItem<MetaCommand, UserTable, int> requestItem))
            {
                Logger.Warn(String.Format("No tracked request with requestId '{0}' found.", requestId));
                return;
            }

            // Dispatch uses the command on the incoming message, not the one stored in the tracked
            // item.
            switch (message.Command)
            {
                case MetaCommand.Contact__Get_Records:
                    Logger.Trace("ContactList data received.");
                    var data = jsonToken["data"];
                    var contacts = JsonService.ToObject<ContactDto[]>(data);
                    // Each contact is stamped with the system id of the message it arrived on, so
                    // consumers can tell which system it belongs to.
                    Array.ForEach(contacts, dt => dt.SystemId = message.SystemId);
                    var accessUser = AccessUsers.FirstOrDefault(au => au.Id.Equals(message.SystemId));
                    if (accessUser != null)
                    {
                        // The contact whose Uid equals the user's PresenceAddress is flagged as
                        // the user's own entry. If there is no match, or no AccessUser has that
                        // id, no contact is flagged.
                        var me = contacts.FirstOrDefault(ct => ct.Uid.Equals(accessUser.PresenceAddress));
                        if (me != null)
                        {
                            me.IsUser = true;
                        }
                    }
                    OnContactListLoaded(GenericListQueriedEventArgs<ContactDto>.Create(message.SystemId, contacts, true));
                    break;

                case MetaCommand.Table__Get:
                    // The table stored at send time chooses the handler, because the reply itself
                    // is not inspected for a table id here.
                    switch (requestItem.Value)
                    {
                        case UserTable.CallDetails:
                            {
                                // On a non-OK status no event is raised, so subscribers get
                                // nothing for this request, and its tracked entry is already gone.
                                if (status != HttpStatusCode.OK)
                                {
                                    Logger.Warn(String.Format("Request for CallDetailRecords has failed, error '{0}'", status));
                                    return;
                                }

                                HandleGetCallDetailRecordsResponse(message.SystemId, jsonToken["data"]);
                                break;
                            }
                        case UserTable.GrabPic:
                            {
                                if (status != HttpStatusCode.OK)
                                {
                                    Logger.Warn(String.Format("Request for GrabPicRecords has failed, error '{0}'", status));
                                    return;
                                }

                                HandleGetGrabPicRecordsResponse(message.SystemId, jsonToken["data"]);
                                break;
                            }
                        case UserTable.Voicemail:
                            {
                                if (status != HttpStatusCode.OK)
                                {
                                    Logger.Warn(String.Format("Request for GrabPicRecords has failed, error '{0}'", status));
                                    return;
                                }

                                HandleGetVoicemailRecordsResponse(message.SystemId, jsonToken["data"]);
                                break;
                            }
                    }
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Forgets all pending requests. Replies that arrive later no longer match in
            // HandleMessage.
            trackedRequests.Clear();
        }

        #region Event Invocators

        protected virtual void OnContactListLoaded([NotNull]GenericListQueriedEventArgs<ContactDto> e)
        {
            // The delegate is copied to a local first, so a subscriber removed between the null
            // check and Invoke cannot cause a NullReferenceException.
            var loaded = ContactListLoaded;
            Logger.Trace(String.Format("Invoking {0} event, with '{1}' contacts", nameof(ContactListLoaded), e.Content.Length));
            loaded?.Invoke(this, e);
        }

        protected virtual void OnCallDetailRecordsLoaded(GenericListQueriedEventArgs<CallDetailRecordDto> e)
        {
            var loaded = CallDetailRecordsLoaded;
            Logger.Trace(String.Format("Invoking {0} event, with '{1}' CallDetailRecordsDto", nameof(CallDetailRecordsLoaded), e.Content.Length));
            loaded?.Invoke(this, e);
        }

        protected virtual void OnGrabPicRecordsLoaded(GenericListQueriedEventArgs<GrabPicRecordDto> e)
        {
            var loaded = GrabPicRecordsLoaded;
            Logger.Trace(String.Format("Invoking {0} event, with '{1}' GrabPicRecordsDto", nameof(GrabPicRecordsLoaded), e.Content.Length));
            loaded?.Invoke(this, e);
        }

        protected virtual void OnVoicemailRecordsLoaded(GenericListQueriedEventArgs<VoicemailRecordDto> e)
        {
            var loaded = VoicemailRecordsLoaded;
            Logger.Trace(String.Format("Invoking {0} event, with '{1}' CallDetailRecordsDto", nameof(VoicemailRecordsLoaded), e.Content.Length));
            loaded?.Invoke(this, e);
        }

        #endregion

        private void SendContactDtoEnvelope(MetaCommand command, ContactDto contact)
        {
            // Only the three contact commands are accepted. Any other command is logged and
            // nothing is sent.
            if (command != MetaCommand.Contact__Add_Record
                && command != MetaCommand.Contact__Update_Record
                && command != MetaCommand.Contact__Delete_Record)
            {
                Logger.Warn(String.Format("Invalid command '{0}' for this function.", command));
                return;
            }

            // The user is taken from the contact's SystemId rather than from the AccessUser
            // property. There is no existence check before IsConnected is read.
            var accessUser = WebSocketContainer.GetAccessUser(contact.SystemId);
            if (!accessUser.IsConnected)
            {
                Logger.Warn("AccessUser '{0}' ist not connected, no contact action available");
                return;
            }

            var webSocketWrapper = WebSocketContainer.GetWebSocketWrapper();

            dynamic meta = new ExpandoObject();
            meta.session = webSocketWrapper.SessionId;
            // This GUID is not added to trackedRequests, so a reply carrying it has no matching
            // entry in HandleMessage.
            meta.guid = Guid.NewGuid().ToString();
            meta.command = command;

            dynamic data = new ExpandoObject();
            // Contact envelopes name the sender as inquirerEntityId, while the table requests
            // above use entityId plus tableId.
            data.inquirerEntityId = accessUser.EntityId;

            //only use the record field
            data.record = contact;

            var accessMessageEnvelope =
                new DynamicEnvelope
                {
                    Meta = meta,
                    Data = data
                };

            var envelopeJson = JsonService.Serialize(accessMessageEnvelope);
            webSocketWrapper.SendEnvelope(envelopeJson);
        }

        private void HandleGetCallDetailRecordsResponse(int messageSystemId, Newtonsoft.Json.Linq.JToken dataToken)
        {
            Logger.Trace("CallDetailList data received.");
            var recordDtos = new List<CallDetailRecordDto>();

            // A JSON null gives an empty list, but the event is still raised with an empty array.
            // An array is deserialized as many records, and any other token is treated as one
            // record.
            if (dataToken.Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                if (dataToken is Newtonsoft.Json.Linq.JArray)
                    recordDtos.AddRange(JsonService.ToObject<CallDetailRecordDto[]>(dataToken).OrderByDescending(dto => dto.Time));
                else
                    recordDtos.Add(JsonService.ToObject<CallDetailRecordDto>(dataToken));
            }

            if (recordDtos.Any())
            {
                // Each record is stamped with the system id of the message, then the list is
                // ordered by Time, newest first. For example, records at 10:00 and 12:00 come out
                // with 12:00 first.
                recordDtos.ForEach(x => x.SystemId = messageSystemId);

                recordDtos = recordDtos.OrderByDescending(x => x.Time).ToList();
            }
            OnCallDetailRecordsLoaded(GenericListQueriedEventArgs<CallDetailRecordDto>.Create(messageSystemId, recordDtos.ToArray(), true));
        }

        private void HandleGetVoicemailRecordsResponse(int messageSystemId, Newtonsoft.Json.Linq.JToken dataToken)
        {
            Logger.Trace("VoiceMessageList data received.");
            var recordDtos = new List<VoicemailRecordDto>();

            // Same shape handling as the call detail handler: null gives an empty result, an array
            // gives many records and a single object gives one.
            if (dataToken.Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                if (dataToken is Newtonsoft.Json.Linq.JArray)
                    recordDtos.AddRange(JsonService.ToObject<VoicemailRecordDto[]>(dataToken).OrderByDescending(dto => dto.Time));
                else
                    recordDtos.Add(JsonService.ToObject<VoicemailRecordDto>(dataToken));
            }

            if (recordDtos.Any())
            {
                // Stamping and newest-first ordering follow the call detail handler, so voicemail
                // subscribers also receive records sorted by Time, newest first.
                recordDtos.ForEach(x => x.SystemId = messageSystemId);

                recordDtos = recordDtos.OrderByDescending(x => x.Time).ToList();
            }
            OnVoicemailRecordsLoaded(GenericListQueriedEventArgs<VoicemailRecordDto>.Create(messageSystemId, recordDtos.ToArray(), true));
        }

        private void HandleGetGrabPicRecordsResponse(int messageSystemId, Newtonsoft.Json.Linq.JToken dataToken)
        {
            Logger.Trace("GrabPicList data received.");
            var recordDtos = new List<GrabPicRecordDto>();

            // Array replies are ordered by Time, newest first, as they are added. A single object
            // yields a one-element list that needs no ordering.
            if (dataToken.Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                if (dataToken is Newtonsoft.Json.Linq.JArray)
                    recordDtos.AddRange(JsonService.ToObject<GrabPicRecordDto[]>(dataToken).OrderByDescending(dto => dto.Time));
                else
                    recordDtos.Add(JsonService.ToObject<GrabPicRecordDto>(dataToken));
            }

            if (recordDtos.Any())
            {
                // Unlike the other two handlers, there is no second sort after stamping, so the
                // order comes only from the ordering applied when the array was added.
                recordDtos.ForEach(x => x.SystemId = messageSystemId);
            }
            OnGrabPicRecordsLoaded(GenericListQueriedEventArgs<GrabPicRecordDto>.Create(messageSystemId, recordDtos.ToArray(), true));
        }
    }
}
