/*
 * Converts a bound value to a WPF Visibility: non-null shows and null collapses, and any converter
 * parameter swaps the two. Each result is also written to the console.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Tallavel.Access.Commons.TallavelConnect.Converters
{
  public class NotNullToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var isNotNull = value != null;
      // Only the presence of a parameter counts, so even "false" or an empty string inverts the
      // result.
      var isInvert = parameter != null;
      Visibility returnValue;
      if (isInvert)
      {
        returnValue = isNotNull ? Visibility.Collapsed : Visibility.Visible;
      }
      else
      {
        returnValue = isNotNull ? Visibility.Visible : Visibility.Collapsed;
      }

      Console.WriteLine("Returned value '{0}', source inverted '{1}'", returnValue, isInvert);
      return returnValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
