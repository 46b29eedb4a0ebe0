/*
 * One state point filter entry, serialized with the short keys "spttype", "sptname" and "exclude".
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Entities.StatePoint;

namespace Tallavel.Access.DataPlugin.AccessMessages
{
    internal class FilterItem
    {
        [JsonProperty(PropertyName = "spttype")]
        public StatePointType FilterType { get; set; }

        [JsonProperty("sptname")]
        public string Name { get; set; }

        [JsonProperty("exclude")]
        public bool Exclude { get; set; }
    }
}
