namespace Tallavel.SIP.Client.Services.Registration
{
    /// <summary>
    /// The transport SIP signalling uses towards the server: plain UDP (port 5060) or TLS (5061).
    /// </summary>
    public enum TransportType
    {
        Udp,
        Tls
    }
}
