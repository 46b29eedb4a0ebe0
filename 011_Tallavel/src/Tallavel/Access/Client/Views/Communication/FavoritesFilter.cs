/*
 * Filter choices for favorites. None is zero, so it is the default.
 */
namespace Tallavel.Access.Client.Views.Communication
{
    internal enum FavoritesFilter
    {
        None,
        VCard,
        Automation,
        DoorOpener,
        DoorLight,
        Away,
    }
}
