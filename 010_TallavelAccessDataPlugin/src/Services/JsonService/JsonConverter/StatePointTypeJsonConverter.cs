/*
 * Writes StatePointType as its upper-case enum name. Reading passes the token text through ToEnum,
 * and a JSON null is handled before the extension is reached.
 */
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.StatePoint;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert den mit HTTP an den Client gesendeten Status der StatePoints wie presence, state, number
    /// </summary>
    [UsedImplicitly]
    internal class StatePointTypeJsonConverter : JsonConverter<StatePointType>
    {
        public override void WriteJson(JsonWriter writer, StatePointType value, JsonSerializer serializer)
        {
            var output = string.Format("{0}", value).ToUpperInvariant();
            writer.WriteValue(output);
        }

        public override StatePointType ReadJson(JsonReader reader, System.Type objectType, StatePointType existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // A null token carries a null Value, so this check returns Presence instead of calling
            // ToString on null. The reader check covers a direct call made without a reader.
            if (reader == null || reader.Value == null)
            {
                return StatePointType.Presence;
            }

            string v = reader.Value.ToString();
            return v.ToEnum<StatePointType>();
        }
    }
}
