using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Radio button in the look of the library.</summary>
    public class TallavelRadioButton : RadioButton
    {
        static TallavelRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelRadioButton), new FrameworkPropertyMetadata(typeof(TallavelRadioButton)));
        }
    }
}
