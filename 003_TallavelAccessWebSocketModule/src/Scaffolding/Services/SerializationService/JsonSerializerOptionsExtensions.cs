/*
 * Makes a new JsonSerializerOptions that copies a fixed set of settings and reuses the same
 * converter instances. A new instance is needed because options that have already been used by the
 * serializer cannot be changed, while the copy's Converters list can be edited. Settings not
 * listed here, such as NumberHandling or ReferenceHandler, stay at their defaults.
 */
using System.Text.Json;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService
{
    public static class JsonSerializerOptionsExtensions
    {
        public static JsonSerializerOptions ShallowClone(this JsonSerializerOptions options)
        {
            var result =  new JsonSerializerOptions()
            {
                AllowTrailingCommas = options.AllowTrailingCommas,
                DefaultBufferSize = options.DefaultBufferSize,
                Encoder = options.Encoder,
                DictionaryKeyPolicy = options.DictionaryKeyPolicy,
                DefaultIgnoreCondition = options.DefaultIgnoreCondition,
                IgnoreReadOnlyProperties = options.IgnoreReadOnlyProperties,
                MaxDepth = options.MaxDepth,
                PropertyNamingPolicy = options.PropertyNamingPolicy,
                PropertyNameCaseInsensitive = options.PropertyNameCaseInsensitive,
                ReadCommentHandling = options.ReadCommentHandling,
                WriteIndented = options.WriteIndented
            };

            // Converters are added by reference, so the original and the copy share the same
            // converter objects.
            foreach (var converter in options.Converters)
            {
                result.Converters.Add(converter);
            }

            return result;
        }
    }
}
