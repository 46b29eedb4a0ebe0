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
    }
}
