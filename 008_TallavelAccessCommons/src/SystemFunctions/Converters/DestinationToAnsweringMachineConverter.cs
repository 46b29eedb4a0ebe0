using System;
using System.Globalization;

using System.Windows.Data;

namespace Tallavel.Access.Commons.SystemFunctions.Converters
{
    /// <summary>
    /// Converters a "Destination" to a boolean value indicating if it is an answering machine
    /// </summary>
    public class DestinationToAnsweringMachineConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns false for every input and reads none of its arguments. Converting back
            // throws NotSupportedException.
            return false;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
