using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.ClientShared.Services.ApplicationUpdateService;
using Tallavel.Access.ClientShared.Services.ServerStatusCheckerService;
using Tallavel.Access.ClientShared.Services.SipLogRotateService;

namespace Tallavel.Access.ClientShared.Services;

/// <summary>
/// The services behind ICommonsServiceFactory. Each call of the factory yields a new service, so
/// a page's update check or the master page's server check keep their own state.
/// </summary>
internal class CommonServicesModule : NinjectModule
{
    public override void Load()
    {
        Bind<ICommonsServiceFactory>().ToFactory();

        Bind<IApplicationUpdateService>().To<ApplicationUpdateServiceImplementation>();
        Bind<IServerStatusCheckerService>().To<ServerStatusCheckerServiceImplementation>();
        Bind<ISipLogRotateService>().To<SipLogRotateServiceImplementation>();
    }
}
