/*
 * Registers the service layer with Ninject. The two factory interfaces get generated
 * implementations, and the container and the four services are singletons. Because
 * PortSipContainer is a singleton, RegistrationService and SsmpService share one
 * account-to-wrapper map, so an account that registration adds is the one SSMP sending looks up.
 */
using JetBrains.Annotations;

using Ninject.Extensions.Factory;
using Ninject.Modules;

using Tallavel.Access.SipPlugin.Services.ConfigService;
using Tallavel.Access.SipPlugin.Services.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using Tallavel.Access.SipPlugin.Services.SsmpService;

namespace Tallavel.Access.SipPlugin.Services
{
    [UsedImplicitly]
    public class ServicesCoreModule : NinjectModule
    {
        public override void Load()
        {
            this.Bind<IServiceFactory>()
                .ToFactory();

            this.Bind<ISipServiceFactory>()
                .ToFactory();

            this.Bind<PortSipContainer>()
                .ToSelf()
                .InSingletonScope();

            this.Bind<IRegistrationService>()
                .To<RegistrationService.RegistrationService>().InSingletonScope();

            this.Bind<IPhoneService>()
                .To<PhoneService.PhoneService>().InSingletonScope();

            this.Bind<ISsmpService>()
                .To<SsmpService.SsmpService>().InSingletonScope();

            this.Bind<IConfigService>()
                .To<ConfigService.ConfigService>().InSingletonScope();
        }
    }
}
