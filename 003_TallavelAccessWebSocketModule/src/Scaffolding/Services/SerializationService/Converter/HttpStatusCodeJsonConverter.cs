/*
 * Converts HttpStatusCode to and from text of the form "code - Name", for example 404 becomes "404
 * - NotFound". On reading, null or text without a hyphen becomes Forbidden.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class HttpStatusCodeJsonConverter : JsonConverter<HttpStatusCode>
    {
        public override HttpStatusCode Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var text = reader.GetString();
            if (text == null || !text.Contains("-"))
            {
                return HttpStatusCode.Forbidden;
            }

            var endPos = text.IndexOf("-", StringComparison.InvariantCultureIgnoreCase);
            // The length endPos - 1 also drops the space before the hyphen. For "404 - NotFound",
            // endPos is 4, which keeps "404". That text goes to ToEnumWithDefault with OK as its
            // default.
            text = text.Substring(0, endPos - 1);
            
            return text.ToEnumWithDefault(HttpStatusCode.OK);
        }

        public override void Write(
            Utf8JsonWriter writer,
            HttpStatusCode value,
            JsonSerializerOptions options)
        {
            var text = $"{(int)value} - {value}";
            writer.WriteStringValue(text);
        }
    }
}
