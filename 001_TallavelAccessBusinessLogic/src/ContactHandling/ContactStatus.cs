namespace Tallavel.Access.BusinessLogic.ContactHandling
{
    /// <summary>
    /// Unknown is last, so an unset status reads as Idle, not Unknown.
    /// </summary>
    public enum ContactStatus
    {
        Idle,

        Offline,

        Ring,

        Call,

        Busy,

        Unknown,
    }
}
