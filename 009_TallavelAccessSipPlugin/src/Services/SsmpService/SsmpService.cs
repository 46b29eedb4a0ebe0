/*
 * Sends and receives SSMP messages for online SIP accounts through their PortSip wrappers.
 * SendMessage hands a message to the wrapper and records the wrapper's send id against the
 * message's Guid. The send result arrives later as an SsmpServiceMessage from the aggregator, and
 * HandleMessage uses that record to raise SsmpMessageSent for the original Guid. Any other
 * response type is raised as SsmpMessageReceived.
 */
using System;
using System.Collections.Concurrent;

using JetBrains.Annotations;

using Tallavel.Access.Logging;
using Tallavel.Access.SipPlugin.EventAggregator;
using Tallavel.Access.SipPlugin.Entities.SsmpService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

namespace Tallavel.Access.SipPlugin.Services.SsmpService
{
    internal class SsmpService : ISsmpService, ISubscriber<SsmpServiceMessage>
    {
        private readonly PortSipContainer container;
        /// <summary>
        /// Maps the key "{SipAccountId}_{send id}" to the caller's message Guid; for example,
        /// account 3 with send id 15 gives "3_15". The account prefix keeps equal send ids from
        /// different wrappers apart.
        /// </summary>
        private readonly ConcurrentDictionary<string, Guid> ssmpMessageDictionary = new ConcurrentDictionary<string, Guid>();

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        public event EventHandler<SsmpMessageSentEventArgs> SsmpMessageSent;
        public event EventHandler<SsmMessageReceivedEventArgs> SsmpMessageReceived;

        public SsmpService([NotNull] PortSipContainer container, [NotNull] IMessageAggregator messageAggregator)
        {
            this.container = container;
            messageAggregator.Subscribe<SsmpServiceMessage>(this);
        }

        public void SendMessage(SsmpMessage message)
        {
            // An unknown or offline account is reported at once as a failed send, and no entry is
            // recorded.
            if (!this.TryGetOnlineWrapper(out var wrapper, message.SipAccountId))
            {
                logger.Warn("Unable to send message, no Wrapper with the given id '{0}' was found. ", message.SipAccountId);
                OnSsmpMessageSent(SsmpMessageSentEventArgs.Create(message.Id, false));
                return;
            }

            logger.Info("Wrapper '{0}': Sending message '{1}'.", wrapper.Id, message.Id);
            var sendCode = wrapper.SendMessage(message, out var sendMessageId);

            if (sendCode != 0)
            {
                OnSsmpMessageSent(SsmpMessageSentEventArgs.Create(message.Id, false));
            }

            // TryAdd keeps any entry already under this key, so a repeated send id for the same
            // account leaves the earlier Guid in place.
            this.ssmpMessageDictionary.TryAdd($"{message.SipAccountId}_{sendMessageId}", message.Id);
        }

        public void SendMessage(int sipAccountId, string content)
        {
            this.SendMessage(SsmpMessage.Create(sipAccountId, content));
        }

        public void HandleMessage(SsmpServiceMessage message)
        {
            switch (message.ResponseType)
            {
                case SsmpResponseType.SendFailed:
                    // A result whose key was never recorded, or was already removed, is dropped
                    // without raising an event.
                    if (this.ssmpMessageDictionary.TryRemove($"{message.SipAccountId}_{message.SentMessageId}", out var messageId))
                    {
                        logger.Debug("Wrapper '{0}': unable to send message '{1}'", message.SipAccountId, messageId);
                        OnSsmpMessageSent(SsmpMessageSentEventArgs.Create(messageId, false));
                    }
                    break;
                case SsmpResponseType.SendSucceeded:
                    if (this.ssmpMessageDictionary.TryRemove($"{message.SipAccountId}_{message.SentMessageId}", out var id))
                    {
                        logger.Debug("Wrapper '{0}': message '{1}' has been sent.", message.SipAccountId, id);
                        OnSsmpMessageSent(SsmpMessageSentEventArgs.Create(id, true));
                    }
                    break;
                // Every response type other than the two send results is treated as an incoming
                // message.
                default:
                    OnSsmpMessageReceived(SsmMessageReceivedEventArgs.Create(message.ReceivedMessage));
                    break;
            }
        }

        protected virtual void OnSsmpMessageSent(SsmpMessageSentEventArgs e)
        {
            logger.Trace("Invoking {0} event", nameof(SsmpMessageSent));
            SsmpMessageSent?.Invoke(this, e);
        }

        protected virtual void OnSsmpMessageReceived(SsmMessageReceivedEventArgs e)
        {
            logger.Trace("Invoking {0} event", nameof(SsmpMessageReceived));
            SsmpMessageReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Returns false in two cases. When the lookup throws SipAccountNotFoundException, wrapper
        /// is null. When the account is offline, wrapper is still set.
        /// </summary>
        private bool TryGetOnlineWrapper(out Entities.PortSipWrapper wrapper, int wrapperId)
        {
            try
            {
                wrapper = this.container.GetPortSipWrapper(wrapperId);
            }
            catch (SipAccountNotFoundException)
            {
                wrapper = null;
                logger.Warn("Unable to find wrapper with AccountId '{0}'", wrapperId);
                return false;
            }

            if (!wrapper.Account.IsConnected)
            {
                logger.Warn("Wrapper with id '{0}' was not ONLINE", wrapperId);
                return false;
            }

            return true;
        }
    }
}
