/*
 * Converts a JSON number of Unix seconds to a DateTime in the machine's local time zone, and
 * converts back when writing. Writing honours the DateTime's Kind: Utc uses offset zero, while
 * Local and Unspecified both use the local offset.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class UnixTimeStampJsonConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // The number must fit in Int32, otherwise GetInt32 throws.
            var dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(reader.GetInt32());
            var timeZoneInfo = TimeZoneInfo.Local;

            return TimeZoneInfo.ConvertTime(dateTimeOffset.UtcDateTime, timeZoneInfo);
        }

        public override void Write(
            Utf8JsonWriter writer,
            DateTime value,
            JsonSerializerOptions options) =>
                writer.WriteNumberValue(new DateTimeOffset(value).ToUnixTimeSeconds());
    }
}
