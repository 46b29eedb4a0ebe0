/*
 * Carries the client's account description as a JSON object, mapping server field names such as
 * "callnumber" and "sipaccount" onto properties through Newtonsoft.Json attributes. Defaults fill
 * fields the payload leaves out: CtiPhone and ServerId start empty and LateVideoTimeout starts at
 * 5.
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;

namespace Tallavel.Access.DataPlugin.AccessMessages
{
    internal class DataContentClient
    {
        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "callnumber")]
        public string CallNumber { get; set; }

        [JsonProperty(PropertyName = "account")]
        public string Account { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "sipaccount")]
        public string SipAccount { get; set; }

        [JsonProperty(PropertyName = "entityId")]
        public string EntityId { get; set; }

        [JsonProperty(PropertyName = "redirAddress")]
        public string RedirAddress { get; set; }

        [JsonProperty(PropertyName = "dndAddress")]
        public string DndAddress { get; set; }

        [JsonProperty(PropertyName = "presenceAddress")]
        public string PresenceAddress { get; set; }

        [JsonProperty(PropertyName = "ctiPhone")]
        public string CtiPhone { get; set; } = string.Empty;

        /// <summary>
        /// Derived and never serialized: true once CtiPhone holds any text, so a payload without
        /// "ctiPhone" keeps the empty default and yields false.
        /// </summary>
        [JsonIgnore]
        public bool IsCtiViewer => !string.IsNullOrEmpty(this.CtiPhone);

        [JsonProperty(PropertyName = "grabpic")]
        public bool AllowSnapshots { get; set; }

        [JsonProperty(PropertyName = "serverId")]
        public string ServerId { get; set; } = string.Empty;

        /// <summary>
        /// Used when the payload has no "lateVideoTimeout"; an explicit value replaces it.
        /// </summary>
        [JsonProperty(PropertyName = "lateVideoTimeout")]
        public int LateVideoTimeout { get; set; } = 5;

        [JsonProperty(PropertyName = "addressBook", ItemConverterType = typeof(ServerPermissionJsonConverter))]
        public ServerPermission AddressBookPermission { get; set; }

        /// <summary>
        /// The "class" value is read and written through ContactTypeJsonConverter.
        /// </summary>
        [JsonProperty(PropertyName = "class"), JsonConverter(typeof(ContactTypeJsonConverter))]
        public ServerContactType ClientType { get; set; }
    }
}
