/*
 * Creates the four SIP services (registration, phone, SSMP and configuration); their lifetime is
 * decided by the kernel bindings, so repeated calls may return one shared instance.
 */
using Tallavel.Access.SipPlugin.Services.ConfigService;
using Tallavel.Access.SipPlugin.Services.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using Tallavel.Access.SipPlugin.Services.SsmpService;

namespace Tallavel.Access.SipPlugin.Services
{
    /// <summary>
    /// Implemented by Ninject (ServicesCoreModule).
    /// </summary>
    public interface IServiceFactory
    {
        IRegistrationService CreateRegistrationService();

        IPhoneService CreatePhoneService();

        ISsmpService CreateSsmpService();

        IConfigService CreateConfigService();
    }
}
