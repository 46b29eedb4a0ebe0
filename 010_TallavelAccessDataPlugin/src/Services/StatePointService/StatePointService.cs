/*
 * Sends state point list, get and set requests over each access user's websocket wrapper, and
 * matches the server's replies back to them by a fresh guid placed in every request's meta block.
 * Each request kind keeps its outstanding entries in its own concurrent dictionary keyed by that
 * guid, and the entry is registered before the envelope is sent. Replies reach HandleMessage
 * through the message aggregator subscription. The command picks a handler, which removes the guid
 * entry, deserializes the data token and either raises one of the list or set events or completes
 * the task handed out by GetStatePoint. Replies whose guid is not registered are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.DataPlugin.Services.StatePointService
{
    internal class StatePointService : ServiceBase, IStatePointService
    {
        /// <summary>
        /// Static, so the lock is shared by every instance: set responses are handled one at a time
        /// across all services, and so are list replies through the lock below. Get responses take
        /// no lock.
        /// </summary>
        private static readonly object executeResponseLock = new object();
        private static readonly object executeListLock = new object();

        /// <summary>
        /// Outstanding set requests, keyed by request guid. The value is the caller's dto, which
        /// becomes the payload of SetStatePointExecuted when the matching response is removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, StatePointBaseDto> pendingOperations =
            new();

        /// <summary>
        /// Outstanding get requests, keyed by request guid. Each value carries the address and
        /// system id to stamp on the reply and the completion source whose task GetStatePoint
        /// returned.
        /// </summary>
        private readonly ConcurrentDictionary<string, StatePointDto> statePointGetCollection =
            new();

        /// <summary>
        /// Outstanding list requests, keyed by request guid. The stored list type is the only thing
        /// that decides how the reply data is parsed and which event is raised.
        /// </summary>
        private readonly ConcurrentDictionary<string, StatePointTypeList> listTypeRequests =
            new();

        #region Constructors

        /// <summary>
        /// Subscribing here is what routes StatePointServiceMessage instances from the aggregator
        /// into HandleMessage.
        /// </summary>
        public StatePointService([NotNull] IJsonService jsonService, [NotNull] IWebSocketContainer webSocketContainer, [NotNull] IMessageAggregator messageAggregator)
            : base(webSocketContainer, jsonService)
        {
            // Logs at trace level that the service is starting.
            Logger.Trace("StatePointService starting");

            // After this call the aggregator calls HandleMessage for every
            // StatePointServiceMessage it publishes.
            messageAggregator.Subscribe<StatePointServiceMessage>(this);
        }

        #endregion

        #region Events

        public event EventHandler<GenericListQueriedEventArgs<CameraDto>> CameraListReceived;
        public event EventHandler<GenericListQueriedEventArgs<StatePointDto<bool>>> SwitchListReceived;
        public event EventHandler<GenericListQueriedEventArgs<StatePointDto<string>>> RedirectionListReceived;
        public event EventHandler<GenericResultEventArgs<StatePointBaseDto>> SetStatePointExecuted;
        public event EventHandler<GenericListQueriedEventArgs<StatePointDto<bool>>> DoormaticListReceived;
        public event EventHandler<GenericListQueriedEventArgs<StatePointDto<bool>>> DoNotDisturbListReceived;

        #endregion

        #region Functions
        /// <summary>
        /// Fire-and-forget: the list arrives later through the matching ...ListReceived event, not
        /// as a return value. Throws AccessUserNotFoundException for a user without a websocket
        /// entry, and returns quietly with nothing sent or raised when the user is not connected.
        /// </summary>
        public void LoadList(AccessUser accessUser, StatePointTypeList listType)
        {
            // The user must have an entry in the websocket dictionary, otherwise there is no
            // wrapper to send through.
            if (!this.WebSocketContainer.WebSocketDictionary.ContainsKey(accessUser))
            {
                Logger.Warn($"AccessUser '{accessUser.Id}' not found in internal listing.");
                throw new AccessUserNotFoundException();
            }

            // A known but disconnected user sends nothing, so no list event follows for this call.
            if (!accessUser.IsConnected)
            {
                Logger.Warn($"AccessUser '{accessUser.Id}' ist not connected, no camera list available");
                return;
            }

            // The list type maps to a fixed filter set that tells the server which points to
            // return, and the same type is recorded so the reply can be parsed.
            this.LoadStatePointList(accessUser, listType, GenerateFilterItems(listType));
        }

        /// <summary>
        /// Sends a boolean value for one address. The outcome is reported only through
        /// SetStatePointExecuted, with the same dto as payload. Guard behaviour matches LoadList.
        /// </summary>
        public void SetStatePoint(AccessUser accessUser, StatePointDto<bool> statePointDto)
        {
            // check if access user is in list
            if (!this.WebSocketContainer.WebSocketDictionary.ContainsKey(accessUser))
            {
                Logger.Warn($"AccessUser '{accessUser.Id}' not found in internal listing.");
                throw new AccessUserNotFoundException();
            }

            // check if access user is connected to the server
            if (!accessUser.IsConnected)
            {
                Logger.Warn($"AccessUser '{accessUser.Id}' ist not connected, no camera list available");
                return;
            }

            // build server message
            var wsWrapper = this.WebSocketContainer.GetWebSocketWrapper(accessUser);
            // The meta block carries the session of this user's socket, a correlation guid and the
            // command the reply will echo.
            dynamic dynamicMetaContent = new ExpandoObject();

            dynamicMetaContent.session = wsWrapper.SessionId;
            // A new guid per call keys pendingOperations. It is added before the envelope is sent,
            // so a reply that arrives at once still finds its entry.
            dynamicMetaContent.guid = Guid.NewGuid().ToString();
            // HandleMessage routes replies carrying this command to HandleStatePointSetResponse.
            dynamicMetaContent.command = MetaCommand.StatePoint__Set;

            // build command execution request
            dynamic dynamicData = new ExpandoObject();

            // The server is told which entity is asking, alongside the address and the new value.
            dynamicData.inquirerEntityId = accessUser.EntityId;
            dynamicData.statepointAddress = statePointDto.Address;
            dynamicData.statepointValue = statePointDto.Value;

            //compile message
            var dynamicEnvelope = new DynamicEnvelope
            {
                Meta = dynamicMetaContent,
                Data = dynamicData
            };

            // Add state point to pending operations
            this.pendingOperations.TryAdd(dynamicMetaContent.guid, statePointDto);

            //serialize envelope
            var message = this.JsonService.Serialize(dynamicEnvelope);
            // Logged just before the envelope goes to the access client.
            Logger.Debug($"Sending state point change '{statePointDto.Address}' to system '{accessUser.Id}'");

            //send the command to the access client
            wsWrapper.SendEnvelope(message);
        }

        /// <summary>
        /// String-valued overload of the set request, built and correlated the same way as the
        /// boolean one.
        /// </summary>
        public void SetStatePoint(AccessUser accessUser, StatePointDto<string> statePointDto)
        {
            // check if access user is in list
            if (!this.WebSocketContainer.WebSocketDictionary.ContainsKey(accessUser))
            {
                Logger.Warn($"AccessUser '{accessUser.Id}' not found in internal listing.");
                throw new AccessUserNotFoundException();
            }

            // check if access user is connected to the server
            if (!accessUser.IsConnected)
            {
                // A disconnected user gets no request and no SetStatePointExecuted event.
                Logger.Warn($"AccessUser '{accessUser.Id}' ist not connected, no camera list available");
                return;
            }
            
            // build server message
            var wsWrapper = this.WebSocketContainer.GetWebSocketWrapper(accessUser);
            // This meta block has no language field, unlike the get and list requests.
            dynamic dynamicMetaContent = new ExpandoObject();

            dynamicMetaContent.session = wsWrapper.SessionId;
            dynamicMetaContent.guid = Guid.NewGuid().ToString();
            // Same Set command, so both overloads' replies go through the same response handler
            // and guid lookup.
            dynamicMetaContent.command = MetaCommand.StatePoint__Set;

            // build command execution request
            dynamic dynamicData = new ExpandoObject();

            dynamicData.inquirerEntityId = accessUser.EntityId;
            dynamicData.statepointAddress = statePointDto.Address;
            // The string value is sent under the same field name as the boolean one.
            dynamicData.statepointValue = statePointDto.Value;

            //compile message
            var dynamicEnvelope = new DynamicEnvelope
            {
                Meta = dynamicMetaContent,
                Data = dynamicData
            };

            // Add state point to pending operations
            this.pendingOperations.TryAdd(dynamicMetaContent.guid, statePointDto);

            //serialize envelope
            var message = this.JsonService.Serialize(dynamicEnvelope);
            // Logged just before the envelope goes to the access client.
            Logger.Debug($"Sending state point change '{statePointDto.Address}' to system '{accessUser.Id}'");

            //send the command to the access client
            wsWrapper.SendEnvelope(message);
        }

        /// <summary>
        /// Returns a task that completes when the reply for this request's guid is handled. It
        /// returns null rather than a task when the user is not connected, so callers must check
        /// for null before awaiting. Only HandleStatePointGetResponse completes the task.
        /// </summary>
        public Task<StatePointBaseDto> GetStatePoint(AccessUser accessUser, string statePointAddress)
        {
            // check if access user is in list
            if (!this.WebSocketContainer.WebSocketDictionary.ContainsKey(accessUser))
            {
                Logger.Warn($"AccessUser '{accessUser.Id}' not found in internal listing.");
                throw new AccessUserNotFoundException();
            }

            // check if access user is connected to the server
            if (!accessUser.IsConnected)
            {
                Logger.Warn($"AccessUser '{accessUser.Id}' ist not connected, no camera list available");
                return null;
            }

            // This dto is a placeholder holding the request's address and system id. Its
            // completion source provides the returned task, and its values are copied onto the
            // typed result built from the reply.
            var statePointGetDto = new StatePointDto()
            {
                SystemId = accessUser.Id,
                Address = statePointAddress
            };

            // build server message
            var wsWrapper = this.WebSocketContainer.GetWebSocketWrapper(accessUser);
            dynamic dynamicMetaContent = new ExpandoObject();
            dynamicMetaContent.session = wsWrapper.SessionId;
            dynamicMetaContent.guid = Guid.NewGuid().ToString();
            dynamicMetaContent.command = MetaCommand.StatePoint__Get;
            // Culture-specific replies use the container's current culture as a two-letter code,
            // for example "en" for English.
            dynamicMetaContent.language = this.WebSocketContainer.CurrentCulture.TwoLetterISOLanguageName;

            // build command execution request
            dynamic dynamicData = new ExpandoObject();
            dynamicData.inquirerEntityId = accessUser.EntityId;
            dynamicData.statepointAddress = statePointAddress;

            //compile message
            var dynamicEnvelope = new DynamicEnvelope { Meta = dynamicMetaContent, Data = dynamicData };

            //serialize envelope
            var message = this.JsonService.Serialize(dynamicEnvelope);

            //register the request only once
            if (!statePointGetCollection.ContainsKey(dynamicMetaContent.guid)) statePointGetCollection.TryAdd(dynamicMetaContent.guid, statePointGetDto);

            //send the command to the access client
            Logger.Debug($"Requesting data for state point '{statePointAddress}' to system '{accessUser.Id}'");
            wsWrapper.SendEnvelope(message);

            // The caller awaits this. The result's concrete type depends on the address: a
            // presence status, a string or a bool.
            return statePointGetDto.CompletionSource.Task;
        }

        #endregion

        /// <summary>
        /// Handle DataPluginMessage from the aggregator
        /// </summary>
        /// <param name="serviceMessage"></param>
        public override void HandleMessage(BaseServiceMessage serviceMessage)
        {
            // Messages of any other type are ignored.
            if (!(serviceMessage is StatePointServiceMessage message)) return;

            // List replies are serialized under executeListLock because they read and remove
            // entries in listTypeRequests before raising events.
            if (message.Command.Equals(MetaCommand.StatePoint__List))
            {
                lock (executeListLock)
                {
                    this.HandleStatePointListMessage(message);
                }

                return;
            }

            // Set responses are serialized under executeResponseLock around the pendingOperations
            // lookup and removal.
            if (message.Command.Equals(MetaCommand.StatePoint__Set))
            {
                lock (executeResponseLock)
                {
                    this.HandleStatePointSetResponse(message);
                }

                return;
            }

            // Any command other than List or Set is treated as a get response. It is matched only
            // by guid in statePointGetCollection, and nothing happens if the guid is unknown.
            this.HandleStatePointGetResponse(message);
        }

        /// <summary>
        /// Event for CameraList Result
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCameraListReceived(GenericListQueriedEventArgs<CameraDto> e)
        {
            // Copying the delegate to a local means a subscriber leaving between the null check
            // and the call cannot cause a null invocation.
            var handler = this.CameraListReceived;

            // Logs before the null check, so the trace appears even when nobody is subscribed.
            Logger.Trace($"Invoking {nameof(CameraListReceived)} event, with result '{(e.IsValid ? "is valid" : "is invalid")}' and '{e.Content.Length}' cameras");
            if (handler == null) return;

            handler(this, e);
        }

        /// <summary>
        /// Event for SwitchList Result
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSwitchListReceived(GenericListQueriedEventArgs<StatePointDto<bool>> e)
        {
            // Local copy of the delegate, as in OnCameraListReceived.
            var handler = this.SwitchListReceived;

            Logger.Trace($"Invoking {nameof(SwitchListReceived)} event, with result '{(e.IsValid ? "is valid" : "is invalid")}' and '{e.Content.Length}' switches");
            if (handler == null) return;

            handler(this, e);
        }

        /// <summary>
        /// Event for SetStatePointResult
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSetStatePointExecuted(GenericResultEventArgs<StatePointBaseDto> e)
        {
            // Local copy of the delegate, invoked below only when it is not null.
            var handler = this.SetStatePointExecuted;

            // The trace reads e.Value.Address, so the payload is expected to be the dto stored
            // when the request was sent.
            Logger.Trace($"Invoking {nameof(SetStatePointExecuted)} event, with statepoint change '{e.Value.Address}' was executed '{(e.IsValid ? "is valid" : "is invalid")}'");
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Event for DoormaticList Result
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDoormaticListReceived(GenericListQueriedEventArgs<StatePointDto<bool>> e)
        {
            // Local copy of the delegate before the null check.
            var handler = this.DoormaticListReceived;

            Logger.Trace($"Invoking {nameof(DoormaticListReceived)} event, with result '{(e.IsValid ? "is valid" : "is invalid")}' and '{e.Content.Length}' doormatics");
            if (handler == null) return;

            handler(this, e);
        }

        /// <summary>
        /// Event for RedirectionList Result
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnRedirectionListReceived(GenericListQueriedEventArgs<StatePointDto<string>> e)
        {
            // Local copy of the delegate before the null check.
            var handler = this.RedirectionListReceived;

            Logger.Trace($"Invoking {nameof(RedirectionListReceived)} event, with result '{(e.IsValid ? "is valid" : "is invalid")}' and '{e.Content.Length}' redirections");
            if (handler == null) return;

            handler(this, e);
        }

        /// <summary>
        /// Event for DoNotDisturbList Result
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDoNotDisturbListReceived(GenericListQueriedEventArgs<StatePointDto<bool>> e)
        {
            // Local copy of the delegate before the null check.
            var handler = this.DoNotDisturbListReceived;

            Logger.Trace($"Invoking {nameof(DoNotDisturbListReceived)} event, with result '{(e.IsValid ? "is valid" : "is invalid")}' and '{e.Content.Length}' DND statepoints.");
            if (handler == null) return;

            handler(this, e);
        }

        /// <summary>
        /// Empties all three correlation maps. Tasks from GetStatePoint that are still pending are
        /// not completed, and replies arriving later are dropped because their guids are no longer
        /// registered.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.pendingOperations.Clear();
            this.statePointGetCollection.Clear();
            this.listTypeRequests.Clear();
        }

        /// <summary>
        /// Builds and sends one list request. The filter array is serialized as the data's filter
        /// field, and an empty array is sent as an empty filter.
        /// </summary>
        private void LoadStatePointList([NotNull] AccessUser accessUser, StatePointTypeList requestType, [CanBeNull][ItemCanBeNull] params FilterItem[] filters)
        {
            // build server message
            var wsWrapper = this.WebSocketContainer.GetWebSocketWrapper(accessUser);
            dynamic dynamicMetaContent = new ExpandoObject();
            dynamicMetaContent.session = wsWrapper.SessionId;
            dynamicMetaContent.guid = Guid.NewGuid().ToString();
            dynamicMetaContent.command = MetaCommand.StatePoint__List;
            // Same two-letter language code as GetStatePoint.
            dynamicMetaContent.language = this.WebSocketContainer.CurrentCulture.TwoLetterISOLanguageName;

            // build command execution request
            dynamic dynamicData = new ExpandoObject();
            dynamicData.inquirerEntityId = accessUser.EntityId;
            dynamicData.filter = filters;

            // compile message
            var dynamicEnvelope = new DynamicEnvelope { Meta = dynamicMetaContent, Data = dynamicData };

            //serialize envelope
            Logger.Trace($"Requesting '{requestType}' list from server.");
            // The request type is recorded under the guid before sending, so the reply handler can
            // tell which list was asked for.
            this.listTypeRequests.TryAdd(dynamicMetaContent.guid, requestType);

            var message = this.JsonService.Serialize(dynamicEnvelope);
            wsWrapper.SendEnvelope(message);
        }

        /// <summary>
        /// handle StatePointList actions
        /// </summary>
        /// <param name="message"></param>
        private void HandleStatePointListMessage([NotNull] StatePointServiceMessage message)
        {
            // Guards against replies never requested or already handled, for example a second
            // reply with the same guid after the first removed the entry.
            if (!listTypeRequests.ContainsKey(message.Guid))
            {
                Logger.Warn($"Unregistered request received, ignoring '{message.Guid}'.");
                return;
            }

            // Runs under executeListLock, so the entry found above is still there to remove.
            // requestTyp then holds the type recorded when the request was sent.
            listTypeRequests.TryRemove(message.Guid, out var requestTyp);
            // Camera and Redirection replies have their own data shapes. Every other type is
            // parsed as address-to-bool pairs.
            switch (requestTyp)
            {
                case StatePointTypeList.Camera:
                    this.HandleCameraStatePointListMessage(message);
                    break;

                case StatePointTypeList.Redirection:
                    this.HandleRedirectionStatePointListMessage(message);
                    break;

                default:
                    this.HandleBooleanStatePointListMessage(message, requestTyp);
                    break;
            }
        }
        
        /// <summary>
        /// Expects the data token to be a JSON object mapping each state point address to its
        /// boolean dto. The dictionary key becomes the Address, and the point type is derived from
        /// the key. Only Doormatic, DoNotDisturb and Switch raise an event here; any other type
        /// passed in is parsed and then dropped.
        /// </summary>
        private void HandleBooleanStatePointListMessage(BaseServiceMessage message, StatePointTypeList requestType)
        {
            Logger.Trace("BooleanStatePointList data received.");
            // The server sends a map, not an array. For example, two entries yield two dtos whose
            // Address values are the two keys.
            var statePointCollection = this.JsonService.ToObject<Dictionary<string, StatePointDto<bool>>>(message.DataToken);

            // iterate through the dictionary and determine the address, system and type of each state point
            foreach (var statePoint in statePointCollection)
            {
                // The dto body itself does not carry its address; it is taken from the key.
                statePoint.Value.Address = statePoint.Key;
                statePoint.Value.SystemId = message.SystemId;
                statePoint.Value.StatePointType = statePoint.Key.ToStatePointType();
            }
            
            // The event is chosen by the recorded request type, not by the data. Every raised list
            // is marked valid.
            switch (requestType)
            {
                case StatePointTypeList.Doormatic:
                    this.OnDoormaticListReceived(GenericListQueriedEventArgs<StatePointDto<bool>>.Create(message.SystemId, statePointCollection.Values.ToArray(), isValid: true));
                    break;

                case StatePointTypeList.DoNotDisturb:
                    this.OnDoNotDisturbListReceived(GenericListQueriedEventArgs<StatePointDto<bool>>.Create(message.SystemId, statePointCollection.Values.ToArray(), isValid: true));
                    break;

                case StatePointTypeList.Switch:
                    this.OnSwitchListReceived(GenericListQueriedEventArgs<StatePointDto<bool>>.Create(message.SystemId, statePointCollection.Values.ToArray(), isValid: true));
                    break;
            }
        }

        /// <summary>
        /// Handle the CameraStatePointMessage
        /// </summary>
        /// <param name="message"></param>
        private void HandleCameraStatePointListMessage(StatePointServiceMessage message)
        {
            // Camera replies map a camera id to its dto. Both catch clauses end the method without
            // raising CameraListReceived.
            Logger.Trace("CameraStatePointList data received.");
            try
            {
                var statePointCollection = this.JsonService.ToObject<Dictionary<string, CameraDto>>(message.DataToken);

                // iterate through the dictionary and set id and system of each camera
                foreach (var statePoint in statePointCollection)
                {
                    // For cameras the key becomes Id rather than Address, and no state point type
                    // is set.
                    statePoint.Value.Id = statePoint.Key;
                    statePoint.Value.SystemId = message.SystemId;
                }

                this.OnCameraListReceived(GenericListQueriedEventArgs<CameraDto>.Create(message.SystemId, statePointCollection.Values.ToArray(), isValid: true));
            }
            catch (ArgumentException e)
            {
                // An ArgumentException is written to the console. A JsonSerializationException is
                // discarded without any output.
                Console.WriteLine(e);
            }
            catch (JsonSerializationException)
            {
            }
        }

        /// <summary>
        /// Handle the RedirectionStatePointMessage
        /// </summary>
        /// <param name="message"></param>
        private void HandleRedirectionStatePointListMessage(StatePointServiceMessage message)
        {
            // Same handling as the boolean list, but the values are strings, and the result always
            // goes to RedirectionListReceived.
            Logger.Trace("RedirectionStatePointList data received.");
            var statePointCollection = this.JsonService.ToObject<Dictionary<string, StatePointDto<string>>>(message.DataToken);
            
            // iterate through the dictionary and determine the address, system and type of each state point
            foreach (var statePoint in statePointCollection)
            {
                // Address and system come from the key and the message, as for boolean lists.
                statePoint.Value.Address = statePoint.Key;
                statePoint.Value.SystemId = message.SystemId;
                statePoint.Value.StatePointType = statePoint.Key.ToStatePointType();
            }

            // Every raised redirection list is marked valid.
            this.OnRedirectionListReceived(GenericListQueriedEventArgs<StatePointDto<string>>.Create(message.SystemId, statePointCollection.Values.ToArray(), isValid: true));
        }

        /// <summary>
        /// Handle the StatePointGetMessage
        /// </summary>
        /// <param name="message"></param>
        private void HandleStatePointGetResponse([NotNull] StatePointServiceMessage message)
        {
            // There is no lock on this path. The ContainsKey check skips unknown guids cheaply,
            // and TryRemove below lets only one thread take the entry if two replies race.
            if (!statePointGetCollection.ContainsKey(message.Guid)) return;
            // After a successful remove, this handler alone completes the entry's task.
            if (!statePointGetCollection.TryRemove(message.Guid, out var getStatePoint)) return;

            // The value type is picked from the address text: one containing "presence" becomes a
            // ServerContactStatus, one ending in "redir" becomes a string, anything else a bool.
            // For example, an address ending in ".redir" yields StatePointDto<string>.
            StatePointBaseDto statePointGetDto;

            //dirty hack
            if (getStatePoint.Address.Contains("presence"))
                statePointGetDto = this.JsonService.ToObject<StatePointDto<ServerContactStatus>>(message.DataToken);
            else if (getStatePoint.Address.EndsWith("redir"))
                statePointGetDto = this.JsonService.ToObject<StatePointDto<string>>(message.DataToken);
            else
                statePointGetDto = this.JsonService.ToObject<StatePointDto<bool>>(message.DataToken);

            // finish the Task
            statePointGetDto.Address = getStatePoint.Address;
            // Address and system id are taken from the stored request rather than the reply body.
            statePointGetDto.SystemId = getStatePoint.SystemId;
            // Completes the task GetStatePoint returned, with the typed dto as its result.
            getStatePoint.CompletionSource.SetResult(statePointGetDto);
        }

        /// <summary>
        /// Handle the StatePointSetMessage
        /// </summary>
        /// <param name="message"></param>
        private void HandleStatePointSetResponse([NotNull] StatePointServiceMessage message)
        {
            // Set responses are correlated through the guid in the meta token, unlike list and get
            // replies, which use message.Guid.
            Logger.Debug("SetStatePoint response received.");

            // The meta token is deserialized to MetaContent to read that guid.
            var metaContent = this.JsonService.ToObject<MetaContent>(message.MetaToken);

            // An unknown guid, for example a response already handled, is logged and dropped.
            if (!pendingOperations.ContainsKey(metaContent.Guid))
            {
                Logger.Warn($"Operation with guid '{metaContent.Guid}' is not pending");
                return;
            }

            // The data token is a single boolean result, passed with the original dto into the
            // event args.
            var executionResult = this.JsonService.ToObject<bool>(message.DataToken);

            // Under executeResponseLock, and TryRemove guarantees at most one
            // SetStatePointExecuted per guid.
            if (this.pendingOperations.TryRemove(metaContent.Guid, out var statePoint))
                this.OnSetStatePointExecuted(GenericResultEventArgs<StatePointBaseDto>.Create(executionResult, statePoint));
        }

        /// <summary>
        /// Turns a list type into the server-side filters. Switch asks for all boolean points
        /// except those named "dnd" and "doormatic", which have their own list types, so the three
        /// boolean lists do not overlap by those names. A type with no case gets an empty filter
        /// array.
        /// </summary>
        private FilterItem[] GenerateFilterItems(StatePointTypeList listType)
        {
            switch (listType)
            {
                case StatePointTypeList.Camera:
                    // Cameras are filtered by type only, with no name.
                    return new[]
                    {
                        new FilterItem()
                        {
                            FilterType = StatePointType.Camera
                        }
                    };
                case StatePointTypeList.Redirection:
                    // Redirections are filtered by the Redir type and the name "redir".
                    return new[]
                    {
                        new FilterItem()
                        {
                            FilterType = StatePointType.Redir,
                            Name = "redir"
                        }
                    };
                case StatePointTypeList.Switch:
                    // The first item takes every boolean point, and the next two remove the ones
                    // named "dnd" and "doormatic".
                    return new[]
                    {
                        new FilterItem()
                        {
                            FilterType = StatePointType.Bool
                        },
                        new FilterItem()
                        {
                            FilterType = StatePointType.Bool,
                            Name = "dnd",
                            Exclude = true
                        },
                        new FilterItem()
                        {
                            FilterType = StatePointType.Bool,
                            Name = "doormatic",
                            Exclude = true
                        }
                    };
                case StatePointTypeList.DoNotDisturb:
                    // Only boolean points named "dnd".
                    return new[]
                    {
                        new FilterItem()
                        {
                            FilterType = StatePointType.Bool,
                            Name = "dnd"
                        }
                    };
                case StatePointTypeList.Doormatic:
                    // Only boolean points named "doormatic". Exclude is set to false explicitly.
                    return new[]
                    {
                        new FilterItem()
                        {
                            FilterType = StatePointType.Bool,
                            Name = "doormatic",
                            Exclude = false
                        }
                    };
                default:
                    // An empty array, sent as an empty filter list.
                    return new FilterItem[0];
            }
        }
    }
}
