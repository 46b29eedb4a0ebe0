/*
 * Names the five automation column filter choices, All through Favorites.
 */
namespace Tallavel.Access.Concierge.Views.Automation
{
    public enum ColumnFilter
    {
        All,
        DoorOpener,
        DoorLight,
        Automation,
        Favorites
    }
}
