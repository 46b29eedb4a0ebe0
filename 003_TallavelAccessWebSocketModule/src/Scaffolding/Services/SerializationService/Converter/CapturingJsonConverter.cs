/*
 * Deserializes a T by first capturing the whole JSON value as text and then deserializing that
 * text again with the same options, minus this converter. A JsonException from that second pass is
 * wrapped in a JsonItemDeserializationException that carries the target type and the captured
 * JSON. Writing is not supported and throws.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class CapturingJsonConverter<T> : JsonConverter<T>
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // TryParseValue moves the reader past the entire value, which a converter must do
            // before it returns.
            if (!JsonDocument.TryParseValue(ref reader, out var document))
            {
                throw new JsonException();
            }

            var json = document.ToJson();
            var clonedOptions = options.ShallowClone();

            // ShallowClone has already copied every converter, so the list is cleared and filled
            // again with a filter.
            clonedOptions.Converters.Clear();
            // Leaving out converters of this runtime type keeps Deserialize<T> from choosing this
            // converter again and recursing without end.
            var converters = options.Converters.Where(c => c.GetType() != GetType());
            foreach (var converter in converters)
            {
                clonedOptions.Converters.Add(converter);
            }

            try
            {
                return JsonSerializer.Deserialize<T>(json, clonedOptions);
            }
            catch (JsonException e)
            {
                throw new JsonItemDeserializationException(typeof(T), json, e);
            }
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => 
            throw new InvalidOperationException();
    }
}
