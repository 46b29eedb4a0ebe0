namespace Tallavel.Access.DataPlugin.EventAggregator
{
    /// <summary>
    /// A subscriber that handles messages of type TMessage. Contravariant like ISubscriber, so a
    /// handler of a base message type also handles every derived message.
    /// </summary>
    internal interface IHandle<in TMessage> : ISubscriber<TMessage>
    {
    }
}
