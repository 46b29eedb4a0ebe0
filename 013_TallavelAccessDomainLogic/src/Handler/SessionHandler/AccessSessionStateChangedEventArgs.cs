/*
 * Event data carrying a session state and the reason it changed, both read-only after
 * construction. Create is a static shorthand for the public constructor.
 */
using System;

namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    public class AccessSessionStateChangedEventArgs : EventArgs
    {
        public AccessSessionStateChangedEventArgs(SessionState state, SessionStateChangeReason reason)
        {
            State = state;
            Reason = reason;
        }

        public SessionState State { get; }
        public SessionStateChangeReason Reason { get;  }

        public static AccessSessionStateChangedEventArgs Create(SessionState state, SessionStateChangeReason reason)
        {
            return new AccessSessionStateChangedEventArgs(state, reason);
        }
    }
}
