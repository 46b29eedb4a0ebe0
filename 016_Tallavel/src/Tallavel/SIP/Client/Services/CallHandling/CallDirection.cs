namespace Tallavel.SIP.Client.Services.CallHandling
{
    /// <summary>
    /// Who started a call: sessions placed through InitiateCall are outgoing, sessions reported by
    /// the agent's CallSessionCreated are incoming.
    /// </summary>
    public enum CallDirection
    {
        Incoming,
        Outgoing
    }
}
