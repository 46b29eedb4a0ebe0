/*
 * Drives the registration of one PortSipAgent's account and turns its outcome into three events.
 * Register checks that a server is given and asks the agent to send the register. The server's
 * answer arrives later through the agent's SipRegistrationCompleted, which becomes
 * RegistrationSuccessful or RegistrationFailed with the status code. Deregister only delegates,
 * and its end is reported when the agent raises SipRegistrationRemoved. So RegistrationFailed can
 * fire either synchronously inside Register or later from the agent.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Basics;
using Tallavel.SIP.Client.PortSip;
using Tallavel.SIP.Client.PortSip.Entities;

namespace Tallavel.SIP.Client.Services.Registration
{
    /// <summary>
    /// Registers the agent's account and turns the agent's registration events into the
    /// service's success, failure and removal events.
    /// </summary>
    internal sealed class RegistrationServiceImplementation : LoggerBase, IRegistrationService
    {
        private readonly PortSipAgent portSipAgent_;

        public RegistrationServiceImplementation(ILogger logger, PortSipAgent portSipAgent) : base(logger)
        {
            portSipAgent_ = portSipAgent;
            // Subscribing in the constructor means the answer to the first Register cannot be
            // missed.
            portSipAgent_.SipRegistrationCompleted += PortSipAgentSipRegistrationCompleted;
            portSipAgent_.SipRegistrationRemoved += PortSipAgentSipRegistrationRemoved;
        }

        public event EventHandler RegistrationSuccessful;
        public event ItemEventHandler<SipStatusCode> RegistrationFailed;
        public event EventHandler RegistrationRemoved;

        public void Register(RegistrationData registrationData)
        {
            // Through the null-conditional, a null registrationData and a null Domain both end in
            // this ArgumentException.
            if (registrationData?.Domain == null)
            {
                throw new ArgumentException("The registration needs a server.", nameof(registrationData));
            }

            LogInfo("RegistrationService [{0}]: Registering SIP account [{1}]", portSipAgent_.Id, registrationData.AuthId);

            // A register the SDK refused to send gets no answer from the server, so the failure is
            // reported here, without a status code.
            if (!portSipAgent_.Register(registrationData))
            {
                LogWarning("RegistrationService [{0}]: The register for [{1}] could not be sent.", portSipAgent_.Id, registrationData.AuthId);
                OnRegistrationFailed(SipStatusCode.None);
            }
        }

        public void Deregister(bool endActiveCalls)
        {
            LogInfo("RegistrationService [{0}]: Deregistering", portSipAgent_.Id);
            // RegistrationRemoved follows only once the agent raises SipRegistrationRemoved.
            portSipAgent_.Deregister(endActiveCalls);
        }

        private void PortSipAgentSipRegistrationCompleted(object sender, SipRegisterEventArgs e)
        {
            if (e.IsSuccess)
            {
                OnRegistrationSuccessful();
                return;
            }

            LogWarning("RegistrationService [{0}]: Registration failed with status [{1}]", portSipAgent_.Id, e.StatusCode);
            // The cast keeps the number, so 403 becomes Forbidden, and a code not listed in the
            // enum stays its raw value.
            OnRegistrationFailed((SipStatusCode)e.StatusCode);
        }

        private void PortSipAgentSipRegistrationRemoved(object sender, EventArgs e)
        {
            RegistrationRemoved?.Invoke(this, EventArgs.Empty);
        }

        private void OnRegistrationSuccessful()
        {
            RegistrationSuccessful?.Invoke(this, EventArgs.Empty);
        }

        private void OnRegistrationFailed(SipStatusCode statusCode)
        {
            RegistrationFailed?.Invoke(this, statusCode);
        }
    }
}
