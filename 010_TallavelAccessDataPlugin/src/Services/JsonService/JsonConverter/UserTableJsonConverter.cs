/*
 * Writes a UserTable as its enum name with a lower-case first letter, so a member named Contacts
 * becomes "contacts". Reading passes the token text to ToEnumWithDefault, with Unknown as the
 * default.
 */
using System.Linq;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    [UsedImplicitly]
    public class UserTableJsonConverter : JsonConverter<UserTable>
    {
        public override void WriteJson(JsonWriter writer, UserTable value, JsonSerializer serializer)
        {
            var v = value.ToString();
            v = v.Replace(v.First(), char.ToLowerInvariant(v.First()));
            writer.WriteValue(v);
        }

        public override UserTable ReadJson(JsonReader reader, System.Type objectType, UserTable existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return reader.Value.ToString().ToEnumWithDefault(UserTable.Unknown);
        }
    }
}
