/*
 * Event data carrying why a session disconnected; the constructor is internal, so code outside
 * this assembly builds instances through Create.
 */
using System;

namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    public class SessionDisconnectedEventArgs : EventArgs
    {
        internal SessionDisconnectedEventArgs(SessionDisconnectedReason reason)
        {
            this.Reason = reason;
        }

        public SessionDisconnectedReason Reason { get; }

        public static SessionDisconnectedEventArgs Create(SessionDisconnectedReason reason)
        {
            return new SessionDisconnectedEventArgs(reason);
        }
    }
}
