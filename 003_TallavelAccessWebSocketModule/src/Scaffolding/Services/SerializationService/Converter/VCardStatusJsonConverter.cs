using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Services.VCardService;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class VCardStatusJsonConverter : JsonConverter<VCardStatus>
    {
        public override VCardStatus Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // A number is the member value (0 Idle .. 5 DND). Text is the member name in any case,
            // e.g. "busy"; null, empty or unknown text reads as Offline.
            if (reader.TokenType == JsonTokenType.Number)
            {
                return (VCardStatus)reader.GetInt32();
            }

            var value = reader.GetString();
            return string.IsNullOrEmpty(value) ? VCardStatus.Offline : value.ToEnumWithDefault(VCardStatus.Offline);
        }

        public override void Write(
            Utf8JsonWriter writer,
            VCardStatus value,
            JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
