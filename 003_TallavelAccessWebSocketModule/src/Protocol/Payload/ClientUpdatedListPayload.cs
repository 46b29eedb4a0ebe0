namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    /// <summary>
    /// A pushed list that replaces the former one, such as the complete contact list or call field.
    /// </summary>
    internal class ClientUpdatedListPayload<T>
    {
        public SubscriptionTargets Target { get; set; }

        public T[] Value { get; set; }
    }
}
