/*
 * Turns a camera video availability value into WPF visibility: the bound element is shown only for
 * NoAvailableCameras and collapsed for every other value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tallavel.Access.Commons.ActiveCameraArea.Converters
{
    using Tallavel.Access.BusinessLogic.VideoHandling;

    public class VideoAvailabilityToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibilty = Visibility.Collapsed;

            // Checking for UnsetValue first skips the cast while the binding has no value yet.
            if (value != DependencyProperty.UnsetValue && ((VideoAvailability)value) == VideoAvailability.NoAvailableCameras)
            {
                visibilty = Visibility.Visible;
            }

            return visibilty;
        }

        /// <summary>
        /// Conversion is one-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
