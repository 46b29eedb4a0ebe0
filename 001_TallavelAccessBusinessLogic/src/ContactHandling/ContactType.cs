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

        Group
    }
}
