/*
 * Registration event data that adds a change reason to the account id. The reason is fixed at
 * construction, and outside code creates instances only through Create.
 */
namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    public class SipRegistrationChangedEventArgs : SipRegistrationResultEventArgs
    {
        internal SipRegistrationChangedEventArgs(int sipAccountId, SipRegistrationChangeReason reason)
            : base(sipAccountId)
        {
            this.Reason = reason;
        }

        public SipRegistrationChangeReason Reason { get; }

        public static SipRegistrationChangedEventArgs Create(int sipAccountId, SipRegistrationChangeReason reason)
        {
            return new SipRegistrationChangedEventArgs(sipAccountId, reason);
        }
    }
}
