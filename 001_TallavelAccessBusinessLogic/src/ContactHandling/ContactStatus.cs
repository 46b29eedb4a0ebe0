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

        // Names the view models use. States of devices and doors the presence never reports get
        // values of their own.
        Available = Idle,
        NotAvailable = Offline,
        Calling = Call,
        OutOfOrder = 6,
        OutOfRange = 7,
        EntranceLocked = 8,
        Intercom = 9,
        NoIntercom = 10,
    }
}
