/*
 * Time-span wrapper that adds the whole-day count as an invariant-culture string, so 2 days 5
 * hours gives "2"; a new wrapper defaults to 30 days when no value is given.
 */
using System;
using Coding4Fun.Phone.Controls.Primitives;
using System.Globalization;

namespace Yandex.Money.WP.View.Controls
{
    public class TimeSpanWrapperEx : TimeSpanWrapper
    {
        public TimeSpanWrapperEx(TimeSpan timeSpan) : base(timeSpan)
        {
        }    

        public string DayNumber
        {
            get { return TimeSpan.Days.ToString(CultureInfo.InvariantCulture); }
        }

        public override ValueWrapper<TimeSpan> CreateNew(Nullable<TimeSpan> value)
        {
            return new TimeSpanWrapperEx(value.GetValueOrDefault(TimeSpan.FromDays(30)));
        }
    }
}
