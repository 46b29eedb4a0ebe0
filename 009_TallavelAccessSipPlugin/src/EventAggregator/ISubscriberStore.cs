/*
 * Holds added subscribers and lists those registered for a given message type.
 */
using System.Collections.Generic;

namespace Tallavel.Access.SipPlugin.EventAggregator
{
    internal interface ISubscriberStore
    {
        void Add<TMessage>(ISubscriber<TMessage> subscriber);

        IEnumerable<ISubscriber<TMessage>> Subscribers<TMessage>();
    }
}
