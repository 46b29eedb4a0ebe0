/*
 * Converts DateTime to and from a count of seconds since a UTC epoch, with fractional seconds
 * allowed in both directions.
 */
using System;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using System;

    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert das gesendete Datum im Format Unix Timestamp in ein .NET-Datetype
    /// </summary>
    public class UnixDateTimeJsonConverter : JsonConverter<DateTime>
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
        {
            // The subtraction ignores DateTimeKind, so a local time is counted as if it were UTC.
            // The number is written raw in invariant format, so a point 1.5 seconds after the
            // epoch writes 1.5.
            writer.WriteRawValue(FormattableString.Invariant($"{(value - epoch).TotalSeconds}"));
        }

        public override DateTime ReadJson(JsonReader reader, System.Type objectType, DateTime existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // Text that does not parse as a double, including the empty string, returns the epoch
            // itself. Parsed results are offsets from the UTC epoch and keep its UTC kind.
            if (double.TryParse(reader.Value.ToString(), out double elapsedSeconds))
            {
                return epoch.AddSeconds(elapsedSeconds);
            }

            return epoch;
        }
    }
}
