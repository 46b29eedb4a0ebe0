/*
 * Reads RemoteType from one of six fixed lowercase strings held in a static table. The first
 * constructor call fills the table under a lock. Matching is exact and case-sensitive, so
 * "Entrance", null, empty or unknown text all read as Intern. Writing is not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    internal class RemoteTypeJsonConverter : JsonConverter<RemoteType>
    {
        static readonly object dictionaryGate = new object();
        private static readonly Dictionary<string, RemoteType> descriptionToValueDictionary = new Dictionary<string, RemoteType>();
        
        public RemoteTypeJsonConverter()
        {
            lock (dictionaryGate)
            {
                // The guard stops later instances from calling Add again, which would throw on the
                // keys already present.
                if (descriptionToValueDictionary.Any())
                {
                    return;
                }

                descriptionToValueDictionary.Add("entrance", RemoteType.Entrance);
                descriptionToValueDictionary.Add("asc", RemoteType.Asc);
                descriptionToValueDictionary.Add("asht", RemoteType.Asht);
                descriptionToValueDictionary.Add("extern", RemoteType.Extern);
                descriptionToValueDictionary.Add("group", RemoteType.Group);
                descriptionToValueDictionary.Add("intern", RemoteType.Intern);
            }
        }

        public override RemoteType Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var description = reader.GetString();
            return !string.IsNullOrEmpty(description) && descriptionToValueDictionary.ContainsKey(description) ? 
                descriptionToValueDictionary[description] : RemoteType.Intern;
        }

        public override void Write(
           Utf8JsonWriter writer,
           RemoteType value,
           JsonSerializerOptions options) => throw new NotImplementedException();
    }
}
