/*
 * Data sources for a looping time-span picker that step one component through a range and wrap
 * around at its ends. The abstract base holds the range and step and computes the neighbouring
 * value. The minute source applies that value to the minutes of a TimeSpan and keeps days, hours
 * and seconds unchanged.
 */
using System;
using Coding4Fun.Phone.Controls.Toolkit;

namespace Yandex.Money.WP.View.Controls
{
    public abstract class TimeSpanDataSourceEx : DataSource<TimeSpan>
    {
        protected int Max;

        protected int Min;

        protected int Step;

        protected TimeSpanDataSourceEx(int max, int min, int step)
        {
            Max = max;
            Min = min;
            Step = step;
        }

        public override bool IsEmpty
        {
            // The source counts as empty, with no items to show, when the maximum or the step is
            // not positive.
            get { return Max <= 0 || Step <= 0; }
        }

        protected int ComputeRelativeTo(int value, int delta)
        {
            var newval = value + delta * Step;
            // A negative Min is raised to 0 for the lower end.
            var lowerMonthLimit = Math.Max(0, Min);
            // This is the highest reachable value: the lower end plus the whole steps that fit
            // below Max. With Min 0, Max 59 and Step 5 it is 55.
            var upperMonthLimit = lowerMonthLimit + (Max - lowerMonthLimit)/Step*Step;
            if (delta > 0 && newval > upperMonthLimit)
            {
                // This wraps past the top. From 55 with delta 1 and step 5, the new value 60
                // becomes 0 + (60 - 55 - 5) = 0. Going down from 0 by one step gives 55 the same
                // way.
                newval = lowerMonthLimit + (newval - upperMonthLimit - Step);
            }
            else if (delta < 0 && newval < lowerMonthLimit)
            {
                newval = upperMonthLimit - (lowerMonthLimit - newval - Step);
            }
            return newval;
        }
    }

    internal class MinuteTimeSpanDataSource : TimeSpanDataSourceEx
    {
        public MinuteTimeSpanDataSource()
            : base(59, 0, 1)
        {
        }

        public MinuteTimeSpanDataSource(int max, int min, int step)
            : base(max, min, step)
        {
        }

        protected override TimeSpan? GetRelativeTo(TimeSpan relativeDate, int delta)
        {
            return new TimeSpan(relativeDate.Days, relativeDate.Hours, ComputeRelativeTo(relativeDate.Minutes, delta), relativeDate.Seconds);
        }
    }
}
