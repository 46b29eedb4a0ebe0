namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// Which part of the call list a call belongs to: Second holds the incoming calls that ring.
    /// </summary>
    public enum CallListState
    {
        First,
        Second
    }
}
