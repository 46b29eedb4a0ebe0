/*
 * Holds the mutable state of one SIP call session: the remote party's id, number and name, plus
 * flags for hold, receive, connection and refer transfers. The constructor calls Reset, so a new
 * instance and a cleared one start from the same defaults. The callback sink reuses these objects
 * as slots, filling them when a call arrives or a refer is accepted and resetting them when the
 * call ends.
 */
using Tallavel.SIP.Client.Services.CallHandling;

namespace Tallavel.SIP.Client.PortSip
{
    using PortSIP;

    /// <summary>
    /// Record the call session information.
    /// </summary>
    public class PortSipCallSession
    {
        /// <summary>
        /// sipId is used to dial back to a sip contact
        /// </summary>
        public string SipId { get; set; } = string.Empty;

        /// <summary>
        /// number information of the call
        /// </summary>
        public string Number { get; set; } = string.Empty;

        /// <summary>
        /// caller's name
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public PortSipCallSession()
        {
            Reset();
        }

        public int DialogMessageId { get; set; }
        public bool HasEarlyMedia { get; set; }
        public bool HoldState { get; set; }
        public bool IsReferCall { get; set; }
        public int OriginCallSessionId { get; set; }
        public int OutOfDialogMessageId { get; set; }
        public bool RecvCallState { get; set; }
        public int SessionId { get; set; }
        public bool SessionState { get; set; }
        public CallType CallType { get; set; }
        public bool IsConnected { get; set; }

        /// <summary>
        /// Sets the refer flag and the originating session id together, so the two values always
        /// describe the same transfer.
        /// </summary>
        public void MarkAsReferCall(bool referCall, int originCallSessionId)
        {
            IsReferCall = referCall;
            OriginCallSessionId = originCallSessionId;
        }

        /// <summary>
        /// Reset the information to default.
        /// </summary>
        public void Reset()
        {
            // The callback sink treats this object as free only when SessionId is 0 and both
            // SessionState and RecvCallState are false. Reset restores exactly that state.
            SessionId = 0;
            HoldState = false;
            SessionState = false;
            RecvCallState = false;
            OriginCallSessionId = 0;
            IsReferCall = false;
            HasEarlyMedia = false;
            DialogMessageId = 0;
            OutOfDialogMessageId = 0;
            // SipId is not cleared here, so it keeps its value across a reset.
            Number = string.Empty;
            Name = string.Empty;
            CallType = CallType.Default;
            IsConnected = false;
        }
    }
}
