using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Data grid in the look of the library.</summary>
    public class TallavelDataGrid : DataGrid
    {
        static TallavelDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelDataGrid), new FrameworkPropertyMetadata(typeof(TallavelDataGrid)));
        }
    }
}
