/*
 * Event data for a failed SIP call, carrying the call, user id, numeric error code, error text and
 * whether the call was removed. Error and CallRemoved keep public setters, so handlers can change
 * them.
 */
using System;

using JetBrains.Annotations;

using Tallavel.Access.SipPlugin.Entities.PhoneService;

namespace Tallavel.Access.SipPlugin.Services.PhoneService
{
    public class CallFailedEventArgs : EventArgs
    {
        public SipCall Call { get; internal set; }

        public int UserId { get; internal set; }

        public bool CallRemoved { get; set; }

        public int ErrorCode { get; internal set; }

        public string Error { get; set; }

        public static CallFailedEventArgs Create(
            [NotNull] SipCall sipcall,
            int userId,
            int errorCode,
            string error,
            bool callRemoved = false)
        {
            return new CallFailedEventArgs
            {
                Call = sipcall,
                Error = error,
                ErrorCode = errorCode,
                UserId = userId,
                CallRemoved = callRemoved
            };
        }

        /// <summary>
        /// When no text is given, Error is the code's decimal string, so code 486 gives Error
        /// "486". CallRemoved defaults to false in both overloads.
        /// </summary>
        public static CallFailedEventArgs Create(
            [NotNull] SipCall sipcall,
            int userId,
            int errorCode,
            bool callRemoved = false)
        {
            return new CallFailedEventArgs
            {
                Call = sipcall,
                Error = errorCode.ToString(),
                ErrorCode = errorCode,
                UserId = userId,
                CallRemoved = callRemoved
            };
        }
    }
}
