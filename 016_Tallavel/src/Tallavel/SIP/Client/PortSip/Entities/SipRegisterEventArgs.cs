/*
 * Immutable event data for the outcome of a SIP server registration: a success flag plus the
 * status code. Instances are built only through the static Create factory.
 */
using System;

namespace Tallavel.SIP.Client.PortSip.Entities
{
    public class SipRegisterEventArgs : EventArgs
    {
        private SipRegisterEventArgs(bool isSuccess, int statusCode)
        {
            IsSuccess = isSuccess;
            StatusCode = statusCode;
        }

        public bool IsSuccess { get; }
        public int StatusCode { get; }

        public static SipRegisterEventArgs Create(bool isSuccess, int statusCode)
            => new SipRegisterEventArgs(isSuccess, statusCode);
    }
}
