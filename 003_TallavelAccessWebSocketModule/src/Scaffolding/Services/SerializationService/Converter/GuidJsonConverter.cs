/*
 * Reads a GUID with Guid.Parse, which accepts its usual formats and throws on any other text.
 * Writes the "D" form: 32 lowercase hex digits in hyphen-separated groups of 8-4-4-4-12.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class GuidJsonConverter : JsonConverter<Guid>
    {
        public override Guid Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options) => Guid.Parse(reader.GetString());

        public override void Write(
            Utf8JsonWriter writer,
            Guid value,
            JsonSerializerOptions options) => writer.WriteStringValue(value.ToString("D"));
    }
}
