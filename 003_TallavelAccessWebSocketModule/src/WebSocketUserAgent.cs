/*
 * Builds one client agent. It generates a short id, creates a WebSocket connection for that id,
 * then asks the services factory for each service and passes every one the same ClientInfo and the
 * same connection. The services are exposed as read-only properties, and the connection is kept in
 * a private field, so all services talk to the server through that single connection.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Services;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.ConnectionService;
using Tallavel.Access.WebSocketModule.Services.DoNotDisturbService;
using Tallavel.Access.WebSocketModule.Services.DoormaticService;
using Tallavel.Access.WebSocketModule.Services.ImageMemoryService;
using Tallavel.Access.WebSocketModule.Services.IoService;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;
using Tallavel.Access.WebSocketModule.Services.VCardService;
using Tallavel.Access.WebSocketModule.Services.VideoService;
using Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService;
using Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService;
using Tallavel.Basics.Miscellaneous;

namespace Tallavel.Access.WebSocketModule
{
    internal class WebSocketUserAgent : LoggerBase, IWebSocketUserAgent
    {
        /// <summary>
        /// Created once in the constructor and shared by every service below.
        /// </summary>
        private readonly WebSocketConnection webSocketConnection_;

        public WebSocketUserAgent(
            ILogger logger,
            IScaffoldingFactory scaffoldingFactory,
            IWebSocketServicesFactory webSocketServicesFactory) : base(logger)
        {
            // Set before logging and before ClientInfo is built, since both use it.
            Id = MiscellaneousHelper.GenerateShortId();
            Logger.Info("Creating new WebSocketUserAgent with id '{0}'", Id);

            // One ClientInfo instance is shared, so every service sees the same identity and
            // session values.
            var clientInfo = new ClientInfo(Id);
            // The connection must exist before any service is created, because each factory call
            // receives it.
            webSocketConnection_ = scaffoldingFactory.CreateWebSocketConnection(clientInfo.Id);
            DoormaticService = webSocketServicesFactory.CreateDoormaticService(clientInfo, webSocketConnection_);
            ImageMemoryService = webSocketServicesFactory.CreateImageMemoryService(clientInfo, webSocketConnection_);
            IoService = webSocketServicesFactory.CreateIoService(clientInfo, webSocketConnection_);
            RedirectionService = webSocketServicesFactory.CreateRedirectionService(clientInfo, webSocketConnection_);
            ConnectionServiceService = webSocketServicesFactory.CreateConnectionService(clientInfo,webSocketConnection_);
            TelephonyService = webSocketServicesFactory.CreateTelephonyService(clientInfo,webSocketConnection_);
            VCardService = webSocketServicesFactory.CreateVCardService(clientInfo,webSocketConnection_);
            VideoService = webSocketServicesFactory.CreateVideoService(clientInfo, webSocketConnection_);
            DoNotDisturbService = webSocketServicesFactory.CreateDoNotDisturbService(clientInfo, webSocketConnection_);
            VoiceMailRecordsService = webSocketServicesFactory.CreateVoiceMailRecordsService(clientInfo, webSocketConnection_);
            CallDetailRecordsService = webSocketServicesFactory.CreateCallDetailRecordsService(clientInfo, webSocketConnection_);

        }


        /// <summary>
        /// The generated short id, also passed to ClientInfo and to the connection factory.
        /// </summary>
        public String Id { get; }

        public IConnectionService ConnectionServiceService { get; }

        public IDoNotDisturbService DoNotDisturbService { get; }
        
        public IDoormaticService DoormaticService { get; }

        public IImageMemoryService ImageMemoryService { get; }

        public IIoService IoService { get; }

        public IRedirectionService RedirectionService { get; }

        public ITelephonyService TelephonyService { get; }

        public IVCardService VCardService { get; }

        public IVideoService VideoService { get; }
        
        public IVoiceMailRecordsService VoiceMailRecordsService { get; }

        public ICallDetailRecordsService CallDetailRecordsService { get; }
    }
}
