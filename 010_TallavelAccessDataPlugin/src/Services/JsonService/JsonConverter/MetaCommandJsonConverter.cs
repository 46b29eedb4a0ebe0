/*
 * Converts MetaCommand between enum names that use a double underscore and wire text that uses a
 * dot. For a member named Door__Open, writing gives "DOOR.OPEN". Reading that text turns the dot
 * back into "__" and hands "DOOR__OPEN" to ToEnum, so matching the mixed-case member depends on
 * how that extension treats case.
 */
using Tallavel.Access.DataPlugin.AccessMessages;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert den mit HTTP an den Client gesendeten MetaCommand.
    /// </summary>
    [UsedImplicitly]
    internal class MetaCommandJsonConverter : JsonConverter<MetaCommand>
    {
        public override void WriteJson(JsonWriter writer, MetaCommand value, JsonSerializer serializer)
        {
            var v = value.ToString().ToUpperInvariant();
            if (v.Contains("__"))
            {
                v = v.Replace("__", ".");
            }

            writer.WriteValue(v);
        }

        public override MetaCommand ReadJson(JsonReader reader, System.Type objectType, MetaCommand existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var v = reader.Value.ToString();
            if (v.Contains("."))
            {
                v = v.Replace(".", "__");
            }

            return v.ToEnum<MetaCommand>();
        }
    }
}
