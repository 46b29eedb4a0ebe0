/*
 * Common fields of a state point, read from "address", "label", "type" and "rights", plus a local
 * SystemId.
 */
using Newtonsoft.Json;

namespace Tallavel.Access.DataPlugin.Entities.StatePoint
{
    public class StatePointBaseDto
    {
        [JsonProperty("address")]
        public string Address { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("type")]
        public StatePointType StatePointType { get; set; }

        [JsonIgnore]
        public int SystemId { get; set; }

        [JsonProperty("rights")]
        public ServerPermission Permission { get; set; }

        [JsonIgnore]
        public string Entity  
        {
            get
            {
                // Returns the second slash-separated segment: "a/b/c" gives "b", "/x" gives "x",
                // and an address without a slash gives an empty string.
                if (string.IsNullOrEmpty(this.Address) || !this.Address.Contains("/"))
                {
                    return string.Empty;
                }

                return this.Address.Split('/')[1];
            }
        }

        /// <summary>
        /// Combines SystemId with the full address.
        /// </summary>
        [JsonIgnore]
        public string Key => $"{this.SystemId}_{this.Address}";
    }
}
