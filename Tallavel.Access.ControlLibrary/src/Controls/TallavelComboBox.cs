using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>
    /// Combo box with a style variant chosen by <see cref="CustomCSS"/> ("filter": the slim filter box of the
    /// list pages) and a tool tip side.
    /// </summary>
    public class TallavelComboBox : ComboBox
    {
        public static readonly DependencyProperty CustomCSSProperty =
            DependencyProperty.Register(nameof(CustomCSS), typeof(string), typeof(TallavelComboBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ToolTipPosProperty =
            TallavelTextBox.ToolTipPosProperty.AddOwner(typeof(TallavelComboBox),
                new PropertyMetadata(ToolTipRelativePosition.Right, TallavelTextBox.OnToolTipPosChanged));

        static TallavelComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelComboBox), new FrameworkPropertyMetadata(typeof(TallavelComboBox)));
        }

        public string CustomCSS
        {
            get => (string)GetValue(CustomCSSProperty);
            set => SetValue(CustomCSSProperty, value);
        }

        public ToolTipRelativePosition ToolTipPos
        {
            get => (ToolTipRelativePosition)GetValue(ToolTipPosProperty);
            set => SetValue(ToolTipPosProperty, value);
        }
    }
}
