/*
 * Names the four camera filter choices, All through Scanned.
 */
namespace Tallavel.Access.Concierge.Views.Settings
{
    internal enum CameraFilter
    {
        All,
        Observable,
        Favorites,
        Scanned
    }
}
