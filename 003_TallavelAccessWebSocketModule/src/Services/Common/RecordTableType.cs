/*
 * The server's record tables, read and written by DescribedEnumConverter as their descriptions, so
 * VoiceMail travels as "voicemail" and ImageMemory as "grabPic".
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter;

namespace Tallavel.Access.WebSocketModule.Services.Common
{
    [JsonConverter(typeof(DescribedEnumConverter<RecordTableType>))]
    internal enum RecordTableType
    {
        [Description("none")]
        None,
        [Description("callDetails")]
        CallDetail,
        [Description("voicemail")]
        VoiceMail,
        [Description("grabPic")]
        ImageMemory
    }
}
