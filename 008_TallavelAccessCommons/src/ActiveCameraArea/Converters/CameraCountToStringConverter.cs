namespace Tallavel.Access.Commons.ActiveCameraArea.Converters
{
    #region usings

    using System;
    using System.Globalization;
    using System.Windows.Data;

    #endregion usings

    public class CameraCountToStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts the parameter to a format which is displayed next to the "Camera" header.
        ///
        /// E.g: 5 converts to " (5)"
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null yields null rather than " ()". Any other value is formatted with its own
            // ToString.
            if (value == null)
            {
                return null;
            }

            return $" ({value})";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
