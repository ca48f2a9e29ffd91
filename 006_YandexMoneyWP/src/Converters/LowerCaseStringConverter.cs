/*
 * Binding converter that shows any bound value as lower-case text in the binding's culture, and
 * supports only the one direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Yandex.Money.WP.Converters
{
    public class LowerCaseStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToString turns a null value into an empty string, so the ToLower call on the
            // next line does not fail on null.
            var result = System.Convert.ToString(value);
            return result.ToLower(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack");
        }
    }
}
