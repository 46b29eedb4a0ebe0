/*
 * A voicemail entry: the shared record fields plus time and file name.
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;
using System;

namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public class VoicemailRecordDto : BaseRecordDto
    {
        [JsonProperty(PropertyName = "time", ItemConverterType = typeof(UnixDateTimeJsonConverter))]
        public DateTime Time { get; set; }

        [JsonProperty(PropertyName = "file")]
        public string FileName { get; set; }

        /// <summary>
        /// Overrides Length so the duration comes from "fileLength" instead of the base "duration"
        /// field.
        /// </summary>
        [JsonProperty(PropertyName = "fileLength", ItemConverterType = typeof(TimeSpanJsonConverter))]
        public override TimeSpan Length { get; set; } = TimeSpan.Zero;
    }
}
