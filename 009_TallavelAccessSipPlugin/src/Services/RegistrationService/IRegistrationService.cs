using System;
using System.Collections.Generic;

namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    /// <summary>
    /// Connect starts the registration of an account; its result comes later as
    /// SipRegistrationSuccessful or SipRegistrationFailed.
    /// </summary>
    public interface IRegistrationService
    {
        event EventHandler<SipRegistrationResultEventArgs> SipRegistrationSuccessful;

        event EventHandler<SipRegistrationResultEventArgs> SipRegistrationCancelled;

        event EventHandler<SipRegistrationChangedEventArgs> SipRegistrationFailed;

        IEnumerable<SipAccount> CurrentSipUsers { get; }

        void Connect(SipAccount sipAccount);

        void Disconnect(SipAccount sipAccount);
    }
}
