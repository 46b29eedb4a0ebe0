namespace Tallavel.Access.DomainLogic.Handler.AudioReplayHandler
{
    /// <summary>
    /// What a ring tone mapping applies to: one call number (Unique, named Contact in the ring
    /// tone assignment settings) or all calls of a kind.
    /// </summary>
    public enum RingToneTypeMapping
    {
        Unique = 0,
        Contact = Unique,

        Internal = 1,
        Door = 2,
        StoreyCall = 3
    }
}
