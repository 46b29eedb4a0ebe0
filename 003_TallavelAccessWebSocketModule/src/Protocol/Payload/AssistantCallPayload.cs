namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    /// <summary>
    /// Asks the server to let the CTI phone DeviceEntityId call Target.
    /// </summary>
    internal class AssistantCallPayload
    {
        public string DeviceEntityId { get; set; }

        public string Target { get; set; }
    }
}
