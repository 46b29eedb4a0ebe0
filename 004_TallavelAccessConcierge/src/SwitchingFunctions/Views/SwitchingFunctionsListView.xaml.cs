/*
 * Column filter choices for the switching functions list; All is zero, the default.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.SwitchingFunctions.Views
{
    public enum ColumnFilter
    {
        All = 0,
        DoorOpener = 1,
        DoorLight = 2,
        Automation = 3,
        Favorites = 4
    }
}
