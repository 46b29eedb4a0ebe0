namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public enum ServerContactType
    {
        Intern = 0,

        Door = 1,

        /// <summary>
        /// Extern switches ContactDto's Key to the call number and drops "type" on write.
        /// </summary>
        Extern = 2,

        Concierge = 3,

        Client = 4,

        Group = 5,
        Visitor = 6,
        // Call outcomes the business logic maps onto its call types; the server's "class" and
        // "type" fields do not carry them.
        Missed = 7,
        Done = 8,
        Failed = 9
    }
}
