// The stand-in Access server for this project's tests and tries, written from the clients' protocol
// (003 WebSocketModule and 010 DataPlugin). This file is one WebSocket session: CLIENT.HELLO, log-on with
// the SHA-256 check, and every command the clients send, answered from the server's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace AccessServer
{
    internal sealed class ClientSession
    {
        private const string Ok = "200 - OK";
        private const string BadRequest = "400 - BadRequest";
        private const string Unauthorized = "401 - Unauthorized";
        private const string Forbidden = "403 - Forbidden";
        private const string NotFound = "404 - NotFound";
        private const string Conflict = "409 - Conflict";
        private const string NotImplemented = "501 - NotImplemented";
        /// <summary>The server's answer to a message that is no envelope; the old clients know this text.</summary>
        private const string EnvelopeJsonError = "{ \"status\": \"ERROR\", \"error\": \"Envelope json error\" }";
        private static readonly string[] PresenceValues = { "Idle", "Offline", "Ring", "Call", "Busy", "DND" };

        private readonly WebSocket socket;
        private readonly AccessServerState state;
        private readonly Channel<string?> outbox = Channel.CreateUnbounded<string?>(new UnboundedChannelOptions { SingleReader = true });
        private readonly HashSet<string> statePoints = new HashSet<string>();
        private readonly HashSet<string> callFields = new HashSet<string>();
        private readonly HashSet<string> tables = new HashSet<string>();
        private bool contacts;
        private bool cameraList;
        // An older client (010): it logs on with its client info type, which carries more than the new
        // clients' sessionId, account and password; both generations use /a5/ and subprotocol access5.
        private bool older;
        private string closeReason = "Closed by the server";
        private string sessionLanguage = "de";
        // The request being answered.
        private string command = string.Empty;
        private string guid = string.Empty;
        private string language = "de";

        public ClientSession(WebSocket socket, AccessServerState state)
        {
            this.socket = socket;
            this.state = state;
        }

        public string SessionId { get; } = Guid.NewGuid().ToString("N");

        public AccessUser? User { get; private set; }

        public async Task RunAsync(CancellationToken token)
        {
            lock (state.Gate)
            {
                state.Sessions.Add(this);
                state.Pushed += OnPushed;
            }
            var writer = WriteAsync(token);
            Enqueue(Envelope("CLIENT.HELLO", Guid.NewGuid().ToString("D"), "de", Ok, new JsonObject()));
            try
            {
                await ReadAsync(token);
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
            }
            finally
            {
                lock (state.Gate)
                {
                    state.Pushed -= OnPushed;
                    state.Sessions.Remove(this);
                    // A gone client's video streams stop.
                    var stopped = state.StreamList.Where(s => s.SessionId == SessionId && s.Kind == "local").ToArray();
                    state.StreamList.RemoveAll(stopped.Contains);
                    foreach (var camera in stopped.Select(s => s.Camera).Distinct())
                    {
                        state.PushCamera(camera);
                    }
                }
                outbox.Writer.TryComplete();
                await writer;
                if (socket.State != WebSocketState.Closed)
                {
                    socket.Abort();
                }
            }
        }

        /// <summary>Another log-on of the same account: CLIENT.CLOSE, then the socket is closed.</summary>
        internal void CloseAsDuplicate()
        {
            Enqueue(Envelope("CLIENT.CLOSE", Guid.NewGuid().ToString("D"), sessionLanguage, Ok, new JsonObject { ["ID"] = SessionId }));
            LogOff();
            closeReason = "Duplicate session";
            outbox.Writer.TryWrite(null);
        }

        private async Task ReadAsync(CancellationToken token)
        {
            var buffer = new byte[16 * 1024];
            using var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    closeReason = "Closed by the client";
                    outbox.Writer.TryWrite(null);
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }
                var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                message.SetLength(0);
                lock (state.Gate)
                {
                    Handle(text);
                }
            }
        }

        private async Task WriteAsync(CancellationToken token)
        {
            try
            {
                await foreach (var text in outbox.Reader.ReadAllAsync(token))
                {
                    if (socket.State is not (WebSocketState.Open or WebSocketState.CloseReceived))
                    {
                        return;
                    }
                    if (text == null)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, closeReason, token);
                        // A client that does not answer the close is cut off.
                        _ = Task.Delay(2000).ContinueWith(_ =>
                        {
                            try { socket.Abort(); } catch (ObjectDisposedException) { }
                        });
                        return;
                    }
                    await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, token);
                }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException or ObjectDisposedException)
            {
            }
        }

        private void Enqueue(string text) => outbox.Writer.TryWrite(text);

        private string Envelope(string envelopeCommand, string envelopeGuid, string envelopeLanguage, string status, JsonNode? data)
        {
            var meta = new JsonObject
            {
                ["command"] = envelopeCommand, ["session"] = SessionId, ["guid"] = envelopeGuid,
                ["language"] = envelopeLanguage, ["status"] = status
            };
            if (older && data != null)
            {
                data = data.DeepClone();
                ToOlderNames(data);
            }
            return "{\"meta\":" + meta.ToJsonString() + ",\"data\":" + (data?.ToJsonString() ?? "null") + "}";
        }

        /// <summary>
        /// The state holds the new clients' contact types; the older clients' converters read the contact "type"
        /// and "remoteClass" alike but for door stations, which they name "door" where the new ones read "entrance".
        /// </summary>
        private static void ToOlderNames(JsonNode? node)
        {
            if (node is JsonArray array)
            {
                foreach (var item in array)
                {
                    ToOlderNames(item);
                }
            }
            else if (node is JsonObject obj)
            {
                foreach (var (key, value) in obj.ToArray())
                {
                    if (key is "type" or "remoteClass" && Json.Str(value) == "entrance") obj[key] = "door"; else ToOlderNames(value);
                }
            }
        }

        /// <summary>Answers the request being handled: its command and guid, this session, and the status.</summary>
        private void Reply(JsonNode? data, string status = Ok) => Enqueue(Envelope(command, guid, language, status, data));

        private void Reply(bool result, string status = Ok) => Reply(JsonValue.Create(result), status);

        /// <summary>Forwards a change of the state to this session when it subscribed to it (called under the state's lock).</summary>
        private void OnPushed(Push push)
        {
            if (User == null)
            {
                return;
            }
            var subscribed = push.Kind switch
            {
                PushKind.StatePoint => statePoints.Contains(push.Key),
                PushKind.Contacts => contacts,
                PushKind.CallField => callFields.Contains(push.Key),
                PushKind.Table => tables.Contains(push.Key + "|" + push.Table),
                PushKind.Camera => cameraList,
                _ => false
            };
            if (subscribed)
            {
                Enqueue(Envelope(push.Command, Guid.NewGuid().ToString("D"), sessionLanguage, Ok, push.Data));
            }
        }

        private void Handle(string text)
        {
            JsonObject? envelope = null;
            try
            {
                envelope = JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
            }
            var meta = envelope?["meta"] as JsonObject;
            command = Json.Str(meta?["command"]) ?? string.Empty;
            if (meta == null || command.Length == 0)
            {
                Enqueue(EnvelopeJsonError);
                return;
            }
            guid = Json.Str(meta["guid"]) ?? Guid.NewGuid().ToString("D");
            language = Json.Str(meta["language"]) ?? sessionLanguage;
            var data = envelope!["data"] as JsonObject ?? new JsonObject();
            if (command == "CLIENT.LOGIN")
            {
                LogOn(data);
                return;
            }
            if (User == null)
            {
                Reply(false, Unauthorized);
                return;
            }
            if (Json.Str(meta["session"]) != SessionId)
            {
                Reply(false, Forbidden);
                return;
            }
            switch (command)
            {
                case "CLIENT.GET_INFO": GetInfo(); break;
                case "CLIENT.LOGOUT": Reply(true); LogOff(); break;
                case "CLIENT.SUBSCRIBE": Subscribe(data, true); break;
                case "CLIENT.UNSUBSCRIBE": Subscribe(data, false); break;
                case "STATEPOINT.LIST": ListStatePoints(data); break;
                case "STATEPOINT.GET": GetStatePoint(data); break;
                case "STATEPOINT.SET": SetStatePoint(data); break;
                case "TABLE.GET": GetTable(data); break;
                case "TABLE.DELETE_RECORD": DeleteRecords(data); break;
                case "TABLE.GET_ATTACHMENT": GetAttachment(data); break;
                case "CONTACT.ADD_RECORD":
                case "CONTACT.UPDATE_RECORD":
                case "CONTACT.DELETE_RECORD": ChangeContact(data); break;
                case "CLIENT.VIDEO_START_H264": StartVideo(data); break;
                case "CLIENT.VIDEO_STOP_H264": StopVideo(data, "local"); break;
                case "CLIENT.VIDEO_START_PORTER": StartPortersDeskVideo(data); break;
                case "CLIENT.VIDEO_STOP_PORTER": StopVideo(data, "porter"); break;
                case "CLIENT.GRABPIC": GrabPicture(data); break;
                case "CLIENT.ASSISTANT_CALL": AssistantCall(data); break;
                default: Reply(false, NotImplemented); break;
            }
        }

        #region Log-on

        /// <summary>The password arrives as UPPERHEX(SHA256(UTF8(sessionId + password))); a wrong one is answered false.</summary>
        private void LogOn(JsonObject data)
        {
            var user = state.FindUser(Json.Str(data["account"]));
            var expected = user == null ? null : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(SessionId + user.Password)));
            var accepted = user != null && Json.Str(data["sessionId"]) == SessionId
                           && string.Equals(Json.Str(data["password"]), expected, StringComparison.OrdinalIgnoreCase);
            LogOff();
            User = accepted ? user : null;
            older = data.Any(field => field.Key is not ("sessionId" or "account" or "password"));
            sessionLanguage = language;
            Reply(accepted);
            if (accepted)
            {
                foreach (var other in state.Sessions.Where(s => s != this && s.User?.Account == user!.Account).ToArray())
                {
                    other.CloseAsDuplicate();
                }
            }
        }

        private void LogOff()
        {
            User = null;
            statePoints.Clear();
            callFields.Clear();
            tables.Clear();
            contacts = false;
            cameraList = false;
        }

        private void GetInfo()
        {
            var info = Json.Clone(User!.Info);
            info["serverId"] = state.ServerId;
            if (info["cameras"] is JsonArray porterCameras && info["camerasExt"] == null)
            {
                info["camerasExt"] = new JsonArray(porterCameras.Select(id => state.Camera(Json.Str(id))).Where(c => c != null)
                    .Select(c => (JsonNode)new JsonObject { ["entid"] = Json.Str(c!["entid"]), ["resolutions"] = c["resolutions"]?.DeepClone() ?? new JsonArray() })
                    .ToArray());
            }
            Reply(info);
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// The reply carries the current content; later changes are pushed as CLIENT.UPDATED. A request
        /// without a target (the new clients' table unsubscribe, their state point payload) is told by its data.
        /// </summary>
        private void Subscribe(JsonObject data, bool subscribe)
        {
            var target = Json.Str(data["target"])?.ToUpperInvariant();
            var address = data["address"];
            if (string.IsNullOrEmpty(target) || target == "NOPE")
            {
                target = data.ContainsKey("statePointType") || address is JsonArray ? "STATEPOINT"
                    : AccessServerState.TableIds.Contains(Json.Str(address)) ? "TABLE" : target;
            }
            switch (target)
            {
                case "STATEPOINT":
                    SubscribeStatePoints(data, address, subscribe);
                    break;
                case "CONTACT":
                    contacts = subscribe;
                    Reply(subscribe ? new JsonObject { ["target"] = "CONTACT", ["value"] = new JsonArray(state.ContactsJson().ToArray<JsonNode>()) } : JsonValue.Create(true));
                    break;
                case "CALLFIELD":
                    var entityId = Json.Str(address) ?? User!.EntityId;
                    if (!User!.Owns(entityId))
                    {
                        Reply(false, Forbidden);
                        return;
                    }
                    if (subscribe) callFields.Add(entityId); else callFields.Remove(entityId);
                    Reply(subscribe ? new JsonObject { ["target"] = "CALLFIELD", ["value"] = new JsonArray(state.CallFieldJson(entityId).ToArray<JsonNode>()) } : JsonValue.Create(true));
                    break;
                case "CAMLIST":
                    cameraList = subscribe;
                    Reply(subscribe ? new JsonObject { ["target"] = "CAMLIST", ["value"] = new JsonArray(state.GetCameras().ToArray<JsonNode>()) } : JsonValue.Create(true));
                    break;
                case "TABLE":
                    if (!TableAccess(data, Json.Str(address), JsonValue.Create(false), out var tableEntity, out var tableId))
                    {
                        return;
                    }
                    if (subscribe) tables.Add(tableEntity + "|" + tableId); else tables.Remove(tableEntity + "|" + tableId);
                    Reply(subscribe ? new JsonObject { ["target"] = "TABLE", ["tables"] = new JsonArray(JsonValue.Create(tableId)), ["result"] = true } : JsonValue.Create(true));
                    break;
                default:
                    Reply(false, BadRequest);
                    break;
            }
        }

        /// <summary>
        /// A list of addresses is answered {address:{"addr":point,...}} (unknown ones left out); the old clients'
        /// single address is answered with the point itself.
        /// </summary>
        private void SubscribeStatePoints(JsonObject data, JsonNode? address, bool subscribe)
        {
            var addresses = (address is JsonArray array ? array.Select(Json.Str) : new[] { Json.Str(address) })
                .Where(a => !string.IsNullOrEmpty(a)).Select(a => a!).ToArray();
            if (!subscribe)
            {
                statePoints.ExceptWith(addresses);
                Reply(true);
                return;
            }
            if (address is not JsonArray)
            {
                var point = state.Point(addresses.FirstOrDefault());
                if (point == null)
                {
                    Reply(false, NotFound);
                    return;
                }
                statePoints.Add(point.Address);
                Reply(state.PointJson(point));
                return;
            }
            var map = new JsonObject();
            foreach (var point in addresses.Select(state.Point).Where(p => p != null))
            {
                statePoints.Add(point!.Address);
                map[point.Address] = state.PointJson(point);
            }
            var reply = new JsonObject { ["target"] = "STATEPOINT" };
            if (data["statePointType"] != null)
            {
                reply["statePointType"] = data["statePointType"]!.DeepClone();
            }
            reply["address"] = map;
            Reply(reply);
        }

        #endregion

        #region State points

        /// <summary>Lists the user's own points and the shared ones (doors, lights, cameras), not other users' points.</summary>
        private void ListStatePoints(JsonObject data)
        {
            var map = new JsonObject();
            foreach (var point in state.ListPoints(Json.Objects(data["filter"]).ToArray())
                         .Where(p => User!.Owns(p.Entity) || !state.AllUsers.Any(u => u.Owns(p.Entity))))
            {
                map[point.Address] = state.PointJson(point);
            }
            Reply(map);
        }

        private void GetStatePoint(JsonObject data)
        {
            var point = state.Point(Json.Str(data["statepointAddress"]));
            if (point == null)
            {
                Reply(null, NotFound);
                return;
            }
            Reply(state.PointJson(point));
        }

        /// <summary>Needs write rights and a value of the point's type; "*" triggers a BOOL point (pulse or toggle).</summary>
        private void SetStatePoint(JsonObject data)
        {
            var point = state.Point(Json.Str(data["statepointAddress"]));
            if (point == null)
            {
                Reply(false, NotFound);
                return;
            }
            if (!point.Rights.Contains('w'))
            {
                Reply(false, Forbidden);
                return;
            }
            var value = data["statepointValue"];
            if (Json.Str(value) == "*" && point.Type == "BOOL")
            {
                Reply(true);
                state.Trigger(point);
                return;
            }
            if (!IsValidValue(point.Type, value))
            {
                Reply(false, BadRequest);
                return;
            }
            Reply(true);
            // The old clients leave a false value out; a BOOL point without a value is switched off.
            state.ApplyValue(point, value ?? JsonValue.Create(false));
        }

        private static bool IsValidValue(string type, JsonNode? value)
        {
            var text = value is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
            switch (type)
            {
                case "BOOL":
                    return value == null || Json.Bool(value) != null;
                case "REDIR":
                    // "" is off, else "target,seconds,flag": seconds -1 permanent, 0 off, >0 delayed.
                    var parts = text?.Split(',');
                    return text == string.Empty
                           || (parts is { Length: 3 } && parts[0].Trim().Length > 0 && int.TryParse(parts[1], out var seconds)
                               && seconds >= -1 && bool.TryParse(parts[2], out _));
                case "PRESENCE":
                    return PresenceValues.Contains(text);
                case "CAMERA":
                    return text is "blocked" or "unblocked";
                default:
                    return false;
            }
        }

        #endregion

        #region Tables and contacts

        /// <summary>A table request names one of the three tables of an entity the user acts for.</summary>
        private bool TableAccess(JsonObject data, string? tableId, JsonNode failure, out string entityId, out string table)
        {
            entityId = Json.Str(data["entityId"]) ?? User!.EntityId;
            table = tableId ?? string.Empty;
            if (!AccessServerState.TableIds.Contains(table))
            {
                Reply(failure, NotFound);
                return false;
            }
            if (!User!.Owns(entityId))
            {
                Reply(failure, Forbidden);
                return false;
            }
            return true;
        }

        private void GetTable(JsonObject data)
        {
            if (TableAccess(data, Json.Str(data["tableId"]), new JsonArray(), out var entityId, out var table))
            {
                Reply(new JsonArray(state.Records(entityId, table).OrderByDescending(r => Json.Long(r["time"]) ?? 0)
                    .Select(r => (JsonNode)Json.Clone(r)).ToArray()));
            }
        }

        /// <summary>record is [{guid},...] (new clients, old ones for several) or {guid} (old clients, one record).</summary>
        private void DeleteRecords(JsonObject data)
        {
            if (!TableAccess(data, Json.Str(data["tableId"]), JsonValue.Create(false), out var entityId, out var table))
            {
                return;
            }
            var items = data["record"] is JsonArray array ? array.ToArray() : new[] { data["record"] };
            var guids = items.Select(i => Guid.TryParse(i is JsonObject o ? Json.Str(o["guid"]) : Json.Str(i), out var g) ? g : Guid.Empty)
                .Where(g => g != Guid.Empty).Distinct().ToArray();
            var existing = guids.Where(g => state.Records(entityId, table).Any(r => Guid.TryParse(Json.Str(r["guid"]), out var rg) && rg == g)).ToArray();
            var complete = guids.Length > 0 && existing.Length == guids.Length;
            Reply(complete, complete ? Ok : NotFound);
            foreach (var g in existing)
            {
                state.DeleteRecordCore(entityId, table, g);
            }
        }

        private void GetAttachment(JsonObject data)
        {
            if (!TableAccess(data, Json.Str(data["tableId"]), JsonValue.Create(string.Empty), out var entityId, out var table))
            {
                return;
            }
            var content = state.Attachment(entityId, table, Json.Str(data["file"]));
            Reply(JsonValue.Create(content == null ? string.Empty : Convert.ToBase64String(content)), content == null ? NotFound : Ok);
        }

        /// <summary>
        /// The shared address book: changes need the "w" address book right, and only its own (extern) entries
        /// can be changed. A record is found by address, or (old clients' extern contacts) by call number.
        /// </summary>
        private void ChangeContact(JsonObject data)
        {
            if (!User!.CanEditAddressBook)
            {
                Reply(false, Forbidden);
                return;
            }
            if (data["record"] is not JsonObject record)
            {
                Reply(false, BadRequest);
                return;
            }
            var address = Json.Str(record["address"]);
            var number = Json.Str(record["callnumber"]);
            var list = state.ContactList;
            var index = list.FindIndex(c => string.IsNullOrEmpty(address)
                ? IsExtern(c) && !string.IsNullOrEmpty(number) && Json.Str(c["callnumber"]) == number
                : Json.Str(c["address"]) == address);
            if (command == "CONTACT.ADD_RECORD")
            {
                if (index >= 0 || (string.IsNullOrEmpty(Json.Str(record["label"])) && string.IsNullOrEmpty(number)))
                {
                    Reply(false, index >= 0 ? Conflict : BadRequest);
                    return;
                }
                var added = Json.Clone(record);
                added.Remove("value");
                added["address"] = string.IsNullOrEmpty(address) ? Guid.NewGuid().ToString("D") : address;
                added["type"] = "extern";
                Reply(true);
                list.Add(added);
            }
            else
            {
                if (index < 0 || !IsExtern(list[index]))
                {
                    Reply(false, index < 0 ? NotFound : Forbidden);
                    return;
                }
                Reply(true);
                if (command == "CONTACT.DELETE_RECORD")
                {
                    list.RemoveAt(index);
                }
                else
                {
                    foreach (var (key, value) in record.Where(kv => kv.Key is not ("address" or "type" or "value")).ToArray())
                    {
                        list[index][key] = value?.DeepClone();
                    }
                }
            }
            state.PushContacts();
        }

        private static bool IsExtern(JsonObject contact) => (Json.Str(contact["type"]) ?? "extern") is "extern" or "" or "addrbook";

        #endregion

        #region Video, snapshots, assistant calls

        /// <summary>H.264 to the given address and port: the camera must exist and not be blocked.</summary>
        private void StartVideo(JsonObject data)
        {
            var camera = state.Camera(Json.Str(data["camera"]));
            var ip = Json.Str(data["recipientIpAddress"]);
            var port = Json.Long(data["recipientPort"]) ?? 0;
            if (camera == null || state.IsBlocked(camera) || !IPAddress.TryParse(ip, out _) || port is < 1 or > 65535)
            {
                Reply(false, camera == null ? NotFound : state.IsBlocked(camera) ? Forbidden : BadRequest);
                return;
            }
            var cameraId = Json.Str(camera["entid"]) ?? string.Empty;
            var resolution = data["resolution"] as JsonObject ?? Json.Objects(camera["resolutions"]).FirstOrDefault();
            Reply(true);
            state.StreamList.RemoveAll(s => s.SessionId == SessionId && s.Camera == cameraId && s.Kind == "local");
            state.StreamList.Add(new VideoStream
            {
                // The old clients name the stream by the request's guid.
                StreamId = Guid.TryParse(guid, out var streamId) ? streamId : Guid.NewGuid(),
                Camera = cameraId, Kind = "local", RecipientIpAddress = ip, RecipientPort = (int)port, RecipientEntityId = User!.EntityId,
                SessionId = SessionId,
                Resolution = resolution == null ? null : Json.Clone(resolution)
            });
            state.PushCamera(cameraId);
        }

        /// <summary>Porter's desk: the camera's video to the recipient entity (a call's video sink).</summary>
        private void StartPortersDeskVideo(JsonObject data)
        {
            var camera = state.Camera(Json.Str(data["camera"]));
            var recipient = Json.Str(data["recipientEntityId"]);
            if (camera == null || state.IsBlocked(camera) || string.IsNullOrEmpty(recipient))
            {
                Reply(false, camera == null ? NotFound : state.IsBlocked(camera) ? Forbidden : BadRequest);
                return;
            }
            var cameraId = Json.Str(camera["entid"]) ?? string.Empty;
            Reply(true);
            state.StreamList.RemoveAll(s => s.Kind == "porter" && s.Camera == cameraId && s.RecipientEntityId == recipient);
            state.StreamList.Add(new VideoStream
            {
                StreamId = Guid.NewGuid(), Camera = cameraId, Kind = "porter", RecipientEntityId = recipient, SessionId = SessionId,
                Resolution = Json.Objects(camera["resolutions"]).Select(Json.Clone).FirstOrDefault()
            });
            state.PushCamera(cameraId);
        }

        /// <summary>Stops this session's streams of the camera (porter: the camera's stream to the recipient); false when none ran.</summary>
        private void StopVideo(JsonObject data, string kind)
        {
            var camera = state.Camera(Json.Str(data["camera"]));
            var cameraId = Json.Str(camera?["entid"]);
            var recipient = Json.Str(data["recipientEntityId"]);
            var stopped = state.StreamList.RemoveAll(s => s.Camera == cameraId && s.Kind == kind
                                                          && (kind == "porter" ? s.RecipientEntityId == recipient : s.SessionId == SessionId));
            Reply(stopped > 0, stopped > 0 ? Ok : NotFound);
            if (stopped > 0)
            {
                state.PushCamera(cameraId!);
            }
        }

        /// <summary>Takes the camera's picture into the user's image memory (grabPic) and pushes the new record.</summary>
        private void GrabPicture(JsonObject data)
        {
            var camera = state.Camera(Json.Str(data["cameraEntityId"]));
            if (!User!.CanGrabPictures || camera == null || state.IsBlocked(camera))
            {
                Reply(false, camera == null ? NotFound : Forbidden);
                return;
            }
            Reply(true);
            state.AddRecord(string.IsNullOrEmpty(User.CtiPhone) ? User.EntityId : User.CtiPhone, "grabPic", new JsonObject
            {
                ["remoteEntityId"] = Json.Str(camera["entid"]), ["remoteName"] = Json.Str(camera["displayName"]) ?? string.Empty,
                ["remotePhoneNumber"] = Json.Str(camera["callnumber"]) ?? string.Empty,
                ["content"] = Json.Str(camera["snapshot"]) ?? string.Empty
            });
        }

        /// <summary>A CTI client dials through its desk phone: the call appears in that phone's call field.</summary>
        private void AssistantCall(JsonObject data)
        {
            var device = Json.Str(data["deviceEntityId"]);
            var target = Json.Str(data["target"]);
            if (string.IsNullOrEmpty(User!.CtiPhone) || device != User.CtiPhone || string.IsNullOrEmpty(target))
            {
                Reply(false, string.IsNullOrEmpty(target) ? BadRequest : Forbidden);
                return;
            }
            Reply(true);
            var callee = state.AllUsers.FirstOrDefault(u => u.CallNumber == target);
            var contact = state.ContactList.FirstOrDefault(c => Json.Str(c["callnumber"]) == target);
            var calls = state.CallField(device);
            calls.Add(new JsonObject
            {
                ["objectId"] = calls.Select(c => Json.Long(c["objectId"]) ?? 0).DefaultIfEmpty(0).Max() + 1,
                ["sipCallId"] = string.Empty, ["status"] = "INVITE",
                // Both clients read "incoming" inverted: true marks the call as outgoing.
                ["incoming"] = true,
                ["callType"] = callee != null ? "internalcall" : "externalcall",
                ["remoteEntityId"] = callee?.EntityId ?? string.Empty, ["remoteType"] = callee != null ? "intern" : "extern",
                ["remotePhoneNumber"] = target, ["remoteName"] = callee?.Name ?? Json.Str(contact?["label"]) ?? target,
                ["spOpener"] = string.Empty, ["spLight"] = string.Empty, ["videoSource"] = string.Empty, ["videoSink"] = string.Empty,
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["hasVideo"] = false
            });
            state.PushCallField(device);
        }

        #endregion
    }
}
