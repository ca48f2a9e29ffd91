/*
 * Data source for seconds, running from 0 to 59 in steps of 1 by default. Stepping recomputes only
 * the Seconds component through ComputeRelativeTo.
 */
using System;

namespace Yandex.Money.WP.View.Controls
{
    internal class SecondTimeSpanDataSource : TimeSpanDataSourceEx
    {
        #region Constructor

        public SecondTimeSpanDataSource() : base(59, 0, 1)
        {
        }

        public SecondTimeSpanDataSource(int max, int min, int step) : base(max, min, step)
        {
        }

        #endregion

        #region Overrides

        protected override TimeSpan? GetRelativeTo(TimeSpan relativeDate, int delta)
        {
            // Days, hours and minutes are copied unchanged, e.g. 1.02:03:10 keeps 1.02:03.
            return new TimeSpan(relativeDate.Days, relativeDate.Hours, relativeDate.Minutes,
                                ComputeRelativeTo(relativeDate.Seconds, delta));
        }

        #endregion
    }
}
