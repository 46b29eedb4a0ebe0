/*
 * Converts CallDetailStatus values to and from JSON strings. Reading matches the string against a
 * static table of GetDescription results, which the first constructor call fills under a lock and
 * later instances reuse. A null, empty or unmatched string reads as Unknown. Writing emits the
 * lowercased member name, not its description, so a value round-trips only when the two are equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class CallDetailStatusJsonConverter : JsonConverter<CallDetailStatus>
    {
        /// <summary>
        /// Lock and table are static, so every instance of this converter shares one table.
        /// </summary>
        static readonly object dictionaryGate = new object();
        private static readonly Dictionary<string, CallDetailStatus> descriptionToValueDictionary = new Dictionary<string, CallDetailStatus>();
        
        public CallDetailStatusJsonConverter()
        {
            lock (dictionaryGate)
            {
                // A table that is already filled is left as it is, so each later instance returns
                // here without adding anything.
                if (descriptionToValueDictionary.Any())
                {
                    return;
                }

                foreach (CallDetailStatus value in Enum.GetValues(typeof(CallDetailStatus)))
                {
                    var description = value.GetDescription();
                    // Dictionary.Add throws on a duplicate key, so when two members share a
                    // description the first one in enum order keeps it.
                    if (!descriptionToValueDictionary.ContainsKey(description))
                    {
                        descriptionToValueDictionary.Add(description, value);
                    }
                }
            }
        }

        public override CallDetailStatus Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var description = reader.GetString();
            return !string.IsNullOrEmpty(description) && descriptionToValueDictionary.ContainsKey(description) ? 
                descriptionToValueDictionary[description] : CallDetailStatus.Unknown;
        }

        public override void Write(
            Utf8JsonWriter writer,
            CallDetailStatus value,
            JsonSerializerOptions options) =>
                writer.WriteStringValue(value.ToString().ToLowerInvariant());
    }
}
