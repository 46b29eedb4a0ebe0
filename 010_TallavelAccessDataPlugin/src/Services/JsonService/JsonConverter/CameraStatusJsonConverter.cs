/*
 * Writes ServerCameraStatus as its lower-case enum name. Reading goes back through
 * ToEnumWithDefault, with Blocked passed as the default.
 */
using Tallavel.Access.DataPlugin.Entities.Video;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert den mit HTTP an den Client gesendeten Status der Kameras wie blocked, active etc.
    /// </summary>
    [UsedImplicitly]
    internal class CameraStatusJsonConverter : JsonConverter<ServerCameraStatus>
    {
        public override void WriteJson(JsonWriter writer, ServerCameraStatus value, JsonSerializer serializer)
        {
            var output = string.Format("{0}", value).ToLowerInvariant();
            writer.WriteValue(output);
        }

        public override ServerCameraStatus ReadJson(JsonReader reader, System.Type objectType, ServerCameraStatus existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var v = reader.Value.ToString();
            // Empty text returns Blocked here without calling the extension. The same default is
            // passed for all other text, so empty and unknown input end the same way whenever the
            // extension falls back.
            if (string.IsNullOrEmpty(v))
            {
                return ServerCameraStatus.Blocked;
            }

            return v.ToEnumWithDefault(ServerCameraStatus.Blocked);
        }
    }
}
