/*
 * Receives messages of one type; contravariant, so a base-type subscriber also accepts derived
 * messages.
 */
namespace Tallavel.Access.SipPlugin.EventAggregator
{
    internal interface ISubscriber<in TMessage>
    {
        void HandleMessage(TMessage message);
    }
}
