/*
 * Contract for subscribing handlers to a message type and publishing messages.
 */
namespace Tallavel.Access.SipPlugin.EventAggregator
{
    internal interface IMessageAggregator
    {
        void Subscribe<TMessage>(ISubscriber<TMessage> subscriber);

        void Publish<TMessage>(TMessage message);
    }
}
