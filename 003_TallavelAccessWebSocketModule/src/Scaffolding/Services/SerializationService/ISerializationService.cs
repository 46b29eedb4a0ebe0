/*
 * Turns objects into text and back, with overloads that deserialize one nested property or a path
 * of properties, plus a separate type-based form.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService
{
    internal interface ISerializationService
    {
        string Serialize(object item);
        T Deserialize<T>(string serializedItem);
        T Deserialize<T>(string serializedItem, string property);
        T Deserialize<T>(string serializedItem, string[] property);
        T DeserializeType<T>(string serializedItem);
    }
}
