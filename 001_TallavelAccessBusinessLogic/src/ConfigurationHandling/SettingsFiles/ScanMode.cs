/*
 * Which cameras a scan covers: all of them, favorites only, or a custom list.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    public enum ScanMode
    {
        AllCameras,

        FavoritesOnly,

        CustomList,

        // Names the video pages use.
        Favorite = FavoritesOnly,
        Custom = CustomList
    }
}
