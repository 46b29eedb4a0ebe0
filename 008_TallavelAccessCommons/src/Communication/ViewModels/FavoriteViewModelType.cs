namespace Tallavel.Access.Commons.Communication.ViewModels
{
    /// <summary>
    /// Enum with favorites types.
    /// </summary>
    public enum FavoriteViewModelType
    {
        /// <summary>
        /// Contact favorite.
        /// </summary>
        Contact = 0,

        /// <summary>
        /// Doormatic favorite.
        /// </summary>
        Doormatic = 1,

        /// <summary>
        /// Door light favorite.
        /// </summary>
        DoorLight = 2,

        /// <summary>
        /// Door opener favorite.
        /// </summary>
        DoorOpener = 3,

        /// <summary>
        /// Automation favorite.
        /// </summary>
        Automation = 4,
    }
}
