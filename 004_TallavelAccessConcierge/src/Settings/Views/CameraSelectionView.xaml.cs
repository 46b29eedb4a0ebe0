/*
 * Filter choices for camera selection; All is zero, the enum default.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Settings.Views
{
    internal enum CameraFilter
    {
        All = 0,
        Observable = 1,
        Favorites = 2,
        Scanned = 3,
    }
}
