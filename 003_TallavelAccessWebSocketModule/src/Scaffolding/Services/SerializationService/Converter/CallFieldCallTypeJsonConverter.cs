/*
 * Reads a CallFieldCallType from a JSON string, turning null or empty into InternalCall and
 * passing any other text to ToEnumWithDefault with InternalCall as its default. Writes the
 * lowercased member name.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class CallFieldCallTypeJsonConverter : JsonConverter<CallFieldCallType>
    {
        public override CallFieldCallType Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var value = reader.GetString();
            return string.IsNullOrEmpty(value) ? CallFieldCallType.InternalCall : value.ToEnumWithDefault(CallFieldCallType.InternalCall);
        }

        public override void Write(
            Utf8JsonWriter writer,
            CallFieldCallType value,
            JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString().ToLowerInvariant());
        }
    }
}
