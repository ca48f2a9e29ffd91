using System;
using System.Globalization;
using System.Windows.Data;
using Yandex.Money.API;

namespace Yandex.Money.WP.Converters
{
    /// <summary>
    /// Конвертер текста (строки) в число.
    /// </summary>
    public class TextToSumConverter : IValueConverter
    {
        #region IValueConverter implementation

        /// <summary>
        /// Преобразует строку в число.
        /// </summary>
        /// <param name="value">Исходное значение строки.</param>
        /// <param name="targetType">Тип числа: decimal, float или double.</param>
        /// <param name="parameter">Параметры конвертации (не используется).</param>
        /// <param name="culture">Культура (не используется).</param>
        /// <returns>Возвращает число.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToString turns null into an empty string, so a missing value parses as
            // nothing and yields zero rather than throwing.
            string input = System.Convert.ToString(value);
            decimal resultSum;
            // Text that fails to parse after normalisation gives 0 instead of an error, so bad
            // input reads as a zero sum.
            return decimal.TryParse(SumUtils.NormalizeSumString(input), out resultSum) ? resultSum : new decimal();
        }

        /// <summary>
        /// Преобразует число в строку.
        /// </summary>
        /// <param name="value">Число для конвертации в строку.</param>
        /// <param name="targetType">Тип строки: string.</param>
        /// <param name="parameter">Параметры конвертации (не используется).</param>
        /// <param name="culture">Культура (не используется).</param>
        /// <returns>Возвращает строку для заданного числа.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal result = System.Convert.ToDecimal(value);
            // Zero is returned as the literal "0"; other values use the invariant culture, so the
            // separator is always a dot, e.g. 12.5m gives "12.5".
            if (result != default(decimal))
            {
                return result.ToString(CultureInfo.InvariantCulture);
            }
            return "0";
        }

        #endregion
    }
}
