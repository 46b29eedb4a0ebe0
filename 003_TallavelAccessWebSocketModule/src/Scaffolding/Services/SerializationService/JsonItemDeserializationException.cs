/*
 * Carries the failed item's type and its JSON text along with the JsonException that caused the
 * failure. The message uses the short type name, as in "Deserialization of Foo JSON item failed".
 */
using System;
using System.Text.Json;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService
{
    public class JsonItemDeserializationException : Exception
    {
        public JsonItemDeserializationException(Type itemType, string json, JsonException jsonException) : 
            base($"Deserialization of {itemType.Name} JSON item failed", jsonException)
        {
            ItemType = itemType;
            Json = json;
        }

        public Type ItemType { get; }

        public string Json { get; }

        public JsonException JsonException => InnerException as JsonException;
    }
}
