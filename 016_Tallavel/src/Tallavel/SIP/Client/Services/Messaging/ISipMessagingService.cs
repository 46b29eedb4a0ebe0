using System;
using Tallavel.Basics;
using Tallavel.SIP.Client.PortSip.Entities;

namespace Tallavel.SIP.Client.Services.Messaging
{
    /// <summary>
    /// Text messages outside of a call (SIP MESSAGE) through the agent's registered account.
    /// </summary>
    public interface ISipMessagingService
    {
        event ItemEventHandler<SipMessage> MessageReceived;

        /// <summary>
        /// Reports, by the id SendMessage gave out, whether the receiver took the message.
        /// </summary>
        event EventHandler<SipMessageSendEventArgs> MessageSendCompleted;

        /// <summary>
        /// Sends the text to the number or SIP address. False when the message could not be sent;
        /// otherwise messageId identifies it in MessageSendCompleted.
        /// </summary>
        bool SendMessage(string to, string text, out int messageId);
    }
}
