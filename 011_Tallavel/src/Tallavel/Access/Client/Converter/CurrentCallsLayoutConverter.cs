/*
 * Turns a boolean flag into a size number for WPF bindings, and the binding parameter picks which
 * element's size is returned. The class also returns itself as a markup extension, so XAML can use
 * it inline without declaring a resource.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Tallavel.Access.Client.Converter
{
    public class CurrentCallsLayoutConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var hasDialInfo = false;

            // A null value counts as false. Any non-null value that is not a bool makes the cast
            // throw.
            if (value != null)
            {
                hasDialInfo = (bool) value;
            }

            if (hasDialInfo)
            {
                // A parameter that is not a string becomes null here and gets the same result as
                // no parameter. Names match case-sensitively, so "calllist" falls to the default.
                // For example, true with "CallList" gives 140, and false with "Label" gives 64.
                switch (parameter as string)
                {
                    case null:
                        return 332;
                    case var name when name.Equals("CallList", StringComparison.InvariantCulture):
                        return 140;
                    case var name when name.Equals("Label", StringComparison.InvariantCulture):
                        return 48;
                    default:
                            return 332;
                }
            }
            
            switch (parameter as string)
            {
                case null:
                        return 204;
                case var name when name.Equals("CallList", StringComparison.InvariantCulture):
                        return 188;
                case var name when name.Equals("Label", StringComparison.InvariantCulture):
                        return 64;
                default: 
                        return 204;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only converts one way.
            throw new NotSupportedException();
        }
    }
}
