using System.Windows;
using System.Windows.Controls.Primitives;

namespace Tallavel.Access.ControlLibrary.Views
{
    /// <summary>
    /// View of one entry of the <see cref="Controls.TallavelShortcutBar"/>: a toggle showing the entry's name and
    /// date, its checked state bound to the entry's IsChecked.
    /// </summary>
    public class ShortcutView : ToggleButton
    {
        static ShortcutView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShortcutView), new FrameworkPropertyMetadata(typeof(ShortcutView)));
        }
    }
}
