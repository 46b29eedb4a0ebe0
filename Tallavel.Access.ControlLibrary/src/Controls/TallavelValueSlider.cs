using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Slider for a value such as a volume, from 0 to 100 in whole steps.</summary>
    public class TallavelValueSlider : Slider
    {
        static TallavelValueSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelValueSlider), new FrameworkPropertyMetadata(typeof(TallavelValueSlider)));
        }
    }
}
