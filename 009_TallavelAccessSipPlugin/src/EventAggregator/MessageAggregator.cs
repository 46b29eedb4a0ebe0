using System.Threading.Tasks;
using JetBrains.Annotations;
using System.Linq;
using Tallavel.Access.Logging;

namespace Tallavel.Access.SipPlugin.EventAggregator
{
    /// <summary>
    /// Publishing is fire-and-forget: subscribers run later on a thread-pool task, not on the
    /// caller's thread.
    /// </summary>
    internal class MessageAggregator : IMessageAggregator
    {
        /// <summary>
        /// The store holding the subscriptions
        /// </summary>
        private readonly ISubscriberStore subscriberStore;
        public MessageAggregator([NotNull] ISubscriberStore subscriberStore)
        {
            this.subscriberStore = subscriberStore;
        }

        /// <summary>
        /// Adds the subscriber to the store.
        /// </summary>
        /// <typeparam name="TMessage">Type of the message.</typeparam>
        /// <param name="subscriber"></param>
        public void Subscribe<TMessage>(ISubscriber<TMessage> subscriber)
        {
            subscriberStore.Add(subscriber);
        }

        /// <summary>
        /// Publish a message and handle every potential subscriber.
        /// </summary>
        /// <typeparam name="TMessage">Message type</typeparam>
        /// <param name="message"></param>
        public void Publish<TMessage>(TMessage message)
        {
            // Messages published in quick succession may be handled concurrently or out of order.
            // An exception from one handler skips the remaining handlers for that message and
            // stays inside the task.
            Task.Factory.StartNew(() =>
            {
                // The snapshot keeps subscriptions added during dispatch from altering this loop.
                foreach (var subscriber in subscriberStore.Subscribers<TMessage>().ToArray())
                {
                    subscriber.HandleMessage(message);
                }
            });
        }
    }
}
