namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    /// <summary>
    /// A pushed removal: the item Address of the subscription Target is gone, for example a camera
    /// of the camera list.
    /// </summary>
    internal class ClientDeletedPayload
    {
        public SubscriptionTargets Target { get; set; }

        public string Address { get; set; }
    }
}
