/*
 * Declares a factory that builds the registration, configuration, telephony and SIP messaging
 * services, each one around the PortSipAgent passed in.
 */
using Tallavel.SIP.Client.PortSip;
using Tallavel.SIP.Client.Services.CallHandling;
using Tallavel.SIP.Client.Services.Configuration;
using Tallavel.SIP.Client.Services.Messaging;
using Tallavel.SIP.Client.Services.Registration;

namespace Tallavel.SIP.Client
{
    public interface ISipServiceFactory
    {
        IRegistrationService CreateRegistrationService(PortSipAgent portSipAgent);
        IConfigService CreateConfigService(PortSipAgent portSipAgent);
        ITelephonyService CreateTelephonyService(PortSipAgent portSipAgent);
        ISipMessagingService CreateSipMessagingService(PortSipAgent portSipAgent);
    }
}
