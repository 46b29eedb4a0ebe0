using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Editable combo box that completes the typed text from its items.</summary>
    public class TallavelAutoCompleteComboBox : ComboBox
    {
        static TallavelAutoCompleteComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelAutoCompleteComboBox), new FrameworkPropertyMetadata(typeof(TallavelAutoCompleteComboBox)));
        }
    }
}
