/*
 * Names three door mode filters: All, MatikActive and Favorites.
 */
namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    public enum DoorModeFilter
    {
        All,
        MatikActive,
        Favorites
    }
}
