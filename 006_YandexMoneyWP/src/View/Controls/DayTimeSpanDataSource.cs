/*
 * Data source for days, running from 1 to 365 in steps of 1 by default. Stepping recomputes only
 * the Days component through ComputeRelativeTo.
 */
using System;

namespace Yandex.Money.WP.View.Controls
{
    internal class DayTimeSpanDataSource : TimeSpanDataSourceEx
    {
        #region Constructor

        public DayTimeSpanDataSource() : base(365, 1, 1)
        {
        }

        public DayTimeSpanDataSource(int max, int min, int step) : base(max, min, step)
        {
        }

        #endregion

        #region Overrides

        protected override TimeSpan? GetRelativeTo(TimeSpan relativeDate, int delta)
        {
            // Hours, minutes and seconds are copied unchanged, e.g. 3.04:05:06 keeps 04:05:06.
            return new TimeSpan(ComputeRelativeTo(relativeDate.Days, delta), relativeDate.Hours,
                                relativeDate.Minutes, relativeDate.Seconds);
        }

        #endregion
    }
}
