/*
 * Event data for a change to a SIP call: the call, the user id and the kind of change. Because the
 * setters are internal, outside code builds it only through the two Create factories.
 */
using System;

using JetBrains.Annotations;

using Tallavel.Access.SipPlugin.Entities.PhoneService;

namespace Tallavel.Access.SipPlugin.Services.PhoneService
{
    public class CallChangedEventArgs : EventArgs
    {
        public SipCall Call { get; internal set; }

        public int UserId { get; internal set; }

        public CallChange Change { get; internal set; }

        public static CallChangedEventArgs Create([NotNull] SipCall sipCall, int userId, CallChange change)
        {
            return new CallChangedEventArgs
            {
                Call = sipCall,
                UserId = userId,
                Change = change
            };
        }

        /// <summary>
        /// UserId is read from the call's AccountId, so a null call fails here and not later in a
        /// handler.
        /// </summary>
        public static CallChangedEventArgs Create([NotNull] SipCall sipCall, CallChange change)
        {
            return new CallChangedEventArgs
            {
                Call = sipCall,
                UserId = sipCall.AccountId,
                Change = change
            };
        }
    }
}
