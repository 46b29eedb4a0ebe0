namespace Tallavel.Access.SipPlugin.Entities
{
    /// <summary>
    /// The transport an account's SIP signaling uses.
    /// </summary>
    public enum TransportType
    {
        Udp,
        Tls,
        Tcp
    }
}
