/*
 * Base event data naming the SIP account that a registration result belongs to. The internal
 * constructor leaves Create as the public way to build one.
 */
using System;

namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    public class SipRegistrationResultEventArgs : EventArgs
    {
        internal SipRegistrationResultEventArgs(int sipAccountId)
        {
            SipAccountId = sipAccountId;
        }

        public int SipAccountId { get; protected set; }

        public static SipRegistrationResultEventArgs Create(int sipAccountId)
        {
            return new SipRegistrationResultEventArgs(sipAccountId);
        }
    }
}
