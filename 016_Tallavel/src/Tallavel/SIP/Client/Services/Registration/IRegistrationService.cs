using System;
using Tallavel.Basics;
using Tallavel.SIP.Client.PortSip;

namespace Tallavel.SIP.Client.Services.Registration
{
    /// <summary>
    /// Registers the agent's account at the SIP server and removes it again. The outcome of
    /// Register arrives through RegistrationSuccessful or RegistrationFailed, the end of Deregister
    /// through RegistrationRemoved.
    /// </summary>
    public interface IRegistrationService
    {
        event EventHandler RegistrationSuccessful;

        /// <summary>
        /// Carries the server's answer; None when the register could not be sent at all.
        /// </summary>
        event ItemEventHandler<SipStatusCode> RegistrationFailed;

        event EventHandler RegistrationRemoved;

        void Register(RegistrationData registrationData);

        /// <summary>
        /// With endActiveCalls, calls still open are ended (incoming ringing ones rejected) before
        /// the account is removed.
        /// </summary>
        void Deregister(bool endActiveCalls);
    }
}
