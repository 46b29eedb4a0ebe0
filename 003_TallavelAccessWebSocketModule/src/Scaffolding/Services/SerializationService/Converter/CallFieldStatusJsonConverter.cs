/*
 * Reads a CallFieldStatus from a JSON string, turning null or empty into Invite and passing any
 * other text to ToEnumWithDefault with Invite as its default. Writes the uppercased member name.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class CallFieldStatusJsonConverter : JsonConverter<CallFieldStatus>
    {
        public override CallFieldStatus Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var value = reader.GetString();
            return string.IsNullOrEmpty(value) ? CallFieldStatus.Invite : value.ToEnumWithDefault(CallFieldStatus.Invite);
        }

        public override void Write(
            Utf8JsonWriter writer,
            CallFieldStatus value,
            JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString().ToUpperInvariant());
        }
    }
}
