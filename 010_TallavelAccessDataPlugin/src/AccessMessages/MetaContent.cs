/*
 * Holds the meta part of each message: session, command, language, status and a per-message guid.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace Tallavel.Access.DataPlugin.AccessMessages
{
    public class MetaContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetaContent" /> class.
        /// </summary>
        public MetaContent()
        {
            // Each instance gets a fresh guid; deserialization overwrites it when the payload has
            // "guid".
            this.Guid = System.Guid.NewGuid().ToString();
        }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; } = "en";

        /// <summary>
        /// Required.Always makes deserialization throw if "session" is absent or null; "command"
        /// follows the same rule.
        /// </summary>
        [JsonProperty(PropertyName = "session", Required = Required.Always)]
        public string Session { get; set; }

        [JsonProperty(PropertyName = "guid")]
        public string Guid { get; set; }

        [JsonProperty(PropertyName = "status")]
        public HttpStatusCode Status { get; set; }

        [JsonProperty(PropertyName = "command", Required = Required.Always)]
        public MetaCommand Command { get; set; }
    }
}
