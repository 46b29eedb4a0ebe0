/*
 * Reports the outcome of sending an SsmpMessage: MessageId matches the sent message's Id and
 * IsSent tells whether it succeeded; only this assembly can build one, through Create.
 */
using System;

namespace Tallavel.Access.SipPlugin.Services.SsmpService
{
    public class SsmpMessageSentEventArgs : EventArgs
    {
        internal SsmpMessageSentEventArgs(Guid messageId, bool isSent)
        {
            this.MessageId = messageId;
            this.IsSent = isSent;
        }

        /// <summary>
        /// The Id of the sent SsmpMessage.
        /// </summary>
        public Guid MessageId { get; }

        public bool IsSent { get; }

        public static SsmpMessageSentEventArgs Create(Guid messageId, bool isSent)
        {
            return new SsmpMessageSentEventArgs(messageId, isSent);
        }
    }
}
