/*
 * Maps ServerContactType to and from the server's type codes. Several codes collapse to one
 * member, and three members are written as special codes instead of their names. Reading checks
 * the fixed keys in order and only then falls back to the ToEnumWithDefault extension, with Intern
 * as the default. The key fields are static and not readonly, so both directions share the same
 * process-wide values.
 */
using Tallavel.Access.DataPlugin.Entities.Record;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert den Kontakttypen gesendet über HTTP resultierend in z.B. extern, intern client
    /// </summary>
    [UsedImplicitly]
    internal class ContactTypeJsonConverter : JsonConverter<ServerContactType>
    {
        //Dodgy Hack for contactType client, because of country specific oddities
        private static string gatewayTypeKey = "pabxgw";
        /// <summary>
        /// Address-book entries read as Extern, the same as the gateway code, the empty string and
        /// "extern".
        /// </summary>
        private static string addressbookTypeKey = "addrbook";
        private static string externTypeKey = "extern";
        /// <summary>
        /// Written for Concierge and read back as Concierge.
        /// </summary>
        private static string ascTypeKey = "asc";
        /// <summary>
        /// Written for Client and read back as Client.
        /// </summary>
        private static string ashtTypeKey = "asht";

        public override void WriteJson(JsonWriter writer, ServerContactType value, JsonSerializer serializer)
        {
            var newValue = string.Format("{0}", value).ToLowerInvariant();

            if (value == ServerContactType.Extern)
            {
                // Extern is written as the empty string, which the read side maps back to Extern.
                newValue = "";
            }
            else if (value == ServerContactType.Client)
            {
                newValue = ashtTypeKey ?? "";
            }
            else if (value == ServerContactType.Concierge)
            {
                newValue = ascTypeKey ?? "";
            }

            writer.WriteValue(newValue);
        }

        public override ServerContactType ReadJson(JsonReader reader, System.Type objectType, ServerContactType existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var enumValue = reader.Value.ToString();
            // All comparisons below use string.Equals, which is ordinal and case-sensitive, so
            // "PABXGW" misses every key.
            if (enumValue.Equals(gatewayTypeKey))
            {
                return ServerContactType.Extern;
            }

            if (enumValue.Equals(addressbookTypeKey) ||
                enumValue.Equals(string.Empty) ||
                enumValue.Equals(externTypeKey))
            {
                return ServerContactType.Extern;
            }

            // The literal "client" reads as Concierge, not Client. Client itself is written and
            // read as the asht key.
            if (enumValue.Equals(ascTypeKey) || enumValue.Equals("client"))
            {
                return ServerContactType.Concierge;
            }

            if (enumValue.Equals(ashtTypeKey))
            {
                return ServerContactType.Client;
            }

            // Remaining text reaches the extension, for example "intern", which WriteJson produces
            // for Intern.
            return enumValue.ToEnumWithDefault<ServerContactType>(ServerContactType.Intern);
        }
    }
}
