using System;
using System.Collections.Generic;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

/// <summary>
/// In-process message bus: a message goes to every subscriber of its exact type.
/// </summary>
public interface IMessageManager
{
    /// <summary>
    /// Delivers the message and returns the subscribers it reached.
    /// </summary>
    IEnumerable<object> Send(MessagingParameter args);

    void Subscribe<T>(object subscriber, Action<T> subscriptionHandler) where T : MessagingParameter;

    /// <summary>
    /// Removes every subscription of the subscriber.
    /// </summary>
    void Unsubscribe(object subscriber);

    /// <summary>
    /// Removes all subscriptions.
    /// </summary>
    void Unsubscribe();

    void Unsubscribe<T>(object subscriber);
}
