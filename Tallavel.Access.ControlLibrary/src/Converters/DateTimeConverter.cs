using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tallavel.Access.ControlLibrary.Converters
{
    /// <summary>
    /// Formats a date and time for display in the given culture: the parameter is a composite format such as
    /// "{0:g}" or a plain format such as "d"; without one the short date and time ("g") is used. Other values
    /// pass through unchanged. Back, a text is parsed in the same culture.
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        public static DateTimeConverter Instance { get; } = new DateTimeConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DateTime && value is not DateTimeOffset)
            {
                return value;
            }

            culture ??= CultureInfo.CurrentCulture;
            var format = parameter as string;
            if (string.IsNullOrEmpty(format))
            {
                format = "g";
            }

            return format.Contains('{') ? string.Format(culture, format, value) : ((IFormattable)value).ToString(format, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            DateTime.TryParse(value as string, culture ?? CultureInfo.CurrentCulture, DateTimeStyles.None, out var result)
                ? result
                : DependencyProperty.UnsetValue;
    }
}
