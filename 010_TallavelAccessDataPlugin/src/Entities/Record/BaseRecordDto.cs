/*
 * Shared fields of history records read from the server, plus a local SystemId that is never
 * serialized.
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;
using System;

namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public class BaseRecordDto
    {
        /// <summary>
        /// Joins SystemId and the guid, e.g. system 3 with guid g gives "3_g", so the same guid
        /// from two systems gets two keys.
        /// </summary>
        [JsonIgnore]
        public string Key => $"{this.SystemId}_{this.Id}";

        [JsonIgnore]
        public int SystemId { get; set; }

        [JsonProperty(PropertyName = "guid")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "remoteClass", ItemConverterType = typeof(ContactTypeJsonConverter))]
        public ServerContactType ContactType { get; set; }

        [JsonProperty(PropertyName = "remoteName")]
        public string DisplayName { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "remotePhoneNumber")]
        public string CallNumber { get; set; } = string.Empty;

        /// <summary>
        /// Virtual so a subclass can map it to a different JSON field, as voicemail records do.
        /// </summary>
        [JsonProperty(PropertyName = "duration", ItemConverterType = typeof(TimeSpanJsonConverter))]
        public virtual TimeSpan Length { get; set; } = TimeSpan.Zero;
    }
}
