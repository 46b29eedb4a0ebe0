using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Button of the menu over a video display (e.g. screenshot).</summary>
    public class TallavelVideoMenuButton : Button
    {
        static TallavelVideoMenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelVideoMenuButton), new FrameworkPropertyMetadata(typeof(TallavelVideoMenuButton)));
        }
    }
}
