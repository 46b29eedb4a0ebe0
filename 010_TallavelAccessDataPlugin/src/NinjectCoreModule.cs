using JetBrains.Annotations;
using Ninject.Modules;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services;

namespace Tallavel.Access.DataPlugin
{
    /// <summary>
    /// Binds what all services share: the socket container that maps each user to its
    /// connection, and the message aggregator the connections publish to.
    /// </summary>
    [UsedImplicitly]
    public class NinjectCoreModule : NinjectModule
    {
        public override void Load()
        {
            // One container and one aggregator per kernel: a service sees the connections and the
            // messages of every other service.
            this.Bind<IWebSocketContainer>().To<WebSocketContainer>().InSingletonScope();
            this.Bind<ISubscriberStore>().To<SubscriberStore>();
            this.Bind<IMessageAggregator>().To<MessageAggregator>().InSingletonScope();

            this.Bind<IServiceProvider>().To<ServiceProvider>().InSingletonScope();
        }
    }
}
