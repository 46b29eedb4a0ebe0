/*
 * Writes SubscriptionTarget as its enum name in upper case. Reading passes the token text to the
 * ToEnum extension, so whether the upper-case form reads back to the same member depends on how
 * that extension treats case.
 */
using Tallavel.Access.DataPlugin.Services.SubscriptionService;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Converts the SubscriptionTarget field.
    /// </summary>
    [UsedImplicitly]
    internal class SubscriptionTargetConverter : JsonConverter<SubscriptionTarget>
    {
        public override void WriteJson(JsonWriter writer, SubscriptionTarget value, JsonSerializer serializer)
        {
            var output = string.Format("{0}", value).ToUpperInvariant();

            writer.WriteValue(output);
        }

        public override SubscriptionTarget ReadJson(JsonReader reader, System.Type objectType, SubscriptionTarget existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var v = reader.Value.ToString();
            return v.ToEnum<SubscriptionTarget>();
        }
    }
}
