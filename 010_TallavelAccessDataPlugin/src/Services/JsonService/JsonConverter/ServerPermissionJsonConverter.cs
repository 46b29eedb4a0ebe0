/*
 * Converts ServerPermission to and from the short codes "r", "w" and "rw". Both directions check
 * the three members explicitly rather than using enum names.
 */
using Tallavel.Access.DataPlugin.Entities;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Converts the current state of the feature.
    /// </summary>
    [UsedImplicitly]
    public class ServerPermissionJsonConverter : JsonConverter<ServerPermission>
    {
        public override void WriteJson(JsonWriter writer, ServerPermission value, JsonSerializer serializer)
        {
            // Any value other than the three handled members matches no case, so nothing at all is
            // written for it.
            switch (value)
            {
                case ServerPermission.Read:
                    writer.WriteValue("r");
                    break;
                case ServerPermission.Write:
                    writer.WriteValue("w");
                    break;
                case ServerPermission.ReadWrite:
                    writer.WriteValue("rw");
                    break;
            }
        }

        public override ServerPermission ReadJson(JsonReader reader, System.Type objectType, ServerPermission existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {

            var value = reader.Value.ToString();

            // Matching is exact and case-sensitive. "R", "wr", "" or any other text falls to the
            // Read default, so reading never returns anything outside the three members.
            switch (value)
            {
                case "r":
                    return ServerPermission.Read;
                case "w":
                    return ServerPermission.Write;
                case "rw":
                    return ServerPermission.ReadWrite;

                default:
                    return ServerPermission.Read;
            }
        }
    }
}
