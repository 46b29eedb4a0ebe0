/*
 * Converts JSON over Newtonsoft.Json: serializes and deserializes strings, and turns a JToken into
 * a typed object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tallavel.Access.DataPlugin.Services.JsonService
{
    internal interface IJsonService
    {
        string Serialize<T>(T data);
        T Deserialize<T>(string json);
        T ToObject<T>(JToken token);
    }
}
