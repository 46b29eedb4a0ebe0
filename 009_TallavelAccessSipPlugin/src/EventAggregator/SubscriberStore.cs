using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tallavel.Access.Logging;

namespace Tallavel.Access.SipPlugin.EventAggregator
{
    /// <summary>
    /// Holds subscribers weakly, so registering does not keep an object alive; collected
    /// subscribers are dropped on a later lookup.
    /// </summary>
    internal class SubscriberStore : ISubscriberStore
    {
        /// <summary>
        /// Object to track down logs by class.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Dictionary with the type as a key and a List of <see cref="WeakReference">WeakReferences</see> to the subscribers.
        /// </summary>
        private readonly ConcurrentDictionary<Type, List<WeakReference>> currentSubscriptions = new ConcurrentDictionary<Type, List<WeakReference>>();

        /// <summary>
        /// Add the new subscriber.
        /// </summary>
        /// <typeparam name="TMessage">Type of the message.</typeparam>
        /// <param name="subscriber">The target to add.</param>
        public void Add<TMessage>(ISubscriber<TMessage> subscriber)
        {
            Type type = typeof(TMessage);
            WeakReference weakReference = new WeakReference(subscriber);
            // Keyed by the exact message type given at subscribe time, so a subscriber receives
            // only Publish calls made with that same type argument.
            if (this.currentSubscriptions.ContainsKey(type))
            {
                List<WeakReference> subscribers = this.currentSubscriptions[type];

                lock (subscribers)
                {
                    if (!subscribers.Contains(weakReference))
                    {
                        logger.Debug("Extending listener of type '{0}' with new subscriptions.", type);
                        subscribers.Add(weakReference);
                    }
                }
            }
            else
            {
                logger.Debug("Adding new listener of type '{0}' to subscriptions.", type);
                if (!this.currentSubscriptions.TryAdd(type, new List<WeakReference> { weakReference }))
                {
                    this.Add(subscriber);
                }
            }
        }

        /// <summary>
        /// Retrieves all subscribers of a specific message type.
        /// </summary>
        /// <typeparam name="TMessage">Message type</typeparam>
        /// <returns>a list of targets, if there are subscribers.</returns>
        public IEnumerable<ISubscriber<TMessage>> Subscribers<TMessage>()
        {
            Type type = typeof(TMessage);

            if (!this.currentSubscriptions.ContainsKey(type))
            {
                // With no subscribers for a type, an empty array is returned and publishing does
                // nothing.
                return new ISubscriber<TMessage>[0];
            }

            List<WeakReference> subscribers;
            lock (this.currentSubscriptions[type])
            {
                subscribers = this.currentSubscriptions[type].ToList();
            }

            var subscriberList = subscribers.Where(w => w.IsAlive).Select(wr => wr.Target as ISubscriber<TMessage>).ToArray();

            // Dead references are pruned only here, so a type's list shrinks only when that type
            // is looked up.
            lock (this.currentSubscriptions[type])
            {
                foreach (var subscriber in subscribers.Where(w => !w.IsAlive).ToList())
                {
                    this.currentSubscriptions[type].Remove(subscriber);
                }
            }

            return subscriberList;
        }
    }
}
