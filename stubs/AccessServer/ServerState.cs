// The stand-in Access server for this project's tests and tries, written from the clients' protocol
// (003 WebSocketModule and 010 DataPlugin). This file holds the server's state, seeded from JSON, and
// raises a push for every change, which the sessions forward to their subscribers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AccessServer
{
    /// <summary>A user account of the server; Info is the CLIENT.GET_INFO payload of this account.</summary>
    public sealed class AccessUser
    {
        internal AccessUser(string account, string password, JsonObject info)
        {
            Account = account;
            Password = password;
            Info = info;
        }

        public string Account { get; }
        public string Password { get; }
        internal JsonObject Info { get; }
        public string EntityId => Json.Str(Info["entityId"]) ?? string.Empty;
        public string CtiPhone => Json.Str(Info["ctiPhone"]) ?? string.Empty;
        public string CallNumber => Json.Str(Info["callnumber"]) ?? string.Empty;
        public string Name => Json.Str(Info["name"]) ?? Account;
        public bool CanEditAddressBook => (Json.Str(Info["addressBook"]) ?? string.Empty).Contains('w');
        public bool CanGrabPictures => Json.Bool(Info["grabpic"]) ?? false;

        /// <summary>A user acts for its own entity and, as a CTI client, for its CTI phone.</summary>
        internal bool Owns(string? entityId) =>
            !string.IsNullOrEmpty(entityId) && (entityId == EntityId || entityId == CtiPhone);
    }

    /// <summary>A state point: address "server/entity/name", wire type BOOL, REDIR, PRESENCE or CAMERA.</summary>
    public sealed class StatePoint
    {
        internal StatePoint(JsonObject seed)
        {
            Address = Json.Str(seed["address"]) ?? throw new InvalidDataException("state point without address");
            Type = (Json.Str(seed["type"]) ?? "BOOL").ToUpperInvariant();
            Label = Json.Str(seed["label"]) ?? Name;
            Rights = Json.Str(seed["rights"]) ?? "rw";
            EntityType = Json.Str(seed["entityType"]) ?? "intern";
            PulseMs = (int?)Json.Long(seed["pulseMs"]) ?? 0;
            Value = seed["value"]?.DeepClone() ?? DefaultValue(Type);
        }

        public string Address { get; }
        public string Type { get; }
        public string Label { get; }
        public string Rights { get; }
        public string EntityType { get; }
        /// <summary>A point with a pulse time goes true on "*" and back to false after it (a door opener).</summary>
        public int PulseMs { get; }
        public JsonNode? Value { get; internal set; }
        /// <summary>How often "*" has triggered this point.</summary>
        public int Triggers { get; internal set; }
        public string Name => Address.Substring(Address.LastIndexOf('/') + 1);
        /// <summary>The entity part of "server/entity/name".</summary>
        public string Entity => Address.Split('/') is { Length: >= 3 } parts ? parts[1] : string.Empty;

        internal JsonObject ToJson() => new JsonObject
        {
            ["address"] = Address, ["type"] = Type, ["label"] = Label, ["value"] = Value?.DeepClone(),
            ["rights"] = Rights, ["entityType"] = EntityType
        };

        private static JsonNode DefaultValue(string type) => type switch
        {
            "REDIR" => JsonValue.Create(string.Empty),
            "PRESENCE" => JsonValue.Create("Idle"),
            "CAMERA" => JsonValue.Create("unblocked"),
            _ => JsonValue.Create(false)
        };
    }

    /// <summary>A running video stream: H.264 to an address and port ("local"), or porter's desk video to an entity ("porter").</summary>
    public sealed class VideoStream
    {
        public Guid StreamId { get; internal set; }
        public string Camera { get; internal set; } = string.Empty;
        public string Kind { get; internal set; } = "local";
        public string? RecipientIpAddress { get; internal set; }
        public int RecipientPort { get; internal set; }
        public string? RecipientEntityId { get; internal set; }
        public string SessionId { get; internal set; } = string.Empty;
        internal JsonObject? Resolution { get; set; }
    }

    internal enum PushKind { StatePoint, Contacts, CallField, Table, Camera }

    /// <summary>A change to send to the sessions subscribed to Kind/Key (and Table).</summary>
    internal sealed record Push(PushKind Kind, string Key, string? Table, string Command, JsonObject Data);

    /// <summary>The server's state. Every member locks Gate; every change raises its push inside the lock.</summary>
    public sealed class AccessServerState
    {
        internal static readonly string[] TableIds = { "callDetails", "voicemail", "grabPic" };
        internal readonly object Gate = new object();
        internal readonly List<ClientSession> Sessions = new List<ClientSession>();
        private readonly List<AccessUser> users = new List<AccessUser>();
        private readonly Dictionary<string, StatePoint> points = new Dictionary<string, StatePoint>(StringComparer.Ordinal);
        private readonly List<JsonObject> contacts = new List<JsonObject>();
        private readonly Dictionary<string, List<JsonObject>> tables = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, byte[]> attachments = new Dictionary<string, byte[]>();
        private readonly List<JsonObject> cameras = new List<JsonObject>();
        private readonly Dictionary<string, List<JsonObject>> callFields = new Dictionary<string, List<JsonObject>>();
        private readonly List<VideoStream> streams = new List<VideoStream>();
        private readonly Dictionary<string, JsonObject> updates = new Dictionary<string, JsonObject>();

        internal event Action<Push>? Pushed;

        private AccessServerState(JsonObject seed)
        {
            ServerId = Json.Str(seed["serverId"]) ?? "S1";
            foreach (var user in Json.Objects(seed["users"]))
            {
                var info = user["info"] as JsonObject ?? new JsonObject();
                users.Add(new AccessUser(Json.Str(user["account"]) ?? string.Empty, Json.Str(user["password"]) ?? string.Empty,
                    (JsonObject)info.DeepClone()));
            }
            foreach (var point in Json.Objects(seed["statePoints"]))
            {
                var statePoint = new StatePoint(point);
                points[statePoint.Address] = statePoint;
            }
            contacts.AddRange(Json.Objects(seed["contacts"]).Select(Json.Clone));
            if (seed["tables"] is JsonObject entityTables)
            {
                foreach (var (entityId, perTable) in entityTables)
                {
                    foreach (var (tableId, records) in perTable as JsonObject ?? new JsonObject())
                    {
                        foreach (var record in Json.Objects(records))
                        {
                            AddRecordCore(entityId, tableId, Json.Clone(record));
                        }
                    }
                }
            }
            foreach (var camera in Json.Objects(seed["cameras"]).Select(Json.Clone))
            {
                cameras.Add(camera);
                // A camera with an address is also a CAMERA state point, listed to the old clients.
                var address = Json.Str(camera["address"]);
                if (!string.IsNullOrEmpty(address))
                {
                    points[address] = new StatePoint(new JsonObject
                    {
                        ["address"] = address, ["type"] = "CAMERA", ["label"] = Json.Str(camera["displayName"]) ?? address,
                        ["rights"] = "r", ["entityType"] = "entrance",
                        ["value"] = Json.Bool(camera["blocked"]) == true ? "blocked" : "unblocked"
                    });
                }
            }
            if (seed["callField"] is JsonObject fields)
            {
                foreach (var (entityId, entries) in fields)
                {
                    callFields[entityId] = Json.Objects(entries).Select(Json.Clone).ToList();
                }
            }
            if (seed["updates"] is JsonObject updateSeed)
            {
                foreach (var (devType, update) in updateSeed)
                {
                    updates[devType] = update is JsonObject u ? Json.Clone(u) : new JsonObject();
                }
            }
        }

        public string ServerId { get; }

        /// <summary>Loads the state from seed JSON text (starting with '{') or from the path of a seed file.</summary>
        public static AccessServerState Load(string seedJsonOrPath)
        {
            var text = seedJsonOrPath.TrimStart().StartsWith("{", StringComparison.Ordinal)
                ? seedJsonOrPath
                : File.ReadAllText(seedJsonOrPath);
            var seed = JsonNode.Parse(text, documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })
                as JsonObject ?? throw new InvalidDataException("The seed must be a JSON object.");
            return new AccessServerState(seed);
        }

        #region Test and inspection API (each change is pushed to the subscribed sessions)

        public IReadOnlyList<AccessUser> Users { get { lock (Gate) { return users.ToArray(); } } }

        public IReadOnlyList<string> LoggedOnAccounts
        {
            get { lock (Gate) { return Sessions.Where(s => s.User != null).Select(s => s.User!.Account).ToArray(); } }
        }

        public JsonNode? GetStatePointValue(string address)
        {
            lock (Gate) { return points.TryGetValue(address, out var p) ? p.Value?.DeepClone() : null; }
        }

        public int GetTriggerCount(string address)
        {
            lock (Gate) { return points.TryGetValue(address, out var p) ? p.Triggers : 0; }
        }

        /// <summary>Sets a state point as the server would when its device changes; false for an unknown address.</summary>
        public bool SetStatePointValue(string address, JsonNode? value)
        {
            lock (Gate)
            {
                if (!points.TryGetValue(address, out var point))
                {
                    return false;
                }
                ApplyValue(point, value);
                return true;
            }
        }

        public IReadOnlyList<JsonObject> GetContacts() { lock (Gate) { return ContactsJson(); } }

        public IReadOnlyList<JsonObject> GetRecords(string entityId, string tableId)
        {
            lock (Gate) { return Records(entityId, tableId).Select(Json.Clone).ToArray(); }
        }

        /// <summary>Adds a table record (guid and time are made when absent; "content" is its base64 attachment).</summary>
        public JsonObject AddRecord(string entityId, string tableId, JsonObject record)
        {
            lock (Gate)
            {
                var added = AddRecordCore(entityId, tableId, Json.Clone(record));
                PushRecord(entityId, tableId, "TABLERECORDADDED", added);
                return Json.Clone(added);
            }
        }

        public bool UpdateRecord(string entityId, string tableId, JsonObject record)
        {
            lock (Gate)
            {
                var list = Records(entityId, tableId);
                var index = list.FindIndex(r => Json.Str(r["guid"]) == Json.Str(record["guid"]));
                if (index < 0)
                {
                    return false;
                }
                list[index] = Json.Clone(record);
                PushRecord(entityId, tableId, "TABLERECORDUPDATED", list[index]);
                return true;
            }
        }

        public bool DeleteRecord(string entityId, string tableId, Guid guid)
        {
            lock (Gate) { return DeleteRecordCore(entityId, tableId, guid); }
        }

        public byte[]? GetAttachment(string file) { lock (Gate) { return attachments.TryGetValue(file, out var b) ? b.ToArray() : null; } }

        public IReadOnlyList<JsonObject> GetCallField(string entityId) { lock (Gate) { return CallFieldJson(entityId); } }

        /// <summary>Replaces the call field of an entity and pushes the complete list.</summary>
        public void SetCallField(string entityId, IEnumerable<JsonObject> entries)
        {
            lock (Gate)
            {
                callFields[entityId] = entries.Select(Json.Clone).ToList();
                PushCallField(entityId);
            }
        }

        /// <summary>Adds a call or replaces the one with the same objectId, and pushes the complete list.</summary>
        public void UpsertCall(string entityId, JsonObject entry)
        {
            lock (Gate)
            {
                var list = CallField(entityId);
                var index = list.FindIndex(e => Json.Long(e["objectId"]) == Json.Long(entry["objectId"]));
                if (index < 0) list.Add(Json.Clone(entry)); else list[index] = Json.Clone(entry);
                PushCallField(entityId);
            }
        }

        public bool RemoveCall(string entityId, long objectId)
        {
            lock (Gate)
            {
                if (CallField(entityId).RemoveAll(e => Json.Long(e["objectId"]) == objectId) == 0)
                {
                    return false;
                }
                PushCallField(entityId);
                return true;
            }
        }

        public IReadOnlyList<JsonObject> GetCameras() { lock (Gate) { return cameras.Select(CameraJson).ToArray(); } }

        /// <summary>Adds or replaces a camera (by entid) and pushes it to the camera list subscribers.</summary>
        public void UpsertCamera(JsonObject camera)
        {
            lock (Gate)
            {
                var index = cameras.FindIndex(c => Json.Str(c["entid"]) == Json.Str(camera["entid"]));
                if (index < 0) cameras.Add(Json.Clone(camera)); else cameras[index] = Json.Clone(camera);
                PushCamera(Json.Str(camera["entid"]) ?? string.Empty);
            }
        }

        public bool RemoveCamera(string entityId)
        {
            lock (Gate)
            {
                if (cameras.RemoveAll(c => Json.Str(c["entid"]) == entityId) == 0)
                {
                    return false;
                }
                streams.RemoveAll(s => s.Camera == entityId);
                Raise(new Push(PushKind.Camera, entityId, null, "CLIENT.DELETED",
                    new JsonObject { ["target"] = "CAMLIST", ["address"] = entityId }));
                return true;
            }
        }

        public IReadOnlyList<VideoStream> GetStreams() { lock (Gate) { return streams.ToArray(); } }

        #endregion

        #region Used by the sessions (callers hold Gate)

        internal AccessUser? FindUser(string? account) => users.FirstOrDefault(u => u.Account == account);

        internal IEnumerable<AccessUser> AllUsers => users;

        internal StatePoint? Point(string? address) => address != null && points.TryGetValue(address, out var p) ? p : null;

        /// <summary>
        /// STATEPOINT.LIST: a point is listed when it matches a filter item that includes (or there is none)
        /// and no item that excludes; an item matches by type (spttype) and by the last address part (sptname).
        /// </summary>
        internal IEnumerable<StatePoint> ListPoints(IReadOnlyCollection<JsonObject> filter)
        {
            bool Matches(StatePoint p, JsonObject f)
            {
                var type = Json.Str(f["spttype"])?.ToUpperInvariant();
                var name = Json.Str(f["sptname"]);
                return (string.IsNullOrEmpty(type) || type == "NONE" || type == "DEFAULT" || type == p.Type)
                       && (string.IsNullOrEmpty(name) || name == p.Name);
            }
            var include = filter.Where(f => Json.Bool(f["exclude"]) != true).ToArray();
            var exclude = filter.Where(f => Json.Bool(f["exclude"]) == true).ToArray();
            return points.Values.Where(p => (include.Length == 0 || include.Any(f => Matches(p, f))) && !exclude.Any(f => Matches(p, f)));
        }

        /// <summary>The wire form of a point; a camera point carries the camera too (the new clients read it as a camera).</summary>
        internal JsonObject PointJson(StatePoint point)
        {
            var json = point.ToJson();
            var camera = point.Type == "CAMERA" ? cameras.FirstOrDefault(c => Json.Str(c["address"]) == point.Address) : null;
            if (camera != null)
            {
                foreach (var (key, value) in CameraJson(camera).Where(kv => !json.ContainsKey(kv.Key)).ToArray())
                {
                    json[key] = value?.DeepClone();
                }
            }
            return json;
        }

        /// <summary>"*" pulses a point with a pulse time (true, then false after it) and toggles any other BOOL point.</summary>
        internal void Trigger(StatePoint point)
        {
            point.Triggers++;
            if (point.PulseMs <= 0)
            {
                ApplyValue(point, !(Json.Bool(point.Value) ?? false));
                return;
            }
            ApplyValue(point, true);
            Task.Delay(point.PulseMs).ContinueWith(_ =>
            {
                lock (Gate)
                {
                    if (Json.Bool(point.Value) == true)
                    {
                        ApplyValue(point, false);
                    }
                }
            });
        }

        internal void ApplyValue(StatePoint point, JsonNode? value)
        {
            point.Value = value?.DeepClone();
            var data = new JsonObject { ["target"] = "STATEPOINT" };
            foreach (var (key, node) in point.ToJson())
            {
                data[key] = node?.DeepClone();
            }
            Raise(new Push(PushKind.StatePoint, point.Address, null, "CLIENT.UPDATED", data));
        }

        /// <summary>The shared address book; a contact whose address is a presence point shows its value.</summary>
        internal List<JsonObject> ContactsJson() => contacts.Select(c =>
        {
            var json = Json.Clone(c);
            var presence = Point(Json.Str(c["address"]));
            if (presence != null && presence.Type == "PRESENCE")
            {
                json["value"] = presence.Value?.DeepClone();
            }
            return json;
        }).ToList();

        internal List<JsonObject> ContactList => contacts;

        internal void PushContacts() => Raise(new Push(PushKind.Contacts, string.Empty, null, "CLIENT.UPDATED",
            new JsonObject { ["target"] = "CONTACT", ["value"] = new JsonArray(ContactsJson().ToArray<JsonNode>()) }));

        internal List<JsonObject> Records(string entityId, string tableId)
        {
            var key = entityId + "|" + tableId;
            if (!tables.TryGetValue(key, out var list))
            {
                tables[key] = list = new List<JsonObject>();
            }
            return list;
        }

        internal JsonObject AddRecordCore(string entityId, string tableId, JsonObject record)
        {
            var guid = Guid.TryParse(Json.Str(record["guid"]), out var g) ? g : Guid.NewGuid();
            record["guid"] = guid.ToString("D");
            record["time"] ??= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (record["content"] is JsonNode content)
            {
                var file = Json.Str(record["file"]) ?? guid.ToString("N") + (tableId == "grabPic" ? ".jpg" : ".wav");
                record["file"] = file;
                attachments[file] = Convert.FromBase64String(Json.Str(content) ?? string.Empty);
                record.Remove("content");
            }
            Records(entityId, tableId).Add(record);
            return record;
        }

        internal bool DeleteRecordCore(string entityId, string tableId, Guid guid)
        {
            var list = Records(entityId, tableId);
            var record = list.FirstOrDefault(r => Guid.TryParse(Json.Str(r["guid"]), out var g) && g == guid);
            if (record == null)
            {
                return false;
            }
            list.Remove(record);
            var file = Json.Str(record["file"]);
            if (file != null && !tables.Values.SelectMany(l => l).Any(r => Json.Str(r["file"]) == file))
            {
                attachments.Remove(file);
            }
            PushRecord(entityId, tableId, "TABLERECORDDELETED", record);
            return true;
        }

        /// <summary>The attachment of a record of this entity's table, or null when no such record names it.</summary>
        internal byte[]? Attachment(string entityId, string tableId, string? file) =>
            file != null && Records(entityId, tableId).Any(r => Json.Str(r["file"]) == file) && attachments.TryGetValue(file, out var bytes)
                ? bytes
                : null;

        internal List<JsonObject> CallField(string entityId)
        {
            if (!callFields.TryGetValue(entityId, out var list))
            {
                callFields[entityId] = list = new List<JsonObject>();
            }
            return list;
        }

        /// <summary>Call field entries; the new clients read "remoteType", the old ones "remoteClass": both are sent.</summary>
        internal List<JsonObject> CallFieldJson(string entityId) => CallField(entityId).Select(e =>
        {
            var json = Json.Clone(e);
            if (json["remoteType"] == null && json["remoteClass"] != null) json["remoteType"] = json["remoteClass"]!.DeepClone();
            if (json["remoteClass"] == null && json["remoteType"] != null) json["remoteClass"] = json["remoteType"]!.DeepClone();
            return json;
        }).ToList();

        /// <summary>An empty call field is pushed as null: the new clients read only that as "no calls" (the old ones read both).</summary>
        internal void PushCallField(string entityId) => Raise(new Push(PushKind.CallField, entityId, null, "CLIENT.UPDATED",
            new JsonObject { ["target"] = "CALLFIELD", ["value"] = CallField(entityId).Count == 0 ? null : new JsonArray(CallFieldJson(entityId).ToArray<JsonNode>()) }));

        /// <summary>A camera by its entity id or by its state point address (the old clients name it so).</summary>
        internal JsonObject? Camera(string? id) =>
            id == null ? null : cameras.FirstOrDefault(c => Json.Str(c["entid"]) == id || Json.Str(c["address"]) == id);

        internal bool IsBlocked(JsonObject camera) => Json.Str(Point(Json.Str(camera["address"]))?.Value) == "blocked";

        internal JsonObject CameraJson(JsonObject camera)
        {
            var json = Json.Clone(camera);
            json.Remove("snapshot");
            json.Remove("blocked");
            var entityId = Json.Str(camera["entid"]);
            var running = streams.Where(s => s.Camera == entityId).ToArray();
            if (running.Length > 0)
            {
                json["status"] = "Online";
            }
            json["streams"] = new JsonArray(running.Select(s => (JsonNode)new JsonObject
            {
                ["streamid"] = s.StreamId.ToString("D"),
                ["mediaInfo"] = new JsonObject
                {
                    ["video"] = "Yes", ["width"] = Json.Long(s.Resolution?["resx"]) ?? 0, ["height"] = Json.Long(s.Resolution?["resy"]) ?? 0
                },
                ["endpoints"] = new JsonArray(new JsonObject
                {
                    ["entid"] = s.RecipientEntityId, ["type"] = s.Kind, ["status"] = "Online"
                })
            }).ToArray());
            return json;
        }

        internal List<VideoStream> StreamList => streams;

        internal void PushCamera(string entityId)
        {
            var camera = Camera(entityId);
            if (camera != null)
            {
                Raise(new Push(PushKind.Camera, entityId, null, "CLIENT.UPDATED",
                    new JsonObject { ["target"] = "CAMLIST", ["address"] = entityId, ["value"] = CameraJson(camera) }));
            }
        }

        internal JsonObject? Update(string? devType) => devType != null && updates.TryGetValue(devType, out var u) ? u : null;

        #endregion

        private void PushRecord(string entityId, string tableId, string updateType, JsonObject record) =>
            Raise(new Push(PushKind.Table, entityId, tableId, "CLIENT.UPDATED", new JsonObject
            {
                ["target"] = "TABLE",
                ["address"] = new JsonObject { ["tableId"] = tableId, ["entityId"] = entityId },
                ["value"] = new JsonObject { ["updateType"] = updateType, ["record"] = Json.Clone(record) }
            }));

        private void Raise(Push push) => Pushed?.Invoke(push);
    }

    /// <summary>Small helpers over System.Text.Json.Nodes.</summary>
    internal static class Json
    {
        public static string? Str(JsonNode? node) => node is JsonValue v
            ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString())
            : null;

        public static bool? Bool(JsonNode? node) => node is JsonValue v && v.GetValueKind() is JsonValueKind.True or JsonValueKind.False
            ? v.GetValue<bool>()
            : null;

        public static long? Long(JsonNode? node) => node is JsonValue v && v.GetValueKind() == JsonValueKind.Number && v.TryGetValue(out long l)
            ? l
            : long.TryParse(Str(node), out var parsed) ? parsed : null;

        public static IEnumerable<JsonObject> Objects(JsonNode? node) =>
            node is JsonArray array ? array.OfType<JsonObject>() : node is JsonObject single ? new[] { single } : Enumerable.Empty<JsonObject>();

        public static JsonObject Clone(JsonObject node) => (JsonObject)node.DeepClone();
    }
}
