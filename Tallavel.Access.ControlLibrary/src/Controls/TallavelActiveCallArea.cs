using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Area of the window that shows the active calls; derived areas add their own properties.</summary>
    public class TallavelActiveCallArea : ContentControl
    {
        static TallavelActiveCallArea()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelActiveCallArea), new FrameworkPropertyMetadata(typeof(TallavelActiveCallArea)));
        }
    }
}
