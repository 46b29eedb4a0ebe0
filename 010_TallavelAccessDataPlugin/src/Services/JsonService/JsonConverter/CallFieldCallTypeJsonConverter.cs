/*
 * Reads CallFieldCallType from lower-case string codes through a static dictionary and cannot
 * write it. Any text not found in the mapping falls back to InternalCall.
 */
using Tallavel.Access.DataPlugin.Entities.Video;

using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using Newtonsoft.Json;

    using System.Collections.Generic;

    /// <summary>
    /// Converts the callfield status.
    /// </summary>
    [UsedImplicitly]
    public class CallFieldCallTypeJsonConverter : JsonConverter<CallFieldCallType>
    {
        public override void WriteJson(JsonWriter writer, CallFieldCallType value, JsonSerializer serializer)
        {
            // Every call throws, so a CallFieldCallType value cannot be written through this
            // converter.
            throw new System.NotSupportedException();
        }

        public override CallFieldCallType ReadJson(JsonReader reader, System.Type objectType, CallFieldCallType existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var v = reader.Value.ToString();
            // The lookup is case-sensitive: "DoorCall" misses and ends at the InternalCall
            // fallback below.
            if (callFieldMapping.ContainsKey(v))
            {
                return callFieldMapping[v];
            }
            // Unmatched text gets the same result as the explicit "" and "internalcall" entries,
            // so the caller cannot tell them apart.
            return CallFieldCallType.InternalCall;
        }

        /// <summary>
        /// The status mapping
        /// </summary>
        private static readonly Dictionary<string, CallFieldCallType> callFieldMapping = new Dictionary<string, CallFieldCallType>
        {
            { "storeycall", CallFieldCallType.StoreyCall },
            { "doorcall", CallFieldCallType.DoorCall },
            { "conciergecall", CallFieldCallType.ConciergeCall },
            { "externalcall", CallFieldCallType.ExternalCall },
            { "internalcall", CallFieldCallType.InternalCall },
            { "", CallFieldCallType.InternalCall },
        };
    }
}
