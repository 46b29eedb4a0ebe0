/*
 * Converts outgoing envelopes to message text and parses incoming text into typed envelopes. The
 * payload type of each incoming message is chosen from its command and, for replies, from the
 * request that caused them. CreateSendMessage stores every TableGet, StatePointList, StatePointGet
 * and ClientSubscribe envelope in the shared envelopes dictionary under its Meta.Guid, so it must
 * run before the matching reply reaches DeserializeEnvelope. DeserializeEnvelope first parses a
 * plain Envelope to read the command, then hands the raw text to a private handler that parses it
 * again as a specific Envelope<T>. The TableGet, StatePointList and StatePointGet handlers remove
 * their stored request, ClientSubscribe only reads it, and ClientLogout empties the dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.DoNotDisturbService;
using Tallavel.Access.WebSocketModule.Services.DoormaticService;
using Tallavel.Access.WebSocketModule.Services.ImageMemoryService;
using Tallavel.Access.WebSocketModule.Services.IoService;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;
using Tallavel.Access.WebSocketModule.Services.VCardService;
using Tallavel.Access.WebSocketModule.Services.VideoService;
using Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Basics.Extensions;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.WebSocketMessageService
{
    internal class WebSocketMessageServiceImplementation
        : LoggerBase, IWebSocketMessageService
    {
        #region Fields

        /// <summary>
        /// Performs every conversion between text and envelopes; this class only decides which
        /// envelope type to ask for.
        /// </summary>
        private readonly IEnvelopeService envelopeService;

        /// <summary>
        /// Pending requests keyed by Meta.Guid: filled by CreateSendMessage, read or removed by the
        /// reply handlers, and emptied on ClientLogout. Being a ConcurrentDictionary, adds, lookups
        /// and removals need no extra lock.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Envelope> envelopes = new ConcurrentDictionary<Guid, Envelope>();

        #endregion Fields

        #region Constructors

        public WebSocketMessageServiceImplementation(ILogger logger, IEnvelopeService envelopeService)
            : base(logger)
        {
            this.envelopeService = envelopeService;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Returns whatever TryGenerateMessageText returns. The request is stored first, and
        /// storing does not depend on whether the text could be generated.
        /// </summary>
        public bool CreateSendMessage(Envelope envelopeToSend, out string messageToSend)
        {
            // Store all envelopes which response is expected.
            if (envelopeToSend.Meta.Command == WebSocketClientCommand.TableGet
                || envelopeToSend.Meta.Command == WebSocketClientCommand.StatePointList
                || envelopeToSend.Meta.Command == WebSocketClientCommand.StatePointGet
                || envelopeToSend.Meta.Command == WebSocketClientCommand.ClientSubscribe)
            {
                // TryAdd leaves an existing entry untouched, so a second envelope sent with an
                // already stored Guid does not replace the first one.
                envelopes.TryAdd(envelopeToSend.Meta.Guid, envelopeToSend);
            }

            // Create the message text.
            return envelopeService.TryGenerateMessageText(envelopeToSend, out messageToSend);
        }

        /// <summary>
        /// Returns a new result on every call. HasFailed is true unless a branch below sets it
        /// false, and once the meta information parses, Envelope holds at least the plain envelope.
        /// </summary>
        public CreateEnvelopeResult DeserializeEnvelope(string receivedMessage)
        {
            // Starting as failed means every path that does not explicitly succeed reports
            // failure, including unknown commands and failed typed parses.
            var result = new CreateEnvelopeResult { HasFailed = true };

            if (!envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope metaInfo))
            {
                Logger.Warn("Unable to parse the meta information of the received message:\r\n{0}", receivedMessage);
                // Here Envelope is still null, since not even the command could be read.
                return result;
            }

            // Set before dispatch, so a handler whose typed parse fails still leaves the plain
            // envelope, with its Meta, in the result.
            result.Envelope = metaInfo;

            switch (metaInfo.Meta.Command)
            {
                // These commands are accepted but not parsed further, so they return the plain
                // envelope with HasFailed still true; a command matching no case behaves the same
                // way.
                case WebSocketClientCommand.None:
                case WebSocketClientCommand.TableUpdate:
                case WebSocketClientCommand.TableUpdateByKey:
                case WebSocketClientCommand.TableDownload:
                case WebSocketClientCommand.TableFind:
                    break;

                // ClientHello needs nothing beyond Meta, so the plain envelope already counts as
                // success.
                case WebSocketClientCommand.ClientHello:
                    result.Envelope.Meta = metaInfo.Meta;
                    result.HasFailed = false;
                    break;

                // All of these replies carry a single bool as their data, so they share one
                // handler.
                case WebSocketClientCommand.ClientLogin:
                case WebSocketClientCommand.ClientSetPassword:
                case WebSocketClientCommand.ClientUnsubscribe:
                case WebSocketClientCommand.ClientVideoStartH264:
                case WebSocketClientCommand.ClientVideoStopH264:
                case WebSocketClientCommand.ClientVideoStartPorter:
                case WebSocketClientCommand.ClientVideoStopPorter:
                case WebSocketClientCommand.ClientGrabPic:
                case WebSocketClientCommand.ClientAssistantCall:
                case WebSocketClientCommand.ClientAnnouncement:
                case WebSocketClientCommand.ContactAddRecord:
                case WebSocketClientCommand.ContactUpdateRecord:
                case WebSocketClientCommand.ContactDeleteRecord:
                case WebSocketClientCommand.ContactDeleteRecordsByMask:
                case WebSocketClientCommand.StatePointSet:
                case WebSocketClientCommand.TableDeleteRecord:
                    this.HandleBoolDataEnvelope(receivedMessage, result);
                    break;

                // Dropping all pending requests means replies to requests sent before the logout
                // find no entry and are logged as errors instead of parsed.
                case WebSocketClientCommand.ClientLogout:
                    result.Envelope.Meta = metaInfo.Meta;
                    result.HasFailed = false;
                    envelopes.Clear();
                    break;

                case WebSocketClientCommand.ClientGetInfo:
                    this.HandleClientGetInfoMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.ClientSubscribe:
                    this.HandleClientSubscribeMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.ClientUpdated:
                    this.HandleClientUpdatedMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.ClientDeleted:
                    this.HandleClientDeletedMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.ClientClose:
                    this.HandleClientCloseMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.StatePointList:
                    this.HandleStatePointListMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.StatePointGet:
                    this.HandleStatePointGetMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.TableGetAttachment:
                    this.HandleTableGetAttachmentMessage(receivedMessage, result);
                    break;

                case WebSocketClientCommand.TableGet:
                    this.HandleTableGetMessage(receivedMessage, result);
                    break;
            }

            return result;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Uses TryGenerateEnvelopeFromType to get an EnvelopeStringData; if that fails, the plain
        /// envelope and HasFailed true remain.
        /// </summary>
        private void HandleTableGetAttachmentMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            if (!envelopeService.TryGenerateEnvelopeFromType(receivedMessage, out EnvelopeStringData env))
            {
                return;
            }

            result.Envelope = env;
            result.HasFailed = false;
        }

        /// <summary>
        /// Parses the reply with a ClientClosePayload; on failure the result stays as
        /// DeserializeEnvelope left it.
        /// </summary>
        private void HandleClientCloseMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            if (!envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientClosePayload> env))
            {
                return;
            }

            result.Envelope = env;
            result.HasFailed = false;
        }

        /// <summary>
        /// Parses the reply with a GetInfoPayload; on failure the result stays failed with the
        /// plain envelope.
        /// </summary>
        private void HandleClientGetInfoMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            if (!envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<GetInfoPayload> env))
            {
                return;
            }

            result.Envelope = env;
            result.HasFailed = false;
        }

        /// <summary>
        /// Shared by every command whose data is a single bool; success only means the bool could
        /// be parsed, whatever its value.
        /// </summary>
        private void HandleBoolDataEnvelope(string receivedMessage, CreateEnvelopeResult result)
        {
            if (!envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<bool> env))
            {
                return;
            }

            result.Envelope = env;
            result.HasFailed = false;
        }

        /// <summary>
        /// The reply's type is decided by the stored subscribe request, tested against three
        /// request shapes in turn. A stored request of none of these shapes leaves the result
        /// failed without a log entry.
        /// </summary>
        private void HandleClientSubscribeMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            // TryGetValue rather than TryRemove: the request stays stored until logout, so every
            // later ClientSubscribe message with the same Guid can still be matched to it.
            if (!envelopes.TryGetValue(result.Guid, out Envelope savedParentMessage))
            {
                Logger.Error("Unable to get the subscribe message from the internal list, id '{0}' not found.", result.Guid);
                return;
            }

            // Depending on the update kind the subscription will provide Contacts, a CallField entry, an update for state points or cameras.

            if (savedParentMessage is Envelope<ClientSubscribePayload<string>> env)
            {
                // Only these three list targets are handled here; any other Target returns with
                // the result still failed and nothing logged.
                switch (env.Data.Target)
                {
                    case SubscriptionTargets.ContactList:
                        // Contact subscriptions deliver VCard rows inside a
                        // ClientSubscribeTablePayload.
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeTablePayload<VCard>> contactListEnvelope))
                        {
                            result.Envelope = contactListEnvelope;
                            result.HasFailed = false;
                        }
                        return;

                    case SubscriptionTargets.CallField:
                        // Call field subscriptions deliver CallFieldEntry rows in the same table
                        // payload shape.
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeTablePayload<CallFieldEntry>> callFieldEnvelope))
                        {
                            result.Envelope = callFieldEnvelope;
                            result.HasFailed = false;
                        }
                        return;

                    case SubscriptionTargets.CameraList:
                        // Camera list subscriptions deliver VideoCamera rows in the same table
                        // payload shape.
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeTablePayload<VideoCamera>> cameraListEnvelope))
                        {
                            result.Envelope = cameraListEnvelope;
                            result.HasFailed = false;
                        }
                        return;
                }
            }
            else if (savedParentMessage is Envelope<ClientSubscribeStatePointPayload> subscribePayload)
            {
                // For a state point subscription the 'Data' has to be checked for the state point type.
                // From that decides the answer.
                this.HandleClientSubscribeStatePointMessage(subscribePayload, receivedMessage, result);
            }
            else if (savedParentMessage is Envelope<ClientSubscribePayload<RecordTableType>>
                && envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeTableResponsePayload> tableResponseEnvelope))
            {
                // Reached only when the stored request targeted record tables and the reply parses
                // as a table list with a Result flag; if that parse fails, the condition is false
                // and the result stays failed.
                result.Envelope = tableResponseEnvelope;
                result.HasFailed = false;
            }
        }

        /// <summary>
        /// The stored request's StatePointType, not the reply, decides the reply type. For example,
        /// a request with Presence makes the reply parse as
        /// ClientSubscribeStatePointPayload&lt;StatePointUpdate&lt;VCardStatus&gt;&gt;, whose
        /// Address maps each address to its update.
        /// </summary>
        private void HandleClientSubscribeStatePointMessage(Envelope<ClientSubscribeStatePointPayload> requestEnvelope, string receivedMessage, CreateEnvelopeResult result)
        {
            // Continues only when CastToEnvelope succeeds; otherwise the result is left untouched
            // and stays failed.
            if (!requestEnvelope.CastToEnvelope<ClientSubscribeStatePointPayload>(out Envelope<ClientSubscribeStatePointPayload> env))
            {
                return;
            }

            switch (env.Data.StatePointType)
            {
                case StatePointType.Redirection:
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeStatePointPayload<RedirectionStatePoint>> redirectionEnvelope))
                    {
                        result.Envelope = redirectionEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                case StatePointType.Presence:
                    // Presence is the one type here whose dictionary values are wrapped in
                    // StatePointUpdate rather than being a state point class.
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeStatePointPayload<StatePointUpdate<VCardStatus>>> presenceEnvelope))
                    {
                        result.Envelope = presenceEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                case StatePointType.Doormatic:
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeStatePointPayload<DoormaticStatePoint>> doormaticEnvelope))
                    {
                        result.Envelope = doormaticEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                case StatePointType.DoNotDisturb:
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeStatePointPayload<DoNotDisturbStatePoint>> doNotDisturbEnvelope))
                    {
                        result.Envelope = doNotDisturbEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                // Bool and Automation subscriptions both map addresses to IoStatePoint values.
                case StatePointType.Bool:
                case StatePointType.Automation:
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientSubscribeStatePointPayload<IoStatePoint>> ioEnvelope))
                    {
                        result.Envelope = ioEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                default:
                    // Types without a case, Camera among them, are logged and leave the result
                    // failed.
                    Logger.Warn("Unsupported ClientSubscribe state point target '{0}' received", env.Data.StatePointType);
                    break;
            }
        }

        /// <summary>
        /// Turns a TableGet reply into a typed list of records, chosen by the TableId of the stored
        /// request.
        /// </summary>
        private void HandleTableGetMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            // TryRemove makes each request answer exactly one reply; a second reply with the same
            // Guid finds nothing, is logged as an error and stays failed.
            if (!envelopes.TryRemove(result.Guid, out Envelope savedParentMessage))
            {
                Logger.Error("Unable to get the TableGet message from the internal list, id '{0}' not found.", result.Guid);
                return;
            }

            // If the stored request is not a TableGetPayload envelope, the method ends silently
            // with the result failed.
            if (savedParentMessage is Envelope<TableGetPayload> env)
            {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                switch (env.Data.TableId)
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                    case RecordTableType.CallDetail:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<List<CallDetailRecord>> cdr))
                        {
                            // A reply whose data came back null is turned into an empty list, so
                            // callers can iterate the records without a null check.
                            if (cdr.Data == null)
                            {
                                cdr.Data = new List<CallDetailRecord>();
                            }

                            result.Envelope = cdr;
                            result.HasFailed = false;
                        }
                        break;

                    case RecordTableType.VoiceMail:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<List<VoicemailRecord>> vmr))
                        {
                            if (vmr.Data == null)
                            {
                                vmr.Data = new List<VoicemailRecord>();
                            }

                            result.Envelope = vmr;
                            result.HasFailed = false;
                        }
                        break;

                    case RecordTableType.ImageMemory:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<List<ImageMemoryRecord>> imr))
                        {
                            if (imr.Data == null)
                            {
                                imr.Data = new List<ImageMemoryRecord>();
                            }

                            result.Envelope = imr;
                            result.HasFailed = false;
                        }
                        break;

                    default:
                        // Any other table type is logged and leaves the result failed, even though
                        // the request was already removed.
                        Logger.Warn("Unsupported table record '{0}' received.", env.Data.TableId);
                        break;
                }
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            }
        }

        /// <summary>
        /// Turns a StatePointList reply into a dictionary from address to state point, typed by the
        /// RequestedType of the stored request.
        /// </summary>
        private void HandleStatePointListMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            // As with TableGet, the request is removed, so only the first reply with this Guid is
            // parsed.
            if (!envelopes.TryRemove(result.Guid, out Envelope savedParentMessage))
            {
                Logger.Error("Unable to get the StatePointList message from the internal list, id '{0}' not found.", result.Guid);
                return;
            }

            if (savedParentMessage is Envelope<StatePointListPayload> env)
            {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                // No default branch here: a RequestedType without a case leaves the result failed
                // and writes no log entry.
                switch (env.Data.RequestedType)
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                    case StatePointType.Redirection:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<Dictionary<string, RedirectionStatePoint>> redirections))
                        {
                            // Copies each dictionary key into its value, so a state point stays
                            // identifiable after leaving the dictionary; e.g. an entry under key
                            // "a1" gets Address "a1".
                            redirections.Data.ForEach(x => x.Value.Address = x.Key);

                            result.Envelope = redirections;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Camera:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<Dictionary<string, VideoCamera>> cameras))
                        {
                            // Cameras receive their key as EntityId rather than Address.
                            cameras.Data.ForEach(x => x.Value.EntityId = x.Key);

                            result.Envelope = cameras;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Presence:
                        // Presence entries here are VCardStatusStatePoint values, unlike the
                        // StatePointUpdate wrapper used for subscriptions.
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<Dictionary<string, VCardStatusStatePoint>> vCardStates))
                        {
                            vCardStates.Data.ForEach(x => x.Value.Address = x.Key);

                            result.Envelope = vCardStates;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Doormatic:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<Dictionary<string, DoormaticStatePoint>> matics))
                        {
                            matics.Data.ForEach(x => x.Value.Address = x.Key);

                            result.Envelope = matics;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.DoNotDisturb:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<Dictionary<string, DoNotDisturbStatePoint>> disturbs))
                        {
                            disturbs.Data.ForEach(x => x.Value.Address = x.Key);

                            result.Envelope = disturbs;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Bool:
                    case StatePointType.Automation:
                        // Bool and Automation lists share IoStatePoint, each of which gets its key
                        // as Address.
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<Dictionary<string, IoStatePoint>> ioStatePoints))
                        {
                            ioStatePoints.Data.ForEach(x => x.Value.Address = x.Key);

                            result.Envelope = ioStatePoints;
                            result.HasFailed = false;
                        }
                        break;
                }
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            }
        }

        /// <summary>
        /// Turns a StatePointGet reply into a StatePointGetPayload&lt;T&gt;, where T is the value
        /// type of the requested state point; the stored request is removed as in the other reply
        /// handlers.
        /// </summary>
        private void HandleStatePointGetMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            if (!envelopes.TryRemove(result.Guid, out Envelope savedParentMessage))
            {
                Logger.Error("Unable to get the StatePointGet message from the internal list, id '{0}' not found.", result.Guid);
                return;
            }

            // A stored request of another envelope type leaves the result failed without logging.
            if (savedParentMessage is Envelope<StatePointGetPayload> env)
            {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                switch (env.Data.RequestedType)
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                    case StatePointType.Camera:
                        // Camera states arrive as a CameraStatus value.
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<StatePointGetPayload<CameraStatus>> camera))
                        {
                            result.Envelope = camera;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Redirection:
                        // A redirection value arrives as a plain string.
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<StatePointGetPayload<string>> rd))
                        {
                            result.Envelope = rd;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Presence:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<StatePointGetPayload<VCardStatus>> vcr))
                        {
                            result.Envelope = vcr;
                            result.HasFailed = false;
                        }
                        break;

                    // These three types all carry a plain bool value.
                    case StatePointType.Doormatic:
                    case StatePointType.DoNotDisturb:
                    case StatePointType.Automation:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<StatePointGetPayload<bool>> boolStatePoint))
                        {
                            result.Envelope = boolStatePoint;
                            result.HasFailed = false;
                        }
                        break;

                    default:
                        // Types without a case, Bool included, are logged here and leave the
                        // result failed.
                        Logger.Warn("Unsupported StatePoint requested '{0}'", env.Data.RequestedType);
                        break;
                }
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            }
        }

        /// <summary>
        /// Needs no stored request: the payload type comes from the message's own target field, so
        /// updates can be parsed whenever they arrive.
        /// </summary>
        private void HandleClientUpdatedMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            // Reads only the "target" property, to pick the payload type before the whole message
            // is parsed.
            if (!envelopeService.TryGenerateEnvelopePayload(receivedMessage, "target", out SubscriptionTargets subTarget))
            {
                Logger.Error("Unable to deserialize get the ClientUpdate message, id '{0}' not found.", result.Guid);
                return;
            }

#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            // A target without a case leaves Target unset and the result failed.
            switch (subTarget)
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            {
                case SubscriptionTargets.StatePoint:
                    // Target is set before parsing, so it holds even if the typed parse below
                    // fails.
                    result.Target = SubscriptionTargets.StatePoint;
                    this.HandleClientUpdatedStatePointMessage(receivedMessage, result);
                    break;

                case SubscriptionTargets.ContactList:
                    result.Target = SubscriptionTargets.ContactList;
                    // Only this branch resets StatePointType to None; the others keep whatever the
                    // result already holds.
                    result.StatePointType = StatePointType.None;
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatedListPayload<VCard>> contactListEnvelope))
                    {
                        result.Envelope = contactListEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                case SubscriptionTargets.CallField:
                    result.Target = SubscriptionTargets.CallField;
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatedListPayload<CallFieldEntry>> callFieldEnvelope))
                    {
                        result.Envelope = callFieldEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                case SubscriptionTargets.CameraList:
                    result.Target = SubscriptionTargets.CameraList;
                    // Camera list updates use ClientUpdatePayload<VideoCamera>, not the list
                    // payload used for contacts and call fields.
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatePayload<VideoCamera>> cameraEnvelope))
                    {
                        result.Envelope = cameraEnvelope;
                        result.HasFailed = false;
                    }
                    break;

                case SubscriptionTargets.Table:
                    result.Target = SubscriptionTargets.Table;
                    this.HandleClientUpdatedTableMessage(receivedMessage, result);
                    break;
            }
        }

        /// <summary>
        /// One payload type serves every delete, and the target is taken from the parsed payload,
        /// so Target stays unset if parsing fails.
        /// </summary>
        private void HandleClientDeletedMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientDeletedPayload> env))
            {
                result.Envelope = env;
                result.Target = env.Data.Target;
                result.HasFailed = false;
            }
        }

        /// <summary>
        /// Parses a state point update and sets result.StatePointType to the type the update is
        /// finally treated as.
        /// </summary>
        private void HandleClientUpdatedStatePointMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            // A message without a readable "type" property is logged and left failed before any
            // full parse happens.
            if (!envelopeService.TryGenerateEnvelopePayload(receivedMessage, "type", out StatePointType statePointType))
            {
                Logger.Error("Unable to get the StatePointType property from received message, id '{0}' not found.", result.Guid);
                return;
            }

            if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatePayload> env))
            {
                // The pre-read value only gates entry; the switch below uses the StatePointType
                // from the fully parsed payload.
                statePointType = env.Data.StatePointType;

#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                // Types without a case leave the result failed without logging; that includes
                // Doormatic, DoNotDisturb and Automation when they arrive under those names.
                switch (statePointType)
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                    case StatePointType.Camera:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatePayload<CameraStatus>> cam))
                        {
                            result.Envelope = cam;
                            result.StatePointType = StatePointType.Camera;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Bool:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatePayload<bool>> boolUpdate))
                        {
                            // Bool updates are reclassified by address, in this order:
                            // do-not-disturb first, then doormatic, and otherwise automation. An
                            // address passing both checks therefore counts as DoNotDisturb. Both
                            // the result and the payload receive the chosen type.
                            if (boolUpdate.Data.Address.IsDoNotDisturbStatePoint())
                            {
                                result.StatePointType = StatePointType.DoNotDisturb;
                                boolUpdate.Data.StatePointType = StatePointType.DoNotDisturb;
                            }
                            else if (boolUpdate.Data.Address.IsDoormaticStatePoint())
                            {
                                result.StatePointType = StatePointType.Doormatic;
                                boolUpdate.Data.StatePointType = StatePointType.Doormatic;
                            }
                            else
                            {
                                result.StatePointType = StatePointType.Automation;
                                boolUpdate.Data.StatePointType = StatePointType.Automation;
                            }
                            result.Envelope = boolUpdate;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Redirection:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatePayload<string>> rd))
                        {
                            result.Envelope = rd;
                            result.StatePointType = StatePointType.Redirection;
                            result.HasFailed = false;
                        }
                        break;

                    case StatePointType.Presence:
                        if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatePayload<VCardStatus>> vCardState))
                        {
                            result.Envelope = vCardState;
                            result.StatePointType = StatePointType.Presence;
                            result.HasFailed = false;
                        }
                        break;
                }
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            }
        }

        /// <summary>
        /// Parses a record table update, with the row type chosen by the table type read from the
        /// message.
        /// </summary>
        private void HandleClientUpdatedTableMessage(string receivedMessage, CreateEnvelopeResult result)
        {
            // The table type is read using the names "address" and "tableId"; if it cannot be
            // read, the method logs and returns with the result failed.
            if (!envelopeService.TryGenerateEnvelopePayload(receivedMessage, new[] { "address", "tableId" }, out RecordTableType tableType))
            {
                Logger.Error("Unable to get the StatePointType property from received message, id '{0}' not found.", result.Guid);
                return;
            }

#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            // Table types without a case leave Table unset and the result failed, with nothing
            // logged.
            switch (tableType)
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
            {
#pragma warning disable IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
                case RecordTableType.CallDetail:
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatedTablePayload<CallDetailRecord>> cdr))
                    {
                        // Unlike Target in the calling handler, Table is set only after the typed
                        // parse has succeeded.
                        result.Table = RecordTableType.CallDetail;
                        result.Envelope = cdr;
                        result.HasFailed = false;
                    }
                    break;

                case RecordTableType.VoiceMail:
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatedTablePayload<VoicemailRecord>> vmr))
                    {
                        result.Table = RecordTableType.VoiceMail;
                        result.Envelope = vmr;
                        result.HasFailed = false;
                    }
                    break;

                case RecordTableType.ImageMemory:
                    if (envelopeService.TryGenerateEnvelope(receivedMessage, out Envelope<ClientUpdatedTablePayload<ImageMemoryRecord>> imr))
                    {
                        result.Table = RecordTableType.ImageMemory;
                        result.Envelope = imr;
                        result.HasFailed = false;
                    }
                    break;
            }
        }

        #endregion Private Methods
    }
#pragma warning restore IDE0010 // Das Codeelement "switch" enthält nicht alle Fälle.
}
