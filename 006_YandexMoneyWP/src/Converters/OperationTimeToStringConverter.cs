/*
 * Formats an operation timestamp for display, choosing the format by how many calendar days lie
 * between it and today. Days before yesterday get a day-and-month date, with the year added for
 * earlier calendar years. Yesterday and today use format strings taken from the second merged
 * resource dictionary.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Yandex.Money.WP.Converters
{
    public class OperationTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var time = System.Convert.ToDateTime(value);
            var today = DateTime.Today;
            // Only dates are compared, so a time late yesterday still gives 1. A future time gives
            // a negative count and falls through to the today format.
            var daysPast = today.Subtract(time.Date).Days;
            // This is a calendar-year difference, so an operation from late December viewed in
            // early January already counts as a past year.
            var yearsPast = today.Year - time.Year;
            if (daysPast > 1)
            {
                if (yearsPast > 0)
                {
                    return time.ToString("d MMMM yyyy");
                }
                return time.ToString("d MMMM");
            }
            if (daysPast == 1)
            {
                return time.ToString((string)Application.Current.Resources.MergedDictionaries[1]["YesterdayOperationTimeFormat"]);
            }
            return time.ToString((string)Application.Current.Resources.MergedDictionaries[1]["TodayOperationTimeFormat"]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack");
        }
    }
}
