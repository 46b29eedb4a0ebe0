/*
 * Ninject bindings: within the kernel one shared FenlarioConnector answers every
 * IFenlarioConnector request, and IFenlarioConnectorFactory gets a generated implementation.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;

namespace Tallavel.Access.FenlarioPlugin
{
    public class FenlarioPluginCoreModule : NinjectModule
    {
        public override void Load()
        {
            this.Bind<IFenlarioConnector>().To<FenlarioConnector>().InSingletonScope();

            this.Bind<IFenlarioConnectorFactory>().ToFactory();
        }
    }
}
