namespace Tallavel.Access.DomainLogic.Handler.CallReroutingHandler
{
    /// <summary>
    /// How a rerouting forwards: not at all (seconds 0), at once (seconds -1) or after a delay.
    /// </summary>
    public enum CallReroutingMode
    {
        Off,
        Permanent,
        Delayed
    }
}
