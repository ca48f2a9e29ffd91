/*
 * Upper-cases a bound value using the binding's culture for display; ConvertBack throws, so only
 * one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Yandex.Money.WP.Converters
{
    /// <summary>
    /// Конвертер текста (строки) в строку в верхнем регистре.
    /// </summary>
    public class UpperCaseStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToString maps null to an empty string, so a null value returns "".
            var input = System.Convert.ToString(value);
            return input.ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack");
        }
    }
}
