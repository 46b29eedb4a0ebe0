namespace ValteTo.SystemFunctions.Views
{
    /// <summary>
    /// Filter of the do-not-disturb list. All = 0 is the default value, so an unset filter shows
    /// every entry.
    /// </summary>
    internal enum DoNotDisturbFilter
    {
        All = 0,
        Favorites = 1,
        Internal = 2,
        Doors = 3,
        Concierge = 4,
        Groups = 5,
        Active = 6,
    }
}
