/*
 * Registers SessionContainer as the one shared ISessionContainer of the Ninject kernel.
 */
using Ninject.Modules;

namespace Tallavel.Access.DomainLogic.Controller
{
    internal class BusinessLogicControllerInjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ISessionContainer>().To<SessionContainer>().InSingletonScope();
        }
    }
}
