namespace Tallavel.Access.DomainLogic.Handler.VCardHandler
{
    /// <summary>
    /// Kind of a contact; the values follow the server's VCardType one to one, so a contact's type
    /// converts by value. The names after the first of a value are those the contact lists,
    /// filters, context menus and settings pages use for the same kind.
    /// </summary>
    public enum VCardViewModelType
    {
        /// <summary>
        /// A resident or user of the installation.
        /// </summary>
        Intern = 0,
        Internal = Intern,
        User = Intern,

        /// <summary>
        /// A door station (with opener and light); it takes no forwarded calls.
        /// </summary>
        Door = 1,
        Doors = Door,
        Community = Door,
        Resident = Door,
        Program = Door,
        VirtualOwner = Door,
        Room = Door,

        /// <summary>
        /// An external contact of the user's address book, addressed by its call number.
        /// </summary>
        Extern = 2,
        External = Extern,
        ExternalContact = Extern,
        Guest = Extern,
        Contact = Extern,

        /// <summary>
        /// A concierge (porter's desk).
        /// </summary>
        Concierge = 3,
        Concierges = Concierge,

        /// <summary>
        /// A desk client of a resident.
        /// </summary>
        Client = 4,
        Admin = Client,
        Conference = Client,
        Other = Client,

        Group = 5,
        Groups = Group,
        ExternalGroup = Group,

        /// <summary>
        /// An entry that is no call party; it is identified by its call number.
        /// </summary>
        Light = 6,
        Assistant = Light,
        Class = Light,

        /// <summary>
        /// The user's own card on a touch panel.
        /// </summary>
        Access = 7,

        /// <summary>
        /// The user's own card.
        /// </summary>
        Mobile = 8,
        Profile = Mobile,
        SelfChip = Mobile,
        AccountUser = Mobile,
        Email = Mobile
    }
}
