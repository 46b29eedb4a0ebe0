/*
 * Contract for call control over SIP accounts: Dial starts a call on an account, the other methods
 * act on an existing SipCall, and changes and failures are reported through CallChanged and
 * CallFailed.
 */
using System;
using System.Collections.Generic;

using Tallavel.Access.SipPlugin.Entities.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

namespace Tallavel.Access.SipPlugin.Services.PhoneService
{
    public interface IPhoneService
    {
        event EventHandler<CallChangedEventArgs> CallChanged;

        event EventHandler<CallFailedEventArgs> CallFailed;

        IEnumerable<SipAccount> CurrentSipUsers { get; }

        /// <summary>
        /// Returns null when no call could be placed.
        /// </summary>
        SipCall Dial(SipAccount sipAccount, string number);

        void Accept(SipCall sipCall);

        void Reject(SipCall sipCall);

        void HangupCall(SipCall sipCall);

        void Hold(SipCall sipCall);

        void Reactivate(SipCall sipCall);

        void DeflectCall(SipCall sipCall, string number);

        /// <summary>
        /// sourceCall is transferred to the party of another existing call, while the unattended
        /// variant below takes a plain number instead.
        /// </summary>
        void ReferCall(SipCall sourceCall, SipCall targetCall);

        void ReferCallUnattended(SipCall sourceCall, string targetNumber);

        /// <summary>
        /// The two flags are separate, so microphone and speakers can be muted independently.
        /// </summary>
        void MuteCall(SipCall sipCall, bool muteMicrophone, bool muteSpeakers);
    }
}
