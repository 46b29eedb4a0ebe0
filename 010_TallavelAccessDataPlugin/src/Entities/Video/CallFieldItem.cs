/*
 * Describes one call as the server reports it: status, direction, video, the remote party, call
 * type and the "spOpener" and "spLight" addresses.
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;

namespace Tallavel.Access.DataPlugin.Entities.Video
{
    public class CallFieldItem
    {
        private bool incoming;

        /// <summary>
        /// Keyed by system and remote entity, so two calls with the same remote party in one system
        /// share a key.
        /// </summary>
        [JsonIgnore]
        public string Key => $"{this.SystemId}_{this.RemoteEntityId}";

        [JsonIgnore]
        public int SystemId { get; set; }

        [JsonProperty(PropertyName = "status")]
        public CallFieldStatus Status { get; set; }

        [JsonProperty(PropertyName = "incoming")]
        public bool Incoming
        {
            // The getter returns the negation of the stored field: reading "incoming": true leaves
            // Incoming false, and writing serializes the negated value.
            get => !this.incoming;
            set => this.incoming = value;
        }

        [JsonProperty(PropertyName = "hasVideo")]
        public bool HasVideo { get; set; }

        [JsonProperty(PropertyName = "remoteEntityId")]
        public string RemoteEntityId { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "remotePhoneNumber")]
        public string RemotePhoneNumber { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "remoteName")]
        public string RemoteName { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "remoteClass", ItemConverterType = typeof(ContactTypeJsonConverter))]
        public ServerContactType RemoteType { get; set; }

        [JsonProperty(PropertyName = "callType")]
        public CallFieldCallType CallType { get; set; }

        [JsonProperty(PropertyName = "spOpener")]
        public string AddressOpener { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "spLight")]
        public string AddressLight { get; set; } = string.Empty;

        public override string ToString() => $"Call {this.Key} [Status: '{this.Status}', Incoming: '{this.Incoming}', Remote: '{this.RemoteEntityId}/{this.RemotePhoneNumber}/{this.RemoteName}', CallType: '{this.CallType}', HasVideo '{this.HasVideo}', Opener: '{this.AddressOpener}', Light: '{this.AddressLight}'";
    }
}
