namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// One entry of a StatePointList filter, serialized as spttype, sptname and exclude. A null
    /// Name is left out, so the filter then takes every point of the type.
    /// </summary>
    internal class FilterItem
    {
        [JsonPropertyName("spttype")]
        public StatePointType FilterType { get; set; }

        [JsonPropertyName("sptname")]
        public string Name { get; set; }

        [JsonPropertyName("exclude")]
        public bool Exclude { get; set; }
    }
}
