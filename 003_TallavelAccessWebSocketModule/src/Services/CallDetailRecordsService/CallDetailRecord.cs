/*
 * Call history record on top of BaseRecord, mapping the JSON fields remoteClass, status and
 * duration to the contact type, call status and length; status and duration go through custom
 * converters.
 */
using System;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.VCardService;

namespace Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService
{
    public class CallDetailRecord : BaseRecord
    {
        [JsonPropertyName("remoteClass")]
        public VCardType ContactType { get; set; }

        [JsonPropertyName("status")]
        [JsonConverter(typeof(CallDetailStatusJsonConverter))]
        public CallDetailStatus Status { get; set; }

        [JsonPropertyName("duration")]
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public virtual TimeSpan Length { get; set; } = TimeSpan.Zero;
    }
}
