using Tallavel.Basics;

namespace Tallavel.SIP.Client.Services.CallHandling
{
    /// <summary>
    /// SIP call control of one agent. Every call action takes the call's session id and returns
    /// false when the agent has no such call or the SIP stack refuses the action.
    /// </summary>
    public interface ITelephonyService
    {
        CallSession[] ActiveCallSessions { get; }

        event ItemEventHandler<CallSession> CallSessionAdded;
        event ItemEventHandler<CallSession> CallSessionUpdated;
        event ItemEventHandler<CallSession> CallSessionRemoved;

        bool InitiateCall(string number);
        bool AcceptCall(int callId);
        bool RejectCall(int callId);
        bool EndCall(int callId);
        bool HoldCall(int callId);
        bool ReactivateCall(int callId);
        bool DeflectCall(int callId, string number);

        /// <summary>
        /// Attended transfer: the source call is handed over to the party of the target call.
        /// </summary>
        bool ReferCall(int sourceCallId, int targetCallId);

        /// <summary>
        /// Ends the target call, then transfers the call to the target's number.
        /// </summary>
        bool ReferCallUnattended(int callId, int targetCallId, string targetCallNumber);

        /// <summary>
        /// Blind transfer of the call to the number.
        /// </summary>
        bool ReferCallUnattended(int callId, string targetCallNumber);

        void MuteCall(int callId);
        void UnMuteCall(int callId);

        /// <summary>
        /// Finds an active call by its remote number; the id is -1 when there is none.
        /// </summary>
        bool TryGetCallSession(string callNumber, out int callSessionId);
    }
}
