namespace Tallavel.Access.BusinessLogic.ContactHandling
{
    /// <summary>
    /// A Concierge contact selects the concierge ring tone whatever the call type.
    /// </summary>
    public enum ContactType
    {
        Intern,

        Door,

        Extern,

        Concierge,

        Client,

        Group,

        // Names the handlers use: a normal user is an internal contact, the ASC a concierge.
        Normal = Intern,

        Asc = Concierge,

        // Items that are no address book contact: a door function, the service user's state
        // point, and the logged-on user's own redirection as a concierge or a resident.
        Doormatic = 6,

        Service = 7,

        LocalConcierge = 8,

        LocalResident = 9,

        // Names the view models use. A door station (with the door light and opener, and the camera
        // of a door) is a door; an internal user or phone is an internal contact, the information desk
        // the concierge. Call monitors and static internal numbers are types of their own.
        Internal = Intern,
        Phone = Intern,
        DoorStation = Door,
        Room = Door,
        Indoor = Door,
        Basic = Door,
        Information = Concierge,
        CallMonitor = 10,
        StaticInternal = 11,
    }
}
