using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter;
using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService
{
    internal class SerializationService : LoggerBase, ISerializationService
    {
        private readonly JsonSerializerOptions serializerOptions_;

        public SerializationService(ILogger logger) : base(logger)
        {
            serializerOptions_ = new JsonSerializerOptions()
            {
                Encoder = JavaScriptEncoder.Create(new TextEncoderSettings(UnicodeRanges.All)),
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                // Do not seralize null values ..
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };

            serializerOptions_.Converters.Add(new GuidJsonConverter());
        }

        public string Serialize(object item)
        {
            if (item == null)
            {
                // Null is rejected here rather than serialized as the JSON literal "null".
                throw new ArgumentNullException();
            }

            return JsonSerializer.Serialize(item, serializerOptions_);
        }

        public T Deserialize<T>(string serializedItem)
        {
            if (string.IsNullOrEmpty(serializedItem))
            {
                return default;
            }

            var result = JsonSerializer.Deserialize<T>(serializedItem, serializerOptions_);
            if (result == null)
            {
                Logger.Warn("Deserialization failed '{0}'", serializedItem);
            }

            return result;
        }

        public T DeserializeType<T>(string serializedItem)
        {
            if (string.IsNullOrEmpty(serializedItem))
            {
                return default;
            }

            // This overload works with a runtime Type and casts the result. Otherwise it behaves
            // like Deserialize<T>.
            var result = (T) JsonSerializer.Deserialize(serializedItem, typeof(T), serializerOptions_);
            if (result == null)
            {
                Logger.Warn("Deserialization failed '{0}'", serializedItem);
            }

            return result;
        }

        public T Deserialize<T>(string serializedItem, string property)
        {
            // This overload does not check for empty input, so JsonDocument.Parse throws on null
            // or empty text.
            using var document = JsonDocument.Parse(serializedItem);

            // GetProperty matches names exactly and is case-sensitive. A missing property throws
            // KeyNotFoundException.
            var element = document.RootElement.GetProperty(property);
            return ToObject<T>(element);
        }

        public T Deserialize<T>(string serializedItem, string[] property)
        {
            using var document = JsonDocument.Parse(serializedItem);

            // Walks the names in order: ["a","b"] on {"a":{"b":5}} ends at the element 5. An empty
            // array leaves the root element.
            var element = property.Aggregate(document.RootElement, (current, s) => current.GetProperty(s));
            return ToObject<T>(element);
        }

        private T ToObject<T>(JsonElement element)
        {
            // The raw text is copied out while the document is still alive, since a JsonElement
            // depends on its document, which is disposed when the caller returns.
            var json = element.GetRawText();

            return JsonSerializer.Deserialize<T>(json, serializerOptions_);
        }
    }
}
