/*
 * Registers each service interface with its implementation in the Ninject kernel and binds
 * IWebSocketServicesFactory as a generated factory. These bindings use Ninject's default transient
 * scope, so every resolution builds a new service instance. WebSocketUserAgent obtains its
 * services through the factory's Create methods and passes in the client info and the connection
 * they share.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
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

namespace Tallavel.Access.WebSocketModule.Services
{
    internal class ServicesNInjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IDoNotDisturbService>().To<DoNotDisturbServiceImplementation>();

            Bind<IDoormaticService>().To<DoormaticServiceImplementation>();

            Bind<IImageMemoryService>().To<ImageMemoryServiceImplementation>();
            
            Bind<IIoService>().To<IoServiceImplementation>();

            Bind<IRedirectionService>().To<RedirectionServiceImplementation>();

            Bind<IConnectionService>().To<ConnectionServiceImplementation>();

            Bind<ITelephonyService>().To<TelephonyServiceImplementation>();

            Bind<IVCardService>().To<VCardServiceImplementation>();

            Bind<IVideoService>().To<VideoServiceImplementation>();
            
            Bind<ICallDetailRecordsService>().To<CallDetailRecordsServiceImplementation>();
            
            Bind<IVoiceMailRecordsService>().To<VoiceMailRecordsServiceImplementation>();
            
            // ToFactory generates the factory interface at runtime. The supplied instance provider
            // decides how each Create method's arguments are matched to the constructor parameters
            // of the bound implementation, which is how ClientInfo and WebSocketConnection reach
            // the services.
            Bind<IWebSocketServicesFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());


        }


    }
}
