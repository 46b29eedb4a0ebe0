/*
 * Reads TableUpdateType by matching the JSON string against a static table of GetDescription
 * results. The first constructor call fills the table under a lock. Null, empty or unmatched text
 * reads as None. When two members share a description, the first in enum order wins. Writing is
 * not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Protocol.Payload;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    internal class TableUpdateTypeJsonConverter : JsonConverter<TableUpdateType>
    {
        static readonly object dictionaryGate = new object();
        private static readonly Dictionary<string, TableUpdateType> descriptionToValueDictionary = new Dictionary<string, TableUpdateType>();
        
        public TableUpdateTypeJsonConverter()
        {
            lock (dictionaryGate)
            {
                if (descriptionToValueDictionary.Any())
                {
                    return;
                }

                foreach (TableUpdateType value in Enum.GetValues(typeof(TableUpdateType)))
                {
                    var description = value.GetDescription();
                    if (!descriptionToValueDictionary.ContainsKey(description))
                    {
                        descriptionToValueDictionary.Add(description, value);
                    }
                }
            }
        }

        public override TableUpdateType Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var description = reader.GetString();
            return !string.IsNullOrEmpty(description) && descriptionToValueDictionary.ContainsKey(description) ? 
                descriptionToValueDictionary[description] : TableUpdateType.None;
        }

        public override void Write(
            Utf8JsonWriter writer,
            TableUpdateType value,
            JsonSerializerOptions options) => throw new NotImplementedException();
    }
}
