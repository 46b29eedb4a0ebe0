namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Generic so that one payload class serves every value type of statepointValue.
    /// </summary>
    internal class StatePointSetPayload<T>
    {
        public string InquirerEntityId
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: statepointAddress
        /// </summary>
        [JsonPropertyName("statepointAddress")]
        public string StatePointAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: statepointValue
        /// </summary>
        [JsonPropertyName("statepointValue")]
        public T StatePointValue
        {
            get;
            set;
        }
    }
}
