using Newtonsoft.Json;

namespace Tallavel.Access.DataPlugin.AccessMessages
{
    /// <summary>
    /// The generic envelope for all serializations
    /// </summary>
    /// <typeparam name="T">
    /// Meta
    /// </typeparam>
    internal class GenericEnvelope<T, TD>
        where T : MetaContent
    {
        /// <summary>
        /// T must be a MetaContent, so every envelope carries a session and a command. "meta" must
        /// be present on read.
        /// </summary>
        [JsonProperty(PropertyName = "meta", Required = Required.Always)]
        public T Meta { get; set; }

        [JsonProperty(PropertyName = "data")]
        public TD Data { get; set; }
    }
}
