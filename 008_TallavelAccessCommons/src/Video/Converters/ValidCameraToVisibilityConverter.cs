/*
 * One-way WPF converter that shows an element only for a camera view model whose Id is not empty.
 * Null, any other type, or an empty Id all collapse the element.
 */
namespace Tallavel.Access.Commons.Video.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Tallavel.Access.BusinessLogic.VideoHandling;

    public class ValidCameraToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is CameraViewModel cvm))
            {
                return Visibility.Collapsed;
            }

            return string.IsNullOrEmpty(cvm.Id) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Throws if called, so the converter supports only one-way bindings.
            throw new NotImplementedException();
        }
    }
}
