/*
 * Registers the scaffolding implementations with Ninject: the WebSocket client and the envelope,
 * serialization and message services resolve to a new instance per request, while the file service
 * is shared as a singleton.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.FileService;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.WebSocketMessageService;
using Tallavel.Access.WebSocketModule.Scaffolding.WebSocket;

namespace Tallavel.Access.WebSocketModule.Scaffolding
{
    internal class ScaffoldingNInjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IClientWebSocket>().To<WatsonWebSocketClient>();
            Bind<IEnvelopeService>().To<EnvelopeService>();
            Bind<ISerializationService>().To<SerializationService>();
            Bind<IFileService>().To<FileServiceImplementation>().InSingletonScope();
            Bind<IWebSocketMessageService>().To<WebSocketMessageServiceImplementation>();
            // The factory interface gets a generated implementation from the factory extension,
            // which uses the given instance provider to resolve what each factory method creates.
            Bind<IScaffoldingFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}
