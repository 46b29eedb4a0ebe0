/*
 * Filter choices for a column. All is zero, so it is the default.
 */
namespace Tallavel.Access.Client.Views.Automation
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
