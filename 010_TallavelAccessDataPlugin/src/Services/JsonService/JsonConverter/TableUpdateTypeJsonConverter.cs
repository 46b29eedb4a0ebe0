/*
 * Converts TableUpdateType to and from upper-case event names through one static dictionary.
 * Reading does a forward lookup and writing searches by value. Any unmapped input reads as
 * Unknown.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    [UsedImplicitly]
    public class TableUpdateTypeJsonConverter : JsonConverter<TableUpdateType>
    {

        /// <summary>
        /// Keys are the member names joined and upper-cased. Unknown has no entry, which the
        /// fallbacks in both methods rely on.
        /// </summary>
        private static readonly Dictionary<string, TableUpdateType> enumMapping =
            new Dictionary<string, TableUpdateType>
            {
                {  "TABLERECORDADDED", TableUpdateType.TableRecordAdded},
                {  "TABLERECORDDELETED", TableUpdateType.TableRecordDeleted},
                {  "TABLERECORDUPDATED", TableUpdateType.TableRecordUpdated},
                {  "TABLECREATED", TableUpdateType.TableCreated}
            };


        public override void WriteJson(JsonWriter writer, TableUpdateType value, JsonSerializer serializer)
        {
            // Unknown, or any other unmapped value, yields the default pair whose Key is null, so
            // a JSON null is written.
            var key = enumMapping.FirstOrDefault(x => x.Value.Equals(value)).Key;
            writer.WriteValue(key);
        }

        public override TableUpdateType ReadJson(JsonReader reader, System.Type objectType, TableUpdateType existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A null token becomes the empty string. Lookups are case-sensitive, so "TableCreated"
            // also reads as Unknown.
            var key = reader.Value?.ToString() ?? string.Empty;
            if (enumMapping.ContainsKey(key))
            {
                return enumMapping[key];
            }

            return TableUpdateType.Unknown;
        }
    }
}
