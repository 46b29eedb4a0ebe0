/*
 * Converts SubscriptionTargets through two static tables keyed by the uppercased GetDescription
 * text. The first constructor call fills both tables under a shared lock. Read matches the exact
 * uppercased form: if a description is "abc", then "ABC" matches but "abc" reads as None, as does
 * null. Write emits the uppercased description. A value with no entry is written as None's
 * description, and that lookup throws KeyNotFoundException if None itself has no entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Protocol.Payload;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    internal class SubscriptionTargetsJsonConverter : JsonConverter<SubscriptionTargets>
    {
        static readonly object dictionaryGate = new object();
        private static readonly Dictionary<string, SubscriptionTargets> descriptionToValueDictionary = new Dictionary<string, SubscriptionTargets>();
        private static readonly Dictionary<SubscriptionTargets, string> valueToDescriptionDictionary = new Dictionary<SubscriptionTargets, string>();
        
        public SubscriptionTargetsJsonConverter()
        {
            lock (dictionaryGate)
            {
                // The tables are skipped only when both are already filled.
                if (descriptionToValueDictionary.Any() && valueToDescriptionDictionary.Any())
                {
                    return;
                }

                foreach (SubscriptionTargets value in Enum.GetValues(typeof(SubscriptionTargets)))
                {
                    // Keys are uppercased before they are stored, so both directions use the
                    // uppercase form.
                    var description = value.GetDescription().ToUpperInvariant();
                    if (!descriptionToValueDictionary.ContainsKey(description))
                    {
                        descriptionToValueDictionary.Add(description, value);
                    }

                    if (!valueToDescriptionDictionary.ContainsKey(value))
                    {
                        valueToDescriptionDictionary.Add(value, description);
                    }
                }
            }
        }

        public override SubscriptionTargets Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var description = reader.GetString();
            // Only null is rejected up front. An empty string is still looked up, in contrast to
            // the IsNullOrEmpty checks in the sibling converters.
            return description != null && descriptionToValueDictionary.ContainsKey(description) ? descriptionToValueDictionary[description] : SubscriptionTargets.None;
        }

        public override void Write(
            Utf8JsonWriter writer,
            SubscriptionTargets value,
            JsonSerializerOptions options)
        {
            if (valueToDescriptionDictionary.ContainsKey(value))
            {
                writer.WriteStringValue(valueToDescriptionDictionary[value]);
            }
            else
            {
                writer.WriteStringValue(valueToDescriptionDictionary[SubscriptionTargets.None]);
            }
        }
    }
}
