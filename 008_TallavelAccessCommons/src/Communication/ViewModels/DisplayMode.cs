namespace Tallavel.Access.Commons.Communication.ViewModels
{
    /// <summary>
    /// Enum with available display modes.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Contacts mode.
        /// </summary>
        Contacts = 0,

        /// <summary>
        /// Favorite mode.
        /// </summary>
        Favorites = 1,
    }
}
