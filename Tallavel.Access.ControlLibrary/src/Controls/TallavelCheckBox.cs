using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Check box in the look of the library.</summary>
    public class TallavelCheckBox : CheckBox
    {
        static TallavelCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelCheckBox), new FrameworkPropertyMetadata(typeof(TallavelCheckBox)));
        }
    }
}
