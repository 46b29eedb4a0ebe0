using JetBrains.Annotations;
using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.DataPlugin.Infrastructure;

namespace Tallavel.Access.DataPlugin.Entities
{
    /// <summary>
    /// Contains binding specification of entities and data transfer objects to let them work inside of DataPlugin
    /// </summary>
    [UsedImplicitly]
    public class EntitiesCoreModule : NinjectModule
    {
        /// <inheritdoc />
        public override void Load()
        {
            // These bindings use Ninject's default transient scope, so each resolution builds a
            // new instance.
            this.Bind<IWebSocket>().To<Web4NetWebSocketWrapper>();
            this.Bind<IWebSocketWrapper>().To<WebSocketWrapper>();
            // ToFactory generates the IEntitiesFactory implementation, and its methods resolve
            // through the kernel.
            this.Bind<IEntitiesFactory>().ToFactory();
        }
    }
}
