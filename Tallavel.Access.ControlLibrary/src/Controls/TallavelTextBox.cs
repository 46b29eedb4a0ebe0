/*
 * Adds a placeholder text and a tool tip side as dependency properties for the theme style keyed
 * by this type. A change of ToolTipPos sets the tool tip placement on the same text box through
 * ToolTipService.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Text box that shows <see cref="Placeholder"/> while it is empty.</summary>
    public class TallavelTextBox : TextBox
    {
        /// <summary>
        /// With a null default, no placeholder is shown until one is set.
        /// </summary>
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(TallavelTextBox), new PropertyMetadata(null));

        /// <summary>Side on which the tool tip opens.</summary>
        public static readonly DependencyProperty ToolTipPosProperty =
            DependencyProperty.Register(nameof(ToolTipPos), typeof(ToolTipRelativePosition), typeof(TallavelTextBox),
                new PropertyMetadata(ToolTipRelativePosition.Right, OnToolTipPosChanged));

        static TallavelTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelTextBox), new FrameworkPropertyMetadata(typeof(TallavelTextBox)));
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public ToolTipRelativePosition ToolTipPos
        {
            get => (ToolTipRelativePosition)GetValue(ToolTipPosProperty);
            set => SetValue(ToolTipPosProperty, value);
        }

        /// <summary>
        /// WPF runs this only when the value changes, so the default Right never sets a placement
        /// by itself. Left maps to PlacementMode.Left, and every other value maps to
        /// PlacementMode.Right.
        /// </summary>
        internal static void OnToolTipPosChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolTipService.SetPlacement(d, (ToolTipRelativePosition)e.NewValue == ToolTipRelativePosition.Left ? PlacementMode.Left : PlacementMode.Right);
        }
    }
}
