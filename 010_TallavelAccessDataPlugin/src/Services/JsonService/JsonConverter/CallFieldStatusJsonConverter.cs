/*
 * Writes a CallFieldStatus as its enum name in upper case, so a member named Ringing becomes
 * "RINGING". Reading passes the raw token text to the ToEnum string extension, so case handling
 * and the result for unmatched text depend on that extension.
 */
using Tallavel.Access.DataPlugin.Entities.Video;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert den mit HTTP an den Client gesendeten Status wie idle, ringing, talking etc.
    /// </summary>
    [UsedImplicitly]
    internal class CallFieldStatusJsonConverter : JsonConverter<CallFieldStatus>
    {
        public override void WriteJson(JsonWriter writer, CallFieldStatus value, JsonSerializer serializer)
        {
            var output = string.Format("{0}", value).ToUpperInvariant();
            writer.WriteValue(output);
        }

        public override CallFieldStatus ReadJson(JsonReader reader, System.Type objectType, CallFieldStatus existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var v = reader.Value.ToString();
            return v.ToEnum<CallFieldStatus>();
        }
    }
}
