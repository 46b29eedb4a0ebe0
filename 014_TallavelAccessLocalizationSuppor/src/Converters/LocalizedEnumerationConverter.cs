/*
 * Converts enumeration values to localized display text, using the UIStrings key that equals the
 * value's name, and maps that text, or the bare name, back to a value.
 */
namespace Tallavel.Access.Localization.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
    using Gu.Localization;
    using Tallavel.Access.Localization.SupportedLanguages;

    /// <summary>
    /// Converts an enumeration value into the text of the <see cref="UIStrings"/> key named like the value, and that
    /// text back into the value.
    /// </summary>
    public class LocalizedEnumerationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not enums pass through as their string, and null stays null.
            if (!(value is Enum))
            {
                return value?.ToString();
            }

            return Translator.Translate(UIStrings.ResourceManager, value.ToString(), culture ?? Translator.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null || !targetType.IsEnum)
            {
                return null;
            }

            // Tries each value of the target enum in declared order. A value matches when its
            // translation in the given culture equals the text, or when its name equals the text
            // ignoring case. Null comes back when no value matches.
            return Enum.GetValues(targetType).Cast<object>()
                       .FirstOrDefault(x => string.Equals(Convert(x, typeof(string), parameter, culture) as string, text, StringComparison.CurrentCulture)
                                            || string.Equals(x.ToString(), text, StringComparison.OrdinalIgnoreCase));
        }
    }
}
