using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Toggle button in the look of the library (on/off switches of the settings pages).</summary>
    public class TallavelToggleButton : ToggleButton
    {
        static TallavelToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelToggleButton), new FrameworkPropertyMetadata(typeof(TallavelToggleButton)));
        }
    }
}
