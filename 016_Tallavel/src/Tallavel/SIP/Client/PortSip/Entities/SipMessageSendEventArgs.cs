/*
 * Immutable event data reporting whether an outgoing SIP message, identified by its message id,
 * was sent successfully. The constructor is private, so instances are made only through Create.
 */
using System;

namespace Tallavel.SIP.Client.PortSip.Entities
{
    public class SipMessageSendEventArgs : EventArgs
    {
        private SipMessageSendEventArgs(int messageId, bool isSuccessful)
        {
            MessageId = messageId;
            IsSuccessful = isSuccessful;
        }

        public int MessageId { get; }
        public bool IsSuccessful { get; }

        public static SipMessageSendEventArgs Create(int messageId, bool isSuccessful)
            => new SipMessageSendEventArgs(messageId, isSuccessful);
    }
}
