/*
 * Converts a Thickness to a single number, its Left edge, so a border's thickness can drive a
 * one-value width in one-way XAML bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Yandex.Money.WP.Converters
{
    public class BorderThicknessToStrokeThicknessConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the left edge is read, so a Thickness of (2,4,6,8) gives 2. The value must be a
            // boxed Thickness or the cast throws.
            return ((Thickness)value).Left;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no conversion from a width back to a Thickness, so bindings using this
            // converter must not be TwoWay.
            throw new NotImplementedException("ConvertBack");
        }

        #endregion
    }
}
