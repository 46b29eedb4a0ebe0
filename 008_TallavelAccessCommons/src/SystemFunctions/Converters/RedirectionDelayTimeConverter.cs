/*
 * Converts a delay in seconds to a localized label and back for WPF bindings. Convert sorts the
 * integer into one of four TimeSpanType members, or the default member. It hands that member to
 * LocalizedEnumerationConverter with the resource name "Tallavel.Access.Commons". ConvertBack runs
 * the same converter in reverse and casts the member it gets back to int.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.Localization.Converters;

namespace Tallavel.Access.Commons.SystemFunctions.Converters
{
    /// <summary>
    /// Converts a value for the redirection delay time from seconds to a human readable string
    /// </summary>
    public class RedirectionDelayTimeConverter : IValueConverter
    {
        #region fields

        /// <summary>
        /// Converts from enumeration-language-dependent user-defined strings into enumeration values (both user defined and Enum types)
        /// and vice-versa.
        /// </summary>
        readonly LocalizedEnumerationConverter enumConverter = new LocalizedEnumerationConverter();

        #endregion //fields

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts at the default member, which is the result for null, non-int and out-of-range
            // input.
            var time = default(TimeSpanType);

            // The as-cast only succeeds for a boxed int. A boxed long or a string gives null and
            // takes the default label.
            var intVal = value as int?;
            if (intVal == null)
            {
                return enumConverter.Convert(time, typeof (string), "Tallavel.Access.Commons", culture);
            }

            var intValue = intVal.Value;
            // The ranges round to the nearest 5-second step. For example, 9 falls in (7, 12] and
            // maps to TimeSpanAfter10Seconds, and 17 maps to TimeSpanAfter15Seconds.
            if (intValue > 0 && intValue <= 7)
            {
                time = TimeSpanType.TimeSpanAfter5Seconds;
            }
            else if (intValue > 7 && intValue <= 12)
            {
                time = TimeSpanType.TimeSpanAfter10Seconds;
            }
            else if (intValue > 12 && intValue <= 17)
            {
                time = TimeSpanType.TimeSpanAfter15Seconds;
            }
            else if (intValue > 17 && intValue <= 22)
            {
                time = TimeSpanType.TimeSpanAfter20Seconds;
            }
            else
            {
                // Zero, negative values and anything above 22 land here. For example, 30 shows the
                // default label.
                time = default(TimeSpanType);
            }

            return enumConverter.Convert(time, typeof(string), "Tallavel.Access.Commons", culture);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }

            // If the string is not recognized, the result is not a TimeSpanType, and the method
            // gives 0 below.
            object result = enumConverter.ConvertBack(value, typeof(TimeSpanType), "Tallavel.Access.Commons", culture);

            if (!(result is TimeSpanType))
            {
                return 0;
            }

            switch ((TimeSpanType) result)
            {
                // default(TimeSpanType) must differ from the four named members, or these case
                // labels would not compile. A label produced from the default member therefore
                // round-trips to 0.
                case default(TimeSpanType):
                    return 0;
                case TimeSpanType.TimeSpanAfter5Seconds:
                    // The returned number is the enum member's own integer value, not the range
                    // bounds used in Convert.
                    return (int)TimeSpanType.TimeSpanAfter5Seconds;
                case TimeSpanType.TimeSpanAfter10Seconds:
                    return (int)TimeSpanType.TimeSpanAfter10Seconds;
                case TimeSpanType.TimeSpanAfter15Seconds:
                    return (int)TimeSpanType.TimeSpanAfter15Seconds;
                case TimeSpanType.TimeSpanAfter20Seconds:
                    return (int)TimeSpanType.TimeSpanAfter20Seconds;
                default:
                    return 0;
            }
        }
    }
}
