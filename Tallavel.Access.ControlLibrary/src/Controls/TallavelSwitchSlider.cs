using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Slider used as an off/on switch: it only takes the values 0 and 1.</summary>
    public class TallavelSwitchSlider : Slider
    {
        static TallavelSwitchSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelSwitchSlider), new FrameworkPropertyMetadata(typeof(TallavelSwitchSlider)));
        }
    }
}
