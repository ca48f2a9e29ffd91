/*
 * Turns a MoneySourceType into display text by looking up a string in the application's second
 * merged resource dictionary; ConvertBack always throws, so the converter works in one direction
 * only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Yandex.Money.API;

namespace Yandex.Money.WP.Converters
{
    /// <summary>
    /// Конвертер типа кошелька в строку для ListBox.
    /// </summary>
    public class MoneySourceTypeToStringConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other input, null included, throws InvalidCastException instead of returning a
            // fallback.
            if (!(value is MoneySourceType))
            {
                throw new InvalidCastException();
            }
            var moneySourceType = (MoneySourceType)value;
            switch (moneySourceType)
            {
                case MoneySourceType.YandexMoneyAccount:
                    // Index 1 ties this lookup to the order of MergedDictionaries in the
                    // application resources, and the keys must exist in that dictionary.
                    return Application.Current.Resources.MergedDictionaries[1]["MoneySourceTypeAccount"];
                case MoneySourceType.BankCard:
                    return Application.Current.Resources.MergedDictionaries[1]["MoneySourceTypeCard"];
                default:
                    // Values outside the two handled cases return their integer code, e.g. an
                    // undefined value 7 yields the boxed int 7.
                    return (int)moneySourceType;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack");
        }

        #endregion
    }
}
