/*
 * Item types bound into the three date lists: a year number, a month with its number text and
 * culture month name, and a day with number text and a weekday name. Only DayItem raises
 * PropertyChanged, since UpdateDays keeps its items across month and year changes and updates
 * their DayName in place.
 */
using System.ComponentModel;
using System.Globalization;

namespace C1.Phone
{
	class YearItem
	{
		public YearItem(int yearNumber)
		{
			this.YearNumber = yearNumber;
		}

		public int YearNumber
		{
			get;
			private set;
		}
	}

	class MonthItem
	{
		public MonthItem(int monthNumber, string format, CultureInfo culture)
		{
			this.Month = monthNumber;
			// The format is "D2" or "N0" as chosen in UpdateMonths, giving "03" or "3" for March.
			this.MonthNumber = monthNumber.ToString(format);
			// The name comes from the culture passed in, so it matches the culture used for the
			// number format.
			this.MonthName = culture.DateTimeFormat.GetMonthName(this.Month);
		}

		public int Month
		{
			get;
			private set;
		}

		public string MonthNumber
		{
			get;
			private set;
		}

		public string MonthName
		{
			get;
			private set;
		}
	}

	class DayItem : INotifyPropertyChanged
	{
		string _dayName = "";

		public DayItem(int dayNumber, string format)
		{
			this.Day = dayNumber;
			this.DayNumber = dayNumber.ToString(format);
		}

		public int Day
		{
			get;
			private set;
		}

		public string DayNumber
		{
			get;
			private set;
		}

		public string DayName
		{
			get { return _dayName; }
			set
			{
				// Raises the event only on a real change, so renaming a day to the same weekday
				// notifies nothing.
				if (_dayName != value)
				{
					_dayName = value;
					this.RaisePropertyChanged("DayName");
				}
			}
		}
		protected void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
