/*
 * A WPF binding converter whose Convert gives false for every input and whose ConvertBack throws
 * NotSupportedException, so it only works in one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tallavel.Access.Commons.SystemFunctions.Converters
{
    public class DestinationToForwardingConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
