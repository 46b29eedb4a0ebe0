/*
 * Payload of a ClientClose message, carrying only an ID string.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class ClientClosePayload
    {
        public string ID { get; set; }
    }
}
