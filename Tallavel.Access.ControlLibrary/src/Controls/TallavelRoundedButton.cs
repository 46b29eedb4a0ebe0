/*
 * Registers seven dependency properties for the button's theme style, which is looked up by this
 * type's key: one for the background, one for the shadow and five for the icon. Every property
 * goes through one generic helper that takes the property's type from its default value, and each
 * wrapper only casts what GetValue returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>
    /// Button with rounded corners. <see cref="BgActive"/> is its background, <see cref="ShadowActive"/> adds a
    /// drop shadow, and <see cref="IconData"/> draws an icon before the content, filled with
    /// <see cref="IconFill"/> and with <see cref="IconHover"/> while the mouse is over the button.
    /// </summary>
    public class TallavelRoundedButton : Button
    {
        public static readonly DependencyProperty BgActiveProperty = Register<Brush>(nameof(BgActive), null);
        public static readonly DependencyProperty ShadowActiveProperty = Register(nameof(ShadowActive), false);
        public static readonly DependencyProperty IconDataProperty = Register<Geometry>(nameof(IconData), null);
        public static readonly DependencyProperty IconFillProperty = Register<Brush>(nameof(IconFill), null);
        public static readonly DependencyProperty IconHoverProperty = Register<Brush>(nameof(IconHover), null);
        /// <summary>
        /// A NaN default leaves the icon size unset; in WPF, NaN bound to a Width or Height means
        /// the size is set by layout.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty = Register(nameof(IconHeight), double.NaN);
        public static readonly DependencyProperty IconWidthProperty = Register(nameof(IconWidth), double.NaN);

        /// <summary>
        /// Overriding the default style key makes WPF use the theme style keyed by this type;
        /// without it the control would look like a plain Button.
        /// </summary>
        static TallavelRoundedButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelRoundedButton), new FrameworkPropertyMetadata(typeof(TallavelRoundedButton)));
        }

        public Brush BgActive
        {
            get => (Brush)GetValue(BgActiveProperty);
            set => SetValue(BgActiveProperty, value);
        }

        public bool ShadowActive
        {
            get => (bool)GetValue(ShadowActiveProperty);
            set => SetValue(ShadowActiveProperty, value);
        }

        public Geometry IconData
        {
            get => (Geometry)GetValue(IconDataProperty);
            set => SetValue(IconDataProperty, value);
        }

        public Brush IconFill
        {
            get => (Brush)GetValue(IconFillProperty);
            set => SetValue(IconFillProperty, value);
        }

        public Brush IconHover
        {
            get => (Brush)GetValue(IconHoverProperty);
            set => SetValue(IconHoverProperty, value);
        }

        public double IconHeight
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }

        public double IconWidth
        {
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        /// <summary>
        /// T sets both the registered property type and the type of the default.
        /// Register(nameof(IconHeight), double.NaN) therefore gives a double property. A null
        /// default needs the type argument written out, as in Register&lt;Brush&gt;, because null
        /// alone carries no type.
        /// </summary>
        private static DependencyProperty Register<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(TallavelRoundedButton), new PropertyMetadata(defaultValue));
    }
}
