/*
 * A call history entry: the shared record fields plus the call time and its outcome status, read
 * from "time" and "status".
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;
using System;

namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public class CallDetailRecordDto : BaseRecordDto
    {
        [JsonProperty(PropertyName = "time", ItemConverterType = typeof(UnixDateTimeJsonConverter))]
        public DateTime Time { get; set; }

        [JsonProperty(PropertyName = "status", ItemConverterType = typeof(CallDetailStatusJsonConverter))]
        public CallDetailStatus Status { get; set; }
    }
}
