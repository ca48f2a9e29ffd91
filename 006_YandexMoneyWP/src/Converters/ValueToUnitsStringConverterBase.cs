/*
 * Picks one of three unit-word string resources for an integer bound value. The abstract base
 * builds a key from ResourceNameBase plus suffix 1, 2 or 3 and reads it from the second merged
 * resource dictionary. The two subclasses only supply the key prefix for hours and minutes.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Yandex.Money.WP.Converters
{
    // конвертирует значение в строку с измрением
    public abstract class ValueToUnitsStringConverterBase : IValueConverter
    {
        // имя для шаблона строки измерения
        protected abstract String ResourceNameBase { get; }

        // выполняет конвертацию значения в ресурс строки с измерением
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int intVal;

            // A null value converts to 0 and so ends up with suffix 3.
            intVal = System.Convert.ToInt32(value);

            // Any value whose last two digits are 11 through 19 takes suffix 3, whatever its last
            // digit. For example, 112 gives 12 and so suffix 3, while 121 gives 21 and falls
            // through to the switch.
            if ((intVal % 100 > 10) && (intVal % 100 < 20))
                return Application.Current.Resources.MergedDictionaries[1][ResourceNameBase + "3"];

            // Otherwise the last digit decides: 1 gives suffix 1 (21), 2 to 4 give suffix 2 (23),
            // and anything else, including 0 and negative remainders such as -1 % 10, gives suffix
            // 3.
            switch (intVal % 10)
            {
                case 1:
                    return Application.Current.Resources.MergedDictionaries[1][ResourceNameBase + "1"];

                case 2:
                case 3:
                case 4:
                    return Application.Current.Resources.MergedDictionaries[1][ResourceNameBase + "2"];

                default:
                    return Application.Current.Resources.MergedDictionaries[1][ResourceNameBase + "3"];
            }
        }

        // обратная конвертация реализована не будет    
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack");
        }
    }

    // Конвертация часов в строку с измерением
    public class HoursToUnitsStringConverter : ValueToUnitsStringConverterBase
    {
        protected override String ResourceNameBase { get { return "HourString"; } }
    }

    // Конвертация минут в строку с измерением
    public class MinutesToUnitsStringConverter : ValueToUnitsStringConverterBase
    {
        protected override String ResourceNameBase { get { return "MinuteString"; } }
    }
}
