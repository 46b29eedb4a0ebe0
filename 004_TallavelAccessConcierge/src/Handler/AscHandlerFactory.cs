/*
 * Registers Ninject bindings so the factory interface hands out display mode handler instances.
 * The factory is generated by Ninject's factory extension using the given instance provider.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.Concierge.Handler.AscDisplayModeHandler;

namespace Tallavel.Access.Concierge.Handler
{
    public interface IAscHandlerFactory
    {
        IAscDisplayModeHandler CreateAscDisplayModeHandler();
    }

    public class AscHandlerNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IAscDisplayModeHandler>().To<AscDisplayModeHandlerImplementation>();

            Bind<IAscHandlerFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}
