/*
 * Delivers each published message to the subscribers registered for its type. Subscribe hands the
 * subscriber to the shared store, and Publish asks that store for the subscribers of TMessage and
 * calls HandleMessage on each one.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.Services.ConnectionService;

namespace Tallavel.Access.DataPlugin.EventAggregator
{
    internal class MessageAggregator : IMessageAggregator
    {
        private readonly ISubscriberStore subscriberStore;

        public MessageAggregator([NotNull] ISubscriberStore subscriberStore)
        {
            this.subscriberStore = subscriberStore;
        }

        public void Subscribe<TMessage>(ISubscriber<TMessage> subscriber)
        {
            subscriberStore.Add(subscriber);
        }

        /// <summary>
        /// With synchronously false this returns at once and the handlers run later on a started
        /// task. The publisher never sees a handler's exception, and handlers from two separate
        /// Publish calls can interleave.
        /// </summary>
        public void Publish<TMessage>(TMessage message, bool synchronously = false)
        {
            if (synchronously)
            {
                // ToArray takes a snapshot, so a subscriber added while the handlers run does not
                // change this loop.
                foreach (var subscriber in subscriberStore.Subscribers<TMessage>().ToArray())
                    subscriber.HandleMessage(message);
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    foreach (var subscriber in subscriberStore.Subscribers<TMessage>().ToArray())
                        subscriber.HandleMessage(message);
                });
            }
        }
    }
}
