namespace Tallavel.Access.WebSocketModule.Protocol
{
    /// <summary>
    /// One message on the socket: the meta information and, in Envelope&lt;T&gt;, the payload.
    /// A plain Envelope carries no "data" at all, so commands without payload (logout, get-info)
    /// and received messages read only for their meta use this class.
    /// </summary>
    internal class Envelope
    {
        public Meta Meta { get; set; } = new Meta();
    }

    /// <summary>
    /// An envelope whose "data" holds a payload of type T. The type of a received envelope is
    /// chosen from its command (see WebSocketMessageServiceImplementation), so callers cast with
    /// CastToEnvelope.
    /// </summary>
    internal class Envelope<T> : Envelope
    {
        public T Data { get; set; }
    }
}
