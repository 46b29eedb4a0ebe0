/*
 * Registers the client mode handler as one shared instance for the kernel. It also has Ninject
 * generate the implementation of IClientHandlerFactory from the interface, with the given instance
 * provider resolving each factory call.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.Client.Handler.ClientModeHandler;

namespace Tallavel.Access.Client.Handler
{
    public class ClientHandlerNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IClientModeHandler>().To<ClientModeHandlerImplementation>().InSingletonScope();
            Bind<IClientHandlerFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}
