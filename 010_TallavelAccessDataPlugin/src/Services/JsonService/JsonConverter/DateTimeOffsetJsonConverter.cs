/*
 * Converts DateTimeOffset to and from whole Unix seconds. Writing drops any fraction of a second
 * and keeps only the instant, not the offset. A value read back therefore always has a zero
 * offset.
 */
using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert das gesendete Timestamp-Feld nach DataTimeOffeset
    /// </summary>
    [UsedImplicitly]
    internal class DateTimeOffsetJsonConverter : JsonConverter<System.DateTimeOffset>
    {
        public override void WriteJson(JsonWriter writer, System.DateTimeOffset value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToUnixTimeSeconds());
        }

        public override System.DateTimeOffset ReadJson(JsonReader reader, System.Type objectType, System.DateTimeOffset existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // This needs an integer token. Newtonsoft boxes JSON integers as long, and a float or
            // string token makes this unboxing cast throw InvalidCastException.
            return System.DateTimeOffset.FromUnixTimeSeconds((long)reader.Value);
        }
    }
}
