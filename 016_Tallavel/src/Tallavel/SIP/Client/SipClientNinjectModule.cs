using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.SIP.Client.Services.CallHandling;
using Tallavel.SIP.Client.Services.Configuration;
using Tallavel.SIP.Client.Services.Messaging;
using Tallavel.SIP.Client.Services.Registration;

namespace Tallavel.SIP.Client
{
    /// <summary>
    /// Binds the SIP user agent and its services. The bindings are transient: every agent gets its
    /// own PortSipAgent and services built for it.
    /// </summary>
    public class SipClientNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IRegistrationService>().To<RegistrationServiceImplementation>();
            Bind<ISipMessagingService>().To<SipMessagingServiceImplementation>();
            Bind<IConfigService>().To<ConfigServiceImplementation>();
            Bind<ITelephonyService>().To<TelephonyServiceImplementation>();

            // The factory's agent argument is passed by name (portSipAgent) to the service
            // constructors; the logger comes from the kernel.
            Bind<ISipServiceFactory>().ToFactory();

            Bind<ISipUserAgent>().To<SipUserAgent>();
        }
    }
}
