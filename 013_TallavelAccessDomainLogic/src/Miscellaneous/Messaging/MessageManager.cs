/*
 * Holds subscriptions as MessagingSubscriber entries and delivers each sent message synchronously
 * to the entries registered for its exact runtime type. Subscribers are identified by object
 * reference. Subscribe uses that reference to avoid duplicates, and the Unsubscribe overloads use
 * it to remove entries.
 */
using Tallavel.Basics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

internal sealed class MessageManager : IMessageManager
{
    private readonly ConcurrentCollection<MessagingSubscriber> subscribers_ = new();

    public IEnumerable<object> Send(MessagingParameter args)
    {
        if (args == null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        // The type match is exact, so a message subclass does not reach subscribers of its base
        // type. The ToArray snapshot keeps subscriptions that a handler adds or removes during
        // delivery from affecting this send.
        var activeSubscribers =
            subscribers_.Where(x => x.MessageType == args.GetType() && x.Handler != null).ToArray();

        foreach (var subscriber in activeSubscribers)
        {
            // If a handler throws, delivery to the remaining subscribers stops and the exception
            // leaves Send.
            subscriber.Handler(args);
        }

        return activeSubscribers.Select(x => x.Subscriber);
    }

    public void Subscribe<T>(object subscriber, Action<T> subscriptionHandler) where T : MessagingParameter
    {
        if (subscriber == null)
        {
            throw new ArgumentNullException(nameof(subscriber));
        }

        if (subscriptionHandler == null)
        {
            throw new ArgumentNullException(nameof(subscriptionHandler));
        }

        // Adds an entry only if this subscriber has none for T yet; a repeated call keeps the
        // original handler.
        if (subscribers_.All(x => x.Subscriber != subscriber || x.MessageType != typeof(T)))
        {
            subscribers_.Add(
                new MessagingSubscriber
                {
                    MessageType = typeof(T),
                    Handler = x => subscriptionHandler(x as T),
                    Subscriber = subscriber
                }
            );
        }
    }

    public void Unsubscribe(object subscriber)
    {
        if (subscriber == null)
        {
            throw new ArgumentNullException(nameof(subscriber));
        }

        subscribers_.Remove(x => x.Subscriber == subscriber);
    }

    public void Unsubscribe()
    {
        subscribers_.Clear();
    }

    public void Unsubscribe<T>(object subscriber)
    {
        if (subscriber == null)
        {
            throw new ArgumentNullException(nameof(subscriber));
        }

        subscribers_.Remove(x => x.Subscriber == subscriber && x.MessageType == typeof(T));
    }
}
