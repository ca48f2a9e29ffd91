/*
 * A looping-selector data source that steps only the hours part of a TimeSpan, from 0 to 23 by one
 * by default. Days, minutes and seconds are kept unchanged.
 */
using System;

namespace Yandex.Money.WP.View.Controls
{
	internal class HourTimeSpanDataSource : TimeSpanDataSourceEx
	{
		public HourTimeSpanDataSource()
			: base(23, 0, 1)
		{
		}

		public HourTimeSpanDataSource(int max, int min, int step)
			: base(max, min, step)
		{
		}

		protected override TimeSpan? GetRelativeTo(TimeSpan relativeDate, int delta)
		{
			return new TimeSpan(relativeDate.Days, ComputeRelativeTo(relativeDate.Hours, delta), relativeDate.Minutes, relativeDate.Seconds);
		}
	}
}
