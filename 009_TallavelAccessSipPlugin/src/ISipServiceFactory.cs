using Tallavel.Access.SipPlugin.Services.ConfigService;
using Tallavel.Access.SipPlugin.Services.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

namespace Tallavel.Access.SipPlugin
{
    /// <summary>
    /// Implemented by Ninject (ServicesCoreModule); the services are singletons, so every call
    /// returns the same instance.
    /// </summary>
    public interface ISipServiceFactory
    {
        IPhoneService CreatePhoneService();

        IRegistrationService CreateRegistrationService();

        IConfigService CreateConfigService();
    }
}
