/*
 * A rounded toggle button that adds no behaviour to ToggleButton. Its whole look comes from the
 * theme style keyed by its own type, which is set in the static constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Toggle button with rounded corners.</summary>
    public class TallavelRoundedToggleButton : ToggleButton
    {
        static TallavelRoundedToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelRoundedToggleButton), new FrameworkPropertyMetadata(typeof(TallavelRoundedToggleButton)));
        }
    }
}
