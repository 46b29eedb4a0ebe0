/*
 * Translates CallDetailStatus values to and from fixed short string codes using one static
 * dictionary. Reading looks the token text up as a key, and writing searches the entries for the
 * one whose value matches.
 */
using Tallavel.Access.DataPlugin.Entities.Record;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using Newtonsoft.Json;

    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Converts the Call detail status.
    /// </summary>
    public class CallDetailStatusJsonConverter : JsonConverter<CallDetailStatus>
    {
        public override void WriteJson(JsonWriter writer, CallDetailStatus value, JsonSerializer serializer)
        {
            // The reverse lookup scans the entries. A value with no entry, such as Unknown, yields
            // the default pair whose Key is null, so a JSON null is written.
            var key = statusMapping.FirstOrDefault(x => x.Value.Equals(value)).Key;
            writer.WriteValue(key);
        }

        public override CallDetailStatus ReadJson(JsonReader reader, System.Type objectType, CallDetailStatus existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null becomes the empty string, which is no key, so it reads as Unknown. Keys
            // match case-sensitively, so "in_ok" also reads as Unknown.
            var v = reader.Value?.ToString() ?? string.Empty;
            if (statusMapping.ContainsKey(v))
            {
                return statusMapping[v];
            }
            return CallDetailStatus.Unknown;
        }

        /// <summary>
        /// The status mapping
        /// </summary>
        private static readonly Dictionary<string, CallDetailStatus> statusMapping = new Dictionary<string, CallDetailStatus>
        {
            { "IN_OK", CallDetailStatus.IncomingSuccess },
            { "IN_FAIL", CallDetailStatus.IncomingFailed },
            { "OUT_OK", CallDetailStatus.OutgoingSuccess },
            { "OUT_FAIL", CallDetailStatus.OutgoingFail },
        };
    }
}
