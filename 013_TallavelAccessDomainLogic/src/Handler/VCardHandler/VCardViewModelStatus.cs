namespace Tallavel.Access.DomainLogic.Handler.VCardHandler
{
    /// <summary>
    /// Presence of a contact; the values follow the server's VCardStatus one to one (Idle,
    /// Offline, Ring, Call, Busy, DND), so a contact's status converts by value.
    /// </summary>
    public enum VCardViewModelStatus
    {
        Available = 0,

        Offline = 1,
        NotRegistered = Offline,

        Calling = 2,

        InCall = 3,

        Busy = 4,

        DoNotDisturb = 5
    }
}
