namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    /// Which cameras the camera scan shows: all, the favourites, or the user's scan list (named
    /// Custom on the concierge's camera settings page).
    /// </summary>
    public enum ScanMode
    {
        AllCameras = 0,
        FavoritesOnly = 1,
        CustomList = 2,
        Custom = CustomList
    }
}
