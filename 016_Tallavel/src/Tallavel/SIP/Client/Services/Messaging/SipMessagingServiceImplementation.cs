/*
 * Passes text messages between callers and one PortSipAgent. SendMessage checks the receiver and
 * hands the message to the agent. The agent's received-message and send-completed events are
 * raised again to this service's subscribers, with the service as sender. The agent given at
 * construction is the only shared state, and its Id tags every log line.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Basics;
using Tallavel.SIP.Client.PortSip;
using Tallavel.SIP.Client.PortSip.Entities;

namespace Tallavel.SIP.Client.Services.Messaging
{
    /// <summary>
    /// Sends text messages through the agent and passes on the messages and delivery reports the
    /// agent receives.
    /// </summary>
    internal sealed class SipMessagingServiceImplementation : LoggerBase, ISipMessagingService
    {
        private readonly PortSipAgent portSipAgent_;

        public SipMessagingServiceImplementation(ILogger logger, PortSipAgent portSipAgent) : base(logger)
        {
            portSipAgent_ = portSipAgent;
            portSipAgent_.SipMessageReceived += PortSipAgentSipMessageReceived;
            portSipAgent_.SipMessageSendCompleted += PortSipAgentSipMessageSendCompleted;
        }

        public event ItemEventHandler<SipMessage> MessageReceived;
        public event EventHandler<SipMessageSendEventArgs> MessageSendCompleted;

        public bool SendMessage(string to, string text, out int messageId)
        {
            // An out parameter must be set on every path, so a caller whose receiver was empty
            // gets 0 together with false.
            messageId = 0;

            if (string.IsNullOrEmpty(to))
            {
                LogError("MessagingService [{0}]: The receiver was empty.", portSipAgent_.Id);
                return false;
            }

            LogDebug("MessagingService [{0}]: Sending message to [{1}]", portSipAgent_.Id, to);
            // The agent's result and the id it writes are handed back unchanged.
            return portSipAgent_.SendMessage(to, text, out messageId);
        }

        private void PortSipAgentSipMessageReceived(object sender, ItemEventArgs<SipMessage> e)
        {
            LogDebug("MessagingService [{0}]: Message received: {1}", portSipAgent_.Id, e.Item);
            // The agent's event args are forwarded as they are, and nothing is raised when no one
            // has subscribed.
            MessageReceived?.Invoke(this, e);
        }

        private void PortSipAgentSipMessageSendCompleted(object sender, SipMessageSendEventArgs e)
        {
            MessageSendCompleted?.Invoke(this, e);
        }
    }
}
