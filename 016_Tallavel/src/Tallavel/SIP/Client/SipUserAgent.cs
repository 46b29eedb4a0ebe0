using Ninject.Extensions.Logging;
using Tallavel.SIP.Client.PortSip;
using Tallavel.SIP.Client.Services.CallHandling;
using Tallavel.SIP.Client.Services.Configuration;
using Tallavel.SIP.Client.Services.Messaging;
using Tallavel.SIP.Client.Services.Registration;

namespace Tallavel.SIP.Client
{
    /// <summary>
    /// One agent owns one PortSipAgent, so one SIP account. Every service is built for that agent
    /// and works on its SDK instance and call slots.
    /// </summary>
    internal sealed class SipUserAgent : LoggerBase, ISipUserAgent
    {
        public SipUserAgent(ILogger logger, PortSipAgent portSipAgent, ISipServiceFactory sipServiceFactory) : base(logger)
        {
            Logger.Info("Creating new SipUserAgent with PortSipAgent '{0}'", portSipAgent.Id);

            RegistrationService = sipServiceFactory.CreateRegistrationService(portSipAgent);
            MessagingService = sipServiceFactory.CreateSipMessagingService(portSipAgent);
            ConfigService = sipServiceFactory.CreateConfigService(portSipAgent);
            TelephonyService = sipServiceFactory.CreateTelephonyService(portSipAgent);
        }

        public IRegistrationService RegistrationService { get; }
        public ISipMessagingService MessagingService { get; }
        public IConfigService ConfigService { get; }
        public ITelephonyService TelephonyService { get; }
    }
}
