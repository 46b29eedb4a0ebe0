/*
 * Converts an int index to true when it equals the integer in the converter parameter, parsed with
 * the invariant culture; for example, index 2 with parameter "2" gives true. Converting back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tallavel.Access.Commons.Video.Converters
{
    public class IndexToSelectionConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var index = (int) value;
            var selectionId = int.Parse((string)parameter, CultureInfo.InvariantCulture);

            return index == selectionId;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
