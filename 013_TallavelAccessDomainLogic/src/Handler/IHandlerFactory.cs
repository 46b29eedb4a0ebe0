/*
 * Declares one factory method per handler, and each method takes only the server links its handler
 * is built with. The session and call handlers take both the web socket and the SIP user agent,
 * audio replay, settings and window state take none, and every other handler takes only the web
 * socket agent.
 */
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;
using Tallavel.Access.WebSocketModule;
using Tallavel.SIP.Client;

namespace Tallavel.Access.DomainLogic.Handler;

/// <summary>
/// Creates the handlers; the kernel implements it (ToFactory). The user agents passed in reach
/// the handlers' constructors, so every handler of a session talks to the same server link.
/// </summary>
public interface IHandlerFactory
{
    /// <summary>
    /// The session handler takes both agents because its log-on runs through the web socket
    /// connection and then the SIP register.
    /// </summary>
    IAccessSessionHandler CreateAccessSessionHandler(IWebSocketUserAgent webSocketUserAgent, ISipUserAgent sipUserAgent);

    /// <summary>
    /// Takes no user agent, so the handler it returns gets no server link from this factory.
    /// </summary>
    IAudioReplayHandler CreateAudioReplayHandler();

    IAutomationHandler CreateAutomationHandler(IWebSocketUserAgent webSocketUserAgent);

    IAwayHandler CreateAwayHandler(IWebSocketUserAgent webSocketUserAgent);

    ICallDetailRecordHandler CreateCallDetailRecordHandler(IWebSocketUserAgent webSocketUserAgent);

    /// <summary>
    /// Besides the web socket agent, calls get the SIP user agent, which is the same one the
    /// session handler registers when both come from one session.
    /// </summary>
    ICallHandler CreateCallHandler(IWebSocketUserAgent webSocketUserAgent, ISipUserAgent sipUserAgent);

    ICallReroutingHandler CreateCallReroutingHandler(IWebSocketUserAgent webSocketUserAgent);

    ICameraHandler CreateCameraHandler(IWebSocketUserAgent webSocketUserAgent);

    IDoorFunctionHandler CreateDoorFunctionHandler(IWebSocketUserAgent webSocketUserAgent);

    IImageMemoryHandler CreateImageMemoryHandler(IWebSocketUserAgent webSocketUserAgent);

    IPortersFunctionHandler CreatePortersFunctionHandler(IWebSocketUserAgent webSocketUserAgent);

    IStreamHandler CreateStreamHandler(IWebSocketUserAgent webSocketUserAgent);

    IVCardHandler CreateVCardHandler(IWebSocketUserAgent webSocketUserAgent);

    IVoiceMailRecordHandler CreateVoiceMailRecordHandler(IWebSocketUserAgent webSocketUserAgent);

    /// <summary>
    /// Takes no user agent. The settings live in local files, not on the server.
    /// </summary>
    ISettingsHandler CreateSettingsHandler();

    /// <summary>
    /// Takes no user agent, like CreateAudioReplayHandler and CreateSettingsHandler.
    /// </summary>
    IWindowStateHandler CreateWindowStateHandler();
}
