/*
 * Serves as the abstract base for records exchanged as JSON. It holds an identifier, a timestamp,
 * a remote entity id, a display name and a call number. The attributes map these to the wire
 * names, and the GUID and timestamp fields go through custom converters.
 */
using System;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter;

namespace Tallavel.Access.WebSocketModule.Services.Common
{
    public abstract class BaseRecord
    {
        [JsonPropertyName("guid")]
        [JsonConverter(typeof(GuidJsonConverter))]
        public Guid Id { get; set; }

        [JsonPropertyName("time")]
        [JsonConverter(typeof(UnixTimeStampJsonConverter))]
        public DateTime TimeStamp { get; set; }

        [JsonPropertyName("remoteEntityId")]
        public String RemoteEntityId
        {
            // Returns an empty string whenever the backing field is null or empty, so assigning
            // null, including from JSON, still reads back as empty.
            get
            {
                if (!String.IsNullOrEmpty(remoteEntityId_))
                {
                    return remoteEntityId_;
                }
                return String.Empty;
            }
            set { remoteEntityId_ = value; }
        }
        private String remoteEntityId_ = String.Empty;

        [JsonPropertyName("remoteName")]
        public String DisplayName { get; set; } = String.Empty;

        [JsonPropertyName("remotePhoneNumber")]
        public String CallNumber { get; set; } = String.Empty;
    }
}
