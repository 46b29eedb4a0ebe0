/*
 * Creates what one connection needs: the WebSocketConnection for a user agent id, the envelope,
 * serialization and message services, and a Watson client socket built either from server IP, port
 * and SSL flag or from one access URI.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding
{
    using System;

    using Services.EnvelopeService;
    using Services.SerializationService;
    using Services.WebSocketMessageService;

    using WebSocket;

    internal interface IScaffoldingFactory
    {
        WebSocketConnection CreateWebSocketConnection(string webSocketUserAgentId);

        IEnvelopeService CreateEnvelopeService();

        ISerializationService CreateSerializationService();

        IWebSocketMessageService CreateWebSocketMessageService();

        IClientWebSocket CreateWatsonWebSocketClient(
            string serverIp,
            int serverPort,
            bool useSsl);

        IClientWebSocket CreateWatsonWebSocketClient(Uri accessUri);
    }
}
