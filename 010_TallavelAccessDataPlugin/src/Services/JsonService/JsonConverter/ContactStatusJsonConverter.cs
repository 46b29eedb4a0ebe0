/*
 * Writes ServerContactStatus as its enum name exactly as declared, with no change of case, unlike
 * the camera and call-field converters. Reading passes the token text to ToEnumWithDefault with
 * Offline as the default, so a written value reads back only if that extension accepts the
 * declared casing.
 */
using Tallavel.Access.DataPlugin.Entities.Record;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert den mit HTTP an den Client gesendeten Status des Kontakts wie talking, online, calling etc.
    /// </summary>
    [UsedImplicitly]
    internal class ContactStatusJsonConverter : JsonConverter<ServerContactStatus>
    {
        public override void WriteJson(JsonWriter writer, ServerContactStatus value, JsonSerializer serializer)
        {
            var newValue = string.Format("{0}", value);
            writer.WriteValue(newValue);
        }

        public override ServerContactStatus ReadJson(JsonReader reader, System.Type objectType, ServerContactStatus existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var enumValue = reader.Value.ToString();
            return enumValue.ToEnumWithDefault<ServerContactStatus>(ServerContactStatus.Offline);
        }
    }
}
