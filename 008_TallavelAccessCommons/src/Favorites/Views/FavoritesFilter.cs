namespace Tallavel.Access.Commons.Favorites.Views
{
    /// <summary>
    /// Enum for showing favorites filtered.
    /// </summary>
    internal enum FavoritesFilter
    {
        /// <summary>
        /// No filter.
        /// </summary>
        None = 0,

        /// <summary>
        /// Contact favorites filter.
        /// </summary>
        Contact = 1,

        /// <summary>
        /// Doormatic favorites filter.
        /// </summary>
        Doormatic = 2,

        /// <summary>
        /// Automation favorites filter.
        /// </summary>
        Automation = 3,

        /// <summary>
        /// Door opener favorites filter.
        /// </summary>
        DoorOpener = 4,

        /// <summary>
        /// Door light favorites filter.
        /// </summary>
        DoorLight = 5,
    }
}
