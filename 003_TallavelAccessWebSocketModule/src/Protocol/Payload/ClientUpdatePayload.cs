namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// A pushed change of one item: a state point (Address is its address, "type" its kind) or a
    /// camera of the camera list. The non-generic class lets the kind be read before the value type
    /// is known.
    /// </summary>
    internal class ClientUpdatePayload
    {
        public SubscriptionTargets Target { get; set; }

        [JsonPropertyName("type")]
        public StatePointType StatePointType { get; set; }

        public string Address { get; set; }
    }

    internal class ClientUpdatePayload<T> : ClientUpdatePayload
    {
        public T Value { get; set; }
    }
}
