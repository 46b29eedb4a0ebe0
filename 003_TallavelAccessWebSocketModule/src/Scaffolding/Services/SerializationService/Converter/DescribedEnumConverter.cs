/*
 * Generic JSON converter for any enum whose string form is the result of GetDescription. The
 * constructor builds two lookup tables per instance, one for each direction. Read accepts only an
 * exact description match and otherwise gives default(T), which is the zero-valued member. Write
 * emits the description and falls back to the lowercased member name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    internal class DescribedEnumConverter<T> : JsonConverter<T> where T : Enum
    {
        /// <summary>
        /// These fields are per instance, not static, so every converter instance builds its own
        /// tables.
        /// </summary>
        private readonly object dictionaryGate_ = new object();
        private readonly Dictionary<string, T> descriptionToValueDictionary_ = new Dictionary<string, T>();
        private readonly Dictionary<T, string> valueToDescriptionDictionary_ = new Dictionary<T, string>();

        public DescribedEnumConverter()
        {
            lock (dictionaryGate_)
            {
                if (descriptionToValueDictionary_.Any())
                {
                    return;
                }

                foreach (var item in Enum.GetValues(typeof(T)).Cast<T>().ToArray())
                {
                    var description = item.GetDescription();
                    // When two members share a description, reading returns the first member in
                    // enum order. Each member still writes that shared text, so the second member
                    // does not round-trip.
                    if (!descriptionToValueDictionary_.ContainsKey(description))
                    {
                        descriptionToValueDictionary_.Add(description, item);
                    }

                    if (!valueToDescriptionDictionary_.ContainsKey(item))
                    {
                        valueToDescriptionDictionary_.Add(item, description);
                    }
                }
            }
        }

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var description = reader.GetString();
            return !string.IsNullOrEmpty(description) && descriptionToValueDictionary_.ContainsKey(description) ? 
                descriptionToValueDictionary_[description] : default;
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            if (valueToDescriptionDictionary_.ContainsKey(value))
            {
                writer.WriteStringValue(valueToDescriptionDictionary_[value]);
                return;
            }

            writer.WriteStringValue(value.ToString().ToLowerInvariant());
        }
    }
}
