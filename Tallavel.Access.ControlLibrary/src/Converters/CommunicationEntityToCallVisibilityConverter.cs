using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.ControlLibrary.Helpers;

namespace Tallavel.Access.ControlLibrary.Converters
{
    /// <summary>
    /// Visible when the bound communication partner can be called: it has a call number and is no group of
    /// contacts or QR code access.
    /// </summary>
    public class CommunicationEntityToCallVisibilityConverter : IValueConverter
    {
        public static CommunicationEntityToCallVisibilityConverter Instance { get; } = new CommunicationEntityToCallVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = CommunicationEntityHelper.GetEntityType(value);
            var callable = !string.IsNullOrWhiteSpace(CommunicationEntityHelper.GetCallNumber(value))
                           && type != CommunicationEntityType.Group && type != CommunicationEntityType.QrCode;
            return callable ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
