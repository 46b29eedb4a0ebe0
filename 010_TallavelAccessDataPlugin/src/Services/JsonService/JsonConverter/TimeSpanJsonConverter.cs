/*
 * Writes a TimeSpan as an object with integer day, hour, minute and second parts. Reading accepts
 * either that object or a plain number of seconds. For an object, it walks token by token,
 * collects each part at most once, and builds the span when the closing brace arrives. Any other
 * token shape yields TimeSpan.Zero.
 */
using System;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Converts the JsonTimespan.
    /// </summary>
    [UsedImplicitly]
    public class TimeSpanJsonConverter : JsonConverter<TimeSpan>
    {
        public override void WriteJson(JsonWriter writer, TimeSpan value, JsonSerializer serializer)
        {
            // Milliseconds and smaller are dropped. For a negative span every part is negative;
            // for example, minus 90 seconds writes m as -1 and s as -30.
            writer.WriteStartObject();
            writer.WritePropertyName("d");
            writer.WriteValue(value.Days);
            writer.WritePropertyName("h");
            writer.WriteValue(value.Hours);
            writer.WritePropertyName("m");
            writer.WriteValue(value.Minutes);
            writer.WritePropertyName("s");
            writer.WriteValue(value.Seconds);
            writer.WriteEndObject();
        }

        public override TimeSpan ReadJson(JsonReader reader, System.Type objectType, TimeSpan existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A number token is taken as seconds, so 90.5 becomes one minute and 30.5 seconds. The
            // number is formatted and parsed with the current culture.
            if (reader.TokenType == JsonToken.Float || reader.TokenType == JsonToken.Integer)
            {
                //Is current timespan format
                return TimeSpan.FromSeconds(double.Parse(reader.Value.ToString()));
            }

            if (reader.TokenType != JsonToken.StartObject)
            {
                return TimeSpan.Zero;
            }

            int? days = null;
            int? hours = null;
            int? minutes = null;
            int? seconds = null;

            // Each pass reads a property name and then its value through ReadAsInt32. Every
            // property, known or not, must therefore hold something readable as an int, while
            // unknown names are simply skipped.
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                {
                    // Missing parts count as zero, and parts may exceed their unit:
                    // {"h":25,"m":30} builds 1 day, 1 hour and 30 minutes. Returning here leaves
                    // the reader on the closing brace.
                    return new TimeSpan(days ?? 0, hours ?? 0, minutes ?? 0, seconds ?? 0);
                }

                if (reader.TokenType != JsonToken.PropertyName)
                {
                    return TimeSpan.Zero;
                }

                string propertyName = (string)reader.Value;
                // A JSON null value counts as 0 but still marks the part as set, so a later repeat
                // of that name throws.
                int num = reader.ReadAsInt32() ?? 0;

                if (propertyName == "d")
                {
                    if (days != null)
                    {
                        // A repeated part name fails the whole read rather than keeping either
                        // value.
                        throw new Exception("Days already set");
                    }

                    days = num;
                }

                if (propertyName == "h")
                {
                    if (hours != null)
                    {
                        throw new Exception("Hours already set");
                    }

                    hours = num;
                }

                if (propertyName == "m")
                {
                    if (minutes != null)
                    {
                        throw new Exception("Minutes already set");
                    }

                    minutes = num;
                }

                if (propertyName == "s")
                {
                    if (seconds != null)
                    {
                        throw new Exception("Seconds already set");
                    }

                    seconds = num;
                }
            }

            // Reached only when the input ends before the closing brace.
            return TimeSpan.Zero;
        }
    }
}
