/*
 * Shared small types: the socket open or closed state, a generic item event handler, and the
 * callback that delivers a received Envelope with a failure flag.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding
{
    using Protocol;

    internal enum WebSocketStatus
    {
        None,
        Open,
        Closed
    }

    internal delegate void ItemEventHandler<T>(object sender, ItemEventArgs<T> e);

    internal delegate void ReceivedEnvelopeCallbackDelegate(
        Envelope envelope,
        bool hasFailed);
}
