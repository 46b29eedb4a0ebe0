/*
 * Wraps a message whose meta and data fields are read into ExpandoObjects; reading fails when
 * "meta" is missing.
 */
using Newtonsoft.Json;
using System.Dynamic;

namespace Tallavel.Access.DataPlugin.AccessMessages
{
    public class DynamicEnvelope
    {
        [JsonProperty(PropertyName = "meta", Required = Required.Always)]
        public ExpandoObject Meta { get; set; }

        [JsonProperty(PropertyName = "data")]
        public ExpandoObject Data { get; set; }
    }
}
