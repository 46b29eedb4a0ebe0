/*
 * Subscribers register per message type; Publish takes a synchronously flag that defaults to
 * false.
 */
namespace Tallavel.Access.DataPlugin.EventAggregator
{
    internal interface IMessageAggregator
    {
        void Subscribe<TMessage>(ISubscriber<TMessage> subscriber);

        void Publish<TMessage>(TMessage message, bool synchronously = false);
    }
}
