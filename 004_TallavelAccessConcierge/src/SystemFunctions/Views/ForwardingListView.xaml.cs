/*
 * Text filter choices for the forwarding list; zero means All.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.SystemFunctions.Views
{
    public enum ColumnTextFilter
    {
        All = 0,
        Name = 1
    }
}
