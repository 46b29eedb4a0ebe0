using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Tallavel.Access.Client.Converter
{
    /// <summary>
    /// True when the bound value equals the converter parameter: a radio button shows which value of a view model's
    /// mode is set. One way only, the radio button's command sets the mode. ProvideValue returns this instance, so
    /// XAML uses the converter inline.
    /// </summary>
    public class EqualsParameterConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
