/*
 * A snapshot record: when it was taken, who was on the other side and the file it refers to,
 * identified per system by its guid.
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;
using System;

namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public class GrabPicRecordDto
    {
        [JsonIgnore]
        public int SystemId { get; set; }

        /// <summary>
        /// SystemId and guid joined by an underscore, the same format the other records use, so
        /// equal guids from different systems stay apart.
        /// </summary>
        [JsonIgnore]
        public string Key => $"{this.SystemId}_{this.Id}";

        [JsonProperty(PropertyName = "guid")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "time", ItemConverterType = typeof(UnixDateTimeJsonConverter))]
        public DateTime Time { get; set; }

        [JsonProperty(PropertyName = "remotePhoneNumber")]
        public string RemoteNumber { get; set; }

        [JsonProperty(PropertyName = "remoteEntityId")]
        public string RemoteEntityId { get; set; }

        [JsonProperty(PropertyName = "remoteName")]
        public string RemoteName { get; set; }

        [JsonProperty(PropertyName = "file")]
        public string File { get; set; }
    }
}
