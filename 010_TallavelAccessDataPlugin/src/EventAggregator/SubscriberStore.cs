/*
 * Keeps, for each message type, a list of weak references to that type's subscribers, so the store
 * does not itself keep a subscriber alive. Add either creates the list for a new type or appends
 * to the existing list under a lock on that list. Subscribers copies the list under the same lock
 * and returns only the targets that are still alive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tallavel.Access.Logging;

namespace Tallavel.Access.DataPlugin.EventAggregator
{
    internal class SubscriberStore : ISubscriberStore
    {
        private readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by the TMessage type argument. Each list is guarded by locking the list object
        /// itself.
        /// </summary>
        private readonly ConcurrentDictionary<Type, List<WeakReference>> currentSubscriptions =
            new ConcurrentDictionary<Type, List<WeakReference>>();

        public void Add<TMessage>(ISubscriber<TMessage> subscriber)
        {
            var messageType = typeof(TMessage);
            var wr = new WeakReference(subscriber);

            if (currentSubscriptions.ContainsKey(messageType))
            {
                var existingSubscriptions = currentSubscriptions[messageType];

                lock (existingSubscriptions)
                {
                    if (!existingSubscriptions.Contains(wr))
                    {
                        logger.Debug($"Extending listener of type '{messageType}' with new subscriptions.");
                        existingSubscriptions.Add(wr);
                    }
                }
            }
            else
            {
                logger.Debug($"Adding new listener of type '{messageType}' to subscriptions.");
                // If another thread stored a list for this type between the ContainsKey check and
                // here, TryAdd fails. The recursive call then takes the append branch.
                if (!currentSubscriptions.TryAdd(messageType, new List<WeakReference> {wr}))
                    Add(subscriber);
            }
        }

        public IEnumerable<ISubscriber<TMessage>> Subscribers<TMessage>()
        {
            var messageType = typeof(TMessage);
            if (!currentSubscriptions.ContainsKey(messageType)) return new ISubscriber<TMessage>[] { };
            List<WeakReference> subscriptions;
            lock (currentSubscriptions[messageType])
                subscriptions = currentSubscriptions[messageType].ToList();
            // Built from the copy taken under the lock, so later changes to the stored list do not
            // affect the returned array.
            var result = subscriptions
                .Where(w => w.IsAlive)
                .Select(wr => wr.Target as ISubscriber<TMessage>)
                .ToArray();

            foreach (var reference in subscriptions.Where(w => !w.IsAlive).ToList())
                subscriptions.Remove(reference);
            return result;
        }
    }
}
