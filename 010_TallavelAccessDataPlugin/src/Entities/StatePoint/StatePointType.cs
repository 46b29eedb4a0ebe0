namespace Tallavel.Access.DataPlugin.Entities.StatePoint
{
    public enum StatePointType
    {
        /// <summary>
        /// Default is 0, the value left when "type" is absent.
        /// </summary>
        Default = 0,
        Bool = 1,
        Door = 2,
        Light = 3,
        Dnd = 4,
        Redir = 5,
        Presence = 6,
        Camera = 7,
        Doormatic = 8,
        // Wireless inputs that are only read, plain or critical.
        ReadWireless = 9,
        ReadCriticalWireless = 10,
        // Names the business logic uses for the same members.
        Switch = Bool,
        Redirection = Redir,
    }
}
