/*
 * Declares a user agent that exposes the registration, messaging, configuration and telephony
 * services as read-only properties, all reached through this one object.
 */
using Tallavel.SIP.Client.Services.CallHandling;
using Tallavel.SIP.Client.Services.Configuration;
using Tallavel.SIP.Client.Services.Messaging;
using Tallavel.SIP.Client.Services.Registration;

namespace Tallavel.SIP.Client
{
    public interface ISipUserAgent
    {
        IRegistrationService RegistrationService { get; }
        ISipMessagingService MessagingService { get; }
        IConfigService ConfigService { get; }
        ITelephonyService TelephonyService { get; }
    }
}
