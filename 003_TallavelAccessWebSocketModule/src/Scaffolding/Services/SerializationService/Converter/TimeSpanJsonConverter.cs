/*
 * Reads a TimeSpan either from a JSON number of whole seconds or from a string in the invariant
 * constant "c" format. For example, 90 becomes 00:01:30 and "1.02:03:04" becomes 1 day, 2 hours, 3
 * minutes and 4 seconds. Any other token type throws ArgumentException. Writing is not supported.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class TimeSpanJsonConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Number)
            {
                // GetInt32 throws when the number has a fraction or lies outside the Int32 range,
                // so "1.5" is rejected rather than rounded.
                var seconds = reader.GetInt32();
                return TimeSpan.FromSeconds(seconds);
            }

            if (reader.TokenType != JsonTokenType.String)
            {
                throw new ArgumentException(
                    "not of the expected type");
            }

            var val = reader.GetString();
            // ParseExact failures, including null, are rethrown as JsonException with the original
            // as the inner exception.
            try
            {
                // NET serializes TimeSpan in this format:
                // https://docs.microsoft.com/en-us/dotnet/standard/base-types/standard-timespan-format-strings
                return TimeSpan.ParseExact(
                    val, "c", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new JsonException(
                    "unable to parse the TimeSpan value",
                    e);
            }
        }

        public override void Write(
            Utf8JsonWriter writer,
            TimeSpan value,
            JsonSerializerOptions options) =>
                throw new NotImplementedException();
    }
}
