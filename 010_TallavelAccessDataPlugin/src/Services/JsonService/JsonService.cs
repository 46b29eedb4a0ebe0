/*
 * Wraps one Newtonsoft serializer that is built once in the constructor and reused by Serialize,
 * Deserialize and ToObject, so every call uses the same settings and converters. Converters are
 * not listed by hand. The constructor finds every JsonConverter type in this assembly by
 * reflection and registers an instance of each, so adding a converter class to the assembly makes
 * it apply everywhere.
 */
using System;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Tallavel.Access.DataPlugin.Services.JsonService
{
    internal class JsonService : IJsonService
    {
        private readonly JsonSerializer jsonSerializer;

        public JsonService()
        {
            // Because default values are ignored, a property equal to its type default, such as
            // TimeSpan.Zero or an enum member valued 0, is left out of the output and never
            // reaches a converter's WriteJson.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            // Converters must be added to the settings before Create, because the serializer
            // copies its converter list from the settings when it is created.
            LoadJsonConverters(settings);

            jsonSerializer = JsonSerializer.Create(settings);
        }

        public string Serialize<T>(T data)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    // Disposing the JsonTextWriter first flushes it, so the text is complete when
                    // read. A StringWriter still returns its contents after being closed.
                    jsonSerializer.Serialize(jsonTextWriter, data);
                }

                return stringWriter.ToString();
            }
        }

        public T Deserialize<T>(string json)
        {
            using (var stringReader = new StringReader(json))
            {
                using (var jsonTextReader = new JsonTextReader(stringReader))
                {
                    // A null json string makes the StringReader constructor throw
                    // ArgumentNullException.
                    return jsonSerializer.Deserialize<T>(jsonTextReader);
                }
            }
        }


        public T ToObject<T>(JToken token)
        {
            // Passing the shared serializer applies the same converters and settings to a token
            // that has already been parsed.
            return token.ToObject<T>(jsonSerializer);
        }


        private void LoadJsonConverters(JsonSerializerSettings settings)
        {
            //Konverter müssen defaultmáßig hinzugefügt werden
            var converterTypes = GetType()
                                .Assembly
                                .GetTypes()
                                .Where(t => typeof(global::Newtonsoft.Json.JsonConverter).IsAssignableFrom(t))
                                .ToArray();
            // Each type found needs a public parameterless constructor for
            // Activator.CreateInstance. The converters shown here all get one implicitly.
            foreach (var converterType in converterTypes)
            {
                var converter = Activator.CreateInstance(converterType) as global::Newtonsoft.Json.JsonConverter;
                settings.Converters.Add(converter);
            }
        }
    }
}
