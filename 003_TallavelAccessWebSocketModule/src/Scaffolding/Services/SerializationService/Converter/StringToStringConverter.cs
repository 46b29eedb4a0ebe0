/*
 * Reads JSON strings as string and turns a null result from GetString into an empty string.
 * Writing through this converter is not supported and throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class StringToStringConverter : JsonConverter<string>
    {
        public override string Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options) =>
             reader.GetString() ?? string.Empty;

        public override void Write(
            Utf8JsonWriter writer,
            string value,
            JsonSerializerOptions options) =>
                throw new NotImplementedException();
    }
}
