using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Radio button of the menu over a video display (e.g. single/dual/quad video).</summary>
    public class TallavelVideoMenuRadioButton : RadioButton
    {
        static TallavelVideoMenuRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelVideoMenuRadioButton), new FrameworkPropertyMetadata(typeof(TallavelVideoMenuRadioButton)));
        }
    }
}
