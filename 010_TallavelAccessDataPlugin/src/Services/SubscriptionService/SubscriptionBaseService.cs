/*
 * Sends subscribe and unsubscribe requests over the websocket and routes the server's replies to
 * derived services. Each outgoing request gets a new GUID as its transaction id, and the
 * subscribed item is stored under that id in SubscriptionTargets, so a reply can be matched to its
 * request. Subscribe and unsubscribe replies go straight to abstract handlers on the caller's
 * thread. Update messages are queued instead and handled one by one by a background loop that the
 * constructor starts. Dispose cancels the loop and completes the queue so the loop ends.
 */
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.SubscriptionService
{
    internal abstract class SubscriptionBaseService : ServiceBase, IDisposable
    {
        /// <summary>
        /// Keyed by transaction id and filled in SendSubscriptionEnvelope; this class never removes
        /// entries, so removal is up to derived classes.
        /// </summary>
        [NotNull] protected readonly ConcurrentDictionary<string, SubscriptionItem> SubscriptionTargets = new ConcurrentDictionary<string, SubscriptionItem>();
        /// <summary>
        /// Unbounded queue between HandleMessage and the consumer loop. TryAdd succeeds unless
        /// adding was completed or the collection was disposed, and in those cases it throws into
        /// HandleMessage's catch.
        /// </summary>
        private readonly BlockingCollection<SubscriptionServiceMessage> receivedServiceMessages = new BlockingCollection<SubscriptionServiceMessage>();
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        protected SubscriptionBaseService([NotNull] IWebSocketContainer webSocketContainer, [NotNull] IJsonService jsonService)
            : base(webSocketContainer, jsonService)
        {
            // The single consumer loop runs for the life of the service; the token given to
            // StartNew only stops the task from starting if it is already cancelled.
            Task.Factory.StartNew(() => ConsumeUpdateSubscriptionServiceMessage(tokenSource.Token), tokenSource.Token);
        }

        protected abstract void HandleRemoveSubscriptionResponse([NotNull] SubscriptionServiceMessage message);

        protected abstract void HandleAddSubscriptionResponse([NotNull] SubscriptionServiceMessage message);

        protected abstract void HandleUpdateServiceMessage([NotNull] SubscriptionServiceMessage message);

        public override void HandleMessage([NotNull] BaseServiceMessage message)
        {
            // Messages of any other type are ignored without logging.
            if(!(message is SubscriptionServiceMessage subscriptionServiceMessage))
            {
                return;
            }

            // Exceptions from the handlers are logged and swallowed, so one bad reply does not
            // break dispatch for later messages.
            try
            {
                // Any command other than these three is ignored.
                switch(message.Command)
                {
                    case MetaCommand.Client__Updated:
                        // Updates are queued rather than handled here, so HandleMessage returns
                        // quickly and updates are processed in arrival order.
                        if (!receivedServiceMessages.TryAdd(subscriptionServiceMessage))
                        {
                            Logger.Warn("Unable to add subscription update message to collection.");
                        }

                        break;

                    case MetaCommand.Client__Subscribe:
                        HandleAddSubscriptionResponse(subscriptionServiceMessage);
                        break;

                    case MetaCommand.Client__Unsubscribe:
                        HandleRemoveSubscriptionResponse(subscriptionServiceMessage);
                        break;
                }
            }
            catch(ArgumentNullException ane)
            {
                Logger.Warn("Encountered an invalid argument exception", ane);
            }
            catch(Exception ex)
            {
                Logger.Warn("Encountered an unknown exception.", ex);
            }
        }

        /// <param name="isSystemSubscription">Gibt an, ob das Interne-System die Subscriptions vorgenommen hat. Er darf nur durch das Interne-System gesetzt werden.</param>
        protected void SendSubscriptionEnvelope(SubscriptionTarget target, [NotNull] string address, bool subscribe, bool isSystemSubscription = false)
        {
            dynamic dataContent = new ExpandoObject();
            // For GrabPic, CallDetails and Voicemail, the address becomes entityId and address
            // holds a fixed table name. For example, Voicemail with "42" gives target "TABLE",
            // entityId "42", address "voicemail". Any other target sends its enum name in upper
            // case.
            switch (target)
            {
                case SubscriptionTarget.GrabPic:
                    dataContent.target = "TABLE";
                    dataContent.entityId = address;
                    dataContent.address = "grabPic";
                    break;
                case SubscriptionTarget.CallDetails:
                    dataContent.target = "TABLE";
                    dataContent.entityId = address;
                    dataContent.address = "callDetails";
                    break;
                case SubscriptionTarget.Voicemail:
                    dataContent.target = "TABLE";
                    dataContent.entityId = address;
                    dataContent.address = "voicemail";
                    break;
                case SubscriptionTarget.Contact:
                    dataContent.target = "CONTACT";
                    dataContent.address = address;
                    break;
                default:
                    dataContent.target = target.ToString().ToUpperInvariant();
                    dataContent.address = address;
                    break;
            }

            // The item keeps the caller's target and address, not the rewritten payload fields.
            var subscriptionItem = new SubscriptionItem(target, address) { IsSystemSubscription = isSystemSubscription };

            SendSubscriptionEnvelope(dataContent, subscribe, subscriptionItem);
        }

        protected void SendSubscriptionEnvelope(ExpandoObject dataContent, bool subscribe, SubscriptionItem subscriptionItem)
        {
            var transactionId = Guid.NewGuid().ToString();
            var webSocketWrapper = WebSocketContainer.GetWebSocketWrapper();

            dynamic meta = new ExpandoObject();
            meta.session = webSocketWrapper.SessionId;
            meta.guid = transactionId;
            meta.command = subscribe ? MetaCommand.Client__Subscribe : MetaCommand.Client__Unsubscribe;

            // Contact requests carry no language; all others send the current culture's two-letter
            // code, such as "de".
            if (subscriptionItem.Target != SubscriptionTarget.Contact)
            {
                meta.language = this.WebSocketContainer.CurrentCulture.TwoLetterISOLanguageName;
            }

            var envelope = new DynamicEnvelope
            {
                Meta = meta,
                Data = dataContent
            };

            // Stored before sending, so a reply that arrives quickly can already find its entry.
            this.SubscriptionTargets.TryAdd(transactionId, subscriptionItem);

            var envelopeJsonString = JsonService.Serialize(envelope);
            Logger.Debug("Sending subscription request to server, subscribe {0} to/from {1}", subscribe, subscriptionItem.Address);
            webSocketWrapper.SendEnvelope(envelopeJsonString);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            receivedServiceMessages.Clear();
            // The loop checks the token only after it takes an item. CompleteAdding is what
            // releases a loop that is blocked waiting and ends the enumeration.
            tokenSource.Cancel(false);
            receivedServiceMessages.CompleteAdding();

            receivedServiceMessages.Dispose();
            tokenSource.Dispose();
        }

        private void ConsumeUpdateSubscriptionServiceMessage(CancellationToken token)
        {
            Logger.Trace("Starting update consumer loop.");
            // Blocks until an item arrives or adding is completed.
            foreach(var message in receivedServiceMessages.GetConsumingEnumerable())
            {
                // Items still queued after cancellation are dropped, not handled.
                if(token.IsCancellationRequested)
                {
                    Logger.Debug("Cancellation for update consumer loop has been requested.");
                    break;
                }

                try
                {
                    HandleUpdateServiceMessage(message);
                }
                catch(Exception ex)
                {
                    // Logging here keeps one failing update from ending the loop.
                    Logger.Warn(ex, "Encountered an unknown exception while handling an update.");
                }
            }

            Logger.Trace("Ending update consumer loop.");
        }
    }
}
