/*
 * Exposes the four SIP services (registration, phone, SSMP messaging and audio configuration) as
 * properties, so callers reach all of them through one object.
 */
using Tallavel.Access.SipPlugin.Services.ConfigService;
using Tallavel.Access.SipPlugin.Services.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using Tallavel.Access.SipPlugin.Services.SsmpService;

namespace Tallavel.Access.SipPlugin
{
    public interface ISipServiceProvider
    {
        IRegistrationService RegistrationService { get; }

        IPhoneService PhoneService { get; }

        ISsmpService SsmpService { get; }

        IConfigService ConfigService { get; }
    }
}
