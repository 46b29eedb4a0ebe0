/*
 * Tags each favorite added through IFavoriteHandler with its kind; None is zero, the value of an
 * unset type.
 */
namespace Tallavel.Access.BusinessLogic.FavoriteHandling
{
    public enum FavoriteItemType
    {
        None,
        Contact,
        Doormatic,
        Automation,
        Camera,
        DoNotDisturb,

        // Names the view models use.
        StatePoint = Automation,
        DoNotDisturbStateViewModel = DoNotDisturb,
    }
}
