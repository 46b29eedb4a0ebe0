/*
 * Reads a StatePointType from a JSON string and writes the uppercased member name. The fallback
 * depends on the input: null or empty gives Presence, while any other text goes to
 * ToEnumWithDefault with None as its default.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Protocol.Payload;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    internal class StatePointTypeJsonConverter : JsonConverter<StatePointType>
    {
        public override StatePointType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var value = reader.GetString();
            return string.IsNullOrEmpty(value) ? StatePointType.Presence : value.ToEnumWithDefault(StatePointType.None);
        }

        public override void Write(Utf8JsonWriter writer, StatePointType value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString().ToUpperInvariant());
        }
    }
}
