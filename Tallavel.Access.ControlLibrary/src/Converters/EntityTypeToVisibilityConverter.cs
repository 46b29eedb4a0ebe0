using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.ControlLibrary.Helpers;

namespace Tallavel.Access.ControlLibrary.Converters
{
    /// <summary>
    /// Visible when the bound communication partner is of the <see cref="CommunicationEntityType"/> given as
    /// parameter, collapsed otherwise (one icon per kind, only the matching one shows).
    /// </summary>
    public class EntityTypeToVisibilityConverter : IValueConverter
    {
        public static EntityTypeToVisibilityConverter Instance { get; } = new EntityTypeToVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = CommunicationEntityHelper.GetEntityType(value);
            return type != null && type == CommunicationEntityHelper.GetEntityType(parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
