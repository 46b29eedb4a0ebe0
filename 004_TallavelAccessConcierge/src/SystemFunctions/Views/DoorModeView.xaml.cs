/*
 * Door mode filter choices; All is zero, the enum default.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.SystemFunctions.Views
{
    public enum DoorModeFilter
    {
        All = 0,
        MatikActive = 1,
        Favorites = 2
    }
}
