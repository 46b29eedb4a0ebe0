namespace Tallavel.Access.DomainLogic.Handler.CallReroutingHandler
{
    /// <summary>
    /// Delay of a delayed rerouting; the value is the number of seconds written into the rerouting
    /// value.
    /// </summary>
    public enum TimeSpanType
    {
        Inactive = 0,
        FiveSeconds = 5,
        TenSeconds = 10,
        FifteenSeconds = 15,
        TwentySeconds = 20
    }
}
