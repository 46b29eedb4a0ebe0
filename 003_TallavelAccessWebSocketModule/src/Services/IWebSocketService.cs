/*
 * Declares the base every feature service shares, exposing its ClientInfo, and the factory that
 * builds each feature service from a ClientInfo and a WebSocketConnection. The factory's eleven
 * create methods match one to one the eleven service getters of IWebSocketUserAgent.
 */
namespace Tallavel.Access.WebSocketModule.Services
{
    using ConnectionService;

    using Common;
    using DoNotDisturbService;
    using DoormaticService;
    using ImageMemoryService;
    using IoService;
    using RedirectionService;
    using TelephonyService;
    using VCardService;
    using VideoService;
    using VoiceMailRecordsService;
    using CallDetailRecordsService;

    /// <summary>
    /// The table, state-point, connection, telephony and file service interfaces all derive from
    /// this, so ClientInfo is reachable from any of them.
    /// </summary>
    public interface ICommonService
    {
        ClientInfo ClientInfo
        {
            get;
        }
    }

    /// <summary>
    /// Must be internal, because WebSocketConnection is internal and appears in every method
    /// signature; a public interface could not expose it.
    /// </summary>
    internal interface IWebSocketServicesFactory
    {
        /// <summary>
        /// Each create method takes the same pair of arguments and returns the service interface
        /// for one area.
        /// </summary>
        IConnectionService CreateConnectionService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IDoNotDisturbService CreateDoNotDisturbService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IDoormaticService CreateDoormaticService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IImageMemoryService CreateImageMemoryService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IIoService CreateIoService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IRedirectionService CreateRedirectionService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        ITelephonyService CreateTelephonyService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IVCardService CreateVCardService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IVideoService CreateVideoService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        IVoiceMailRecordsService CreateVoiceMailRecordsService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);

        ICallDetailRecordsService CreateCallDetailRecordsService(
            ClientInfo clientInfo,
            Scaffolding.WebSocketConnection webSocketConnection);
    }
}
