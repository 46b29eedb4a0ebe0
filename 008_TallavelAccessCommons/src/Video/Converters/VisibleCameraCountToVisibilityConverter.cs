/*
 * Multi-value WPF converter that hides an element once the visible camera count reaches the
 * maximum. The first bound value is the visible count and the second is the maximum.
 */
namespace Tallavel.Access.Commons.Video.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class VisibleCameraCountToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null when either of the first two values is null or still unset, which
            // happens while the bindings are not yet resolved.
            if (values == null || values[0] == null || values[1] == null ||
                values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return null;
            }

            // Both values must be boxed ints, or these casts throw.
            var visibleCameraCount = (int)values[0];
            var maximumCameraCount = (int)values[1];

            // For example, 3 visible of 4 gives Visible, and 4 of 4 gives Collapsed. Any unequal
            // pair, including a count above the maximum, gives Visible.
            return visibleCameraCount == maximumCameraCount
                       ? Visibility.Collapsed
                       : Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
