/*
 * Loads the scaffolding and services modules only when the kernel does not already report them by
 * name, then binds IWebSocketUserAgent to WebSocketUserAgent.
 */
using Ninject;
using Ninject.Modules;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Services;

namespace Tallavel.Access.WebSocketModule
{
    public class WebSocketNInjectModule : NinjectModule
    {
        public override void Load()
        {
            if (!Kernel.HasModule(nameof(ScaffoldingNInjectModule)))
                Kernel.Load<ScaffoldingNInjectModule>();

            if (!Kernel.HasModule(nameof(ServicesNInjectModule)))
                Kernel.Load<ServicesNInjectModule>();

            Bind<IWebSocketUserAgent>().To<WebSocketUserAgent>();

        }
    }
}
