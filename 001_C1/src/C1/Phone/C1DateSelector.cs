/*
 * Edits a date through three looping lists for year, month and day, kept in step with the
 * SelectedDate dependency property. A change to SelectedDate records its year and month, resizes
 * the shared day collection to that month, moves the list selections, then reads the lists back
 * into SelectedDate. A selection change in any list does the reverse and writes a date built from
 * all three indexes. OnApplyTemplate must find all three parts before lists are touched, and it
 * orders their grid columns by the current culture's short date pattern.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Globalization;

namespace C1.Phone
{
	/// <summary>
	/// C1DateSelector for Windows Phone.
	/// </summary>
	[TemplatePart(Name = C1DateSelector.YearsListElementName, Type = typeof(C1LoopingList))]
	[TemplatePart(Name = C1DateSelector.MonthsListElementName, Type = typeof(C1LoopingList))]
	[TemplatePart(Name = C1DateSelector.DaysListElementName, Type = typeof(C1LoopingList))]
	[StyleTypedProperty(Property = "ItemStyle", StyleTargetType = typeof(C1LoopingListItem))]
	public class C1DateSelector : Control
	{
		/// <summary>
		/// Names of the required template parts, matching the TemplatePart attributes on the class.
		/// </summary>
		internal const string YearsListElementName = "YearsList";
		internal const string MonthsListElementName = "MonthsList";
		internal const string DaysListElementName = "DaysList";
		/// <summary>
		/// True once OnApplyTemplate has started and all parts were found; every method that sets
		/// list indexes or reads them into SelectedDate checks it first.
		/// </summary>
		internal bool _isLoaded;
		internal C1LoopingList _elementYearsList;
		internal C1LoopingList _elementMonthsList;
		internal C1LoopingList _elementDaysList;

		/// <summary>
		/// Stays the days list's ItemsSource for the control's lifetime; UpdateDays grows, shrinks
		/// and renames it in place.
		/// </summary>
		ObservableCollection<DayItem> _daysSource = new ObservableCollection<DayItem>();
		/// <summary>
		/// Month and year the day collection is sized for; they start at 1 so DateTime.DaysInMonth
		/// has valid input before any date arrives.
		/// </summary>
		int _month = 1;
		int _year = 1;
		/// <summary>
		/// Set while the lists follow a new SelectedDate, so their selection handlers do not write
		/// back a date mixed from the lists already moved and those not yet moved.
		/// </summary>
		bool _updatingLists;

		#region Dependency properties

		/// <summary>
		/// Identifies the SelectedDate dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedDateProperty =
			DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(C1DateSelector),
				new PropertyMetadata(OnSelectedDatePropertyChanged));

		/// <summary>
		/// Identifies the ItemStyle dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemStyleProperty =
			DependencyProperty.Register("ItemStyle", typeof(Style), typeof(C1DateSelector), null);

		/// <summary>
		/// Identifies the FirstYear dependency property.
		/// </summary>
		public static readonly DependencyProperty FirstYearProperty =
			DependencyProperty.Register("FirstYear", typeof(int), typeof(C1DateSelector),
				new PropertyMetadata(1, OnFirstYearPropertyChanged));

		/// <summary>
		/// Identifies the LastYear dependency property.
		/// </summary>
		public static readonly DependencyProperty LastYearProperty =
			DependencyProperty.Register("LastYear", typeof(int), typeof(C1DateSelector),
				new PropertyMetadata(4000, OnLastYearPropertyChanged));

		/// <summary>
		/// Gets or sets the selected date.
		/// </summary>
		public DateTime SelectedDate
		{
			get { return (DateTime)GetValue(SelectedDateProperty); }
			set { SetValue(SelectedDateProperty, value); }
		}

		private static void OnSelectedDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1DateSelector selector = d as C1DateSelector;
			DateTime oldValue = (DateTime)e.OldValue;
			selector.OnSelectedDateChanged(oldValue);
		}

		/// <summary>
		/// Gets or sets the style of the list items.
		/// </summary>
		public Style ItemStyle
		{
			get { return (Style)GetValue(ItemStyleProperty); }
			set { SetValue(ItemStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the first year shown in the years list.
		/// </summary>
		public int FirstYear
		{
			get { return (int)GetValue(FirstYearProperty); }
			set { SetValue(FirstYearProperty, value); }
		}

		private static void OnFirstYearPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1DateSelector selector = d as C1DateSelector;
			int oldValue = (int)e.OldValue;
			selector.OnFirstYearChanged(oldValue);
		}

		/// <summary>
		/// Gets or sets the last year shown in the years list.
		/// </summary>
		public int LastYear
		{
			get { return (int)GetValue(LastYearProperty); }
			set { SetValue(LastYearProperty, value); }
		}

		private static void OnLastYearPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			C1DateSelector selector = d as C1DateSelector;
			int oldValue = (int)e.OldValue;
			selector.OnLastYearChanged(oldValue);
		}

		#endregion

		#region Custom defaultValues

		void SetCustomDefaultValues()
		{
			// The property's default is DateTime.MinValue, so this set is a change and runs
			// OnSelectedDateChanged, which fills the day collection for today's month even before
			// a template exists.
			SelectedDate = DateTime.Today;
		}

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the C1DateSelector class.
		/// </summary>
		public C1DateSelector()
			: base()
		{
			DefaultStyleKey = typeof(C1DateSelector);

			SetCustomDefaultValues();
		}

		#endregion

		#region Overriden methods

		/// <summary>
		/// Called to apply the template.
		/// </summary>
		public override void OnApplyTemplate()
		{
			string templatePartErrors = string.Empty;
			base.OnApplyTemplate();

			// Set before the parts are fetched so the Update calls below may touch the lists; it
			// is cleared again if any part is missing.
			_isLoaded = true;

			this._elementYearsList = GetTemplateChild<C1LoopingList>(YearsListElementName, true, ref templatePartErrors);
			if (this._elementYearsList != null)
			{
				this.InitializeYearsListPart();
			}

			this._elementMonthsList = GetTemplateChild<C1LoopingList>(MonthsListElementName, true, ref templatePartErrors);
			if (this._elementMonthsList != null)
			{
				this.InitializeMonthsListPart();
			}

			this._elementDaysList = GetTemplateChild<C1LoopingList>(DaysListElementName, true, ref templatePartErrors);
			if (this._elementDaysList != null)
			{
				this.InitializeDaysListPart();
			}

			// A non-empty string means at least one required part was absent or of the wrong type.
			if (!string.IsNullOrEmpty(templatePartErrors))
			{
				_isLoaded = false;

				// In the designer a broken template is tolerated, but _isLoaded stays false so no
				// list index is read or written.
				if (!DesignerProperties.GetIsInDesignMode(this))
				{
					throw new InvalidOperationException(
						string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1DateSelector.\nDetails: {0}", templatePartErrors));
				}
			}
			else
			{
				OnAfterApplyTemplate();
			}
		}

		void OnAfterApplyTemplate()
		{
			int columnIndex = 0;
			// Uppercased so that patterns such as "yyyy" or "dd" match the capital letters
			// searched below.
			string formatPattern = Culture.DateTimeFormat.ShortDatePattern.ToUpperInvariant();

			// setting positions of parts
			char[] patternCharacters = new[] { 'Y', 'M', 'D' };
			C1LoopingList[] selectors = new[] { _elementYearsList, _elementMonthsList, _elementDaysList };
			// With pattern "M/D/YYYY" the months list gets column 0, days 1 and years 2.
			foreach (var s in GetSelectorsOrderedByCulturePattern(formatPattern, patternCharacters, selectors))
			{
				Grid.SetColumn(s, columnIndex++);
			}

			// Selection is applied only after every list has its items, since each index maps into
			// a filled list.
			UpdateSelectionInLists();
		}

		#endregion

		/// <summary>
		/// Read on every use, so formats follow the current culture at the moment of the call.
		/// </summary>
		private System.Globalization.CultureInfo Culture
		{
			get
			{
				return System.Globalization.CultureInfo.CurrentCulture;
			}
		}
		#region DateSelector parts initialization and managment

		private void InitializeDaysListPart()
		{
			this.ManageInput(this._elementDaysList);

			// The days list is handed the shared collection instead of a new sequence, so later
			// resizing shows up without resetting ItemsSource.
			this._elementDaysList.ItemsSource = this._daysSource;
			this._elementDaysList.SelectionChanged += OnDaysListSelectionChanged;

			UpdateDays();
		}

		private void InitializeMonthsListPart()
		{
			this.ManageInput(this._elementMonthsList);

			UpdateMonths();
			this._elementMonthsList.SelectionChanged += OnMonthsListSelectionChanged;
		}

		private void InitializeYearsListPart()
		{
			this.ManageInput(this._elementYearsList);

			UpdateYears();
			this._elementYearsList.SelectionChanged += OnYearsListSelectionChanged;
		}

		void OnYearsListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this._elementYearsList.SelectedItems.Count > 0)
			{
				_year = (_elementYearsList.SelectedItem as YearItem).YearNumber;
			}

			// The day collection must be resized for the new year before the date is written, so a
			// day index past the month's end is clamped first.
			UpdateDays();
			UpdateSelectedDate();
		}

		void OnMonthsListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_month = (_elementMonthsList.SelectedItem as MonthItem).Month;

			UpdateDays();
			UpdateSelectedDate();
		}

		void OnDaysListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateSelectedDate();
		}

		void OnFirstYearChanged(int oldValue)
		{
			// The list is rebuilt and reselected because indexes shift with FirstYear: year 2024
			// is index 2023 when FirstYear is 1 but index 24 when it is 2000.
			UpdateYears();
			UpdateSelectionInLists();
		}

		void OnLastYearChanged(int oldValue)
		{
			UpdateYears();
			UpdateSelectionInLists();
		}

		private void OnSelectedDateChanged(DateTime oldValue)
		{
			_year = SelectedDate.Year;
			_month = SelectedDate.Month;
			// Suppresses UpdateSelectedDate while the three indexes move one at a time.
			_updatingLists = true;
			UpdateDays();
			UpdateSelectionInLists();
			_updatingLists = false;
			// Read back once all three lists are set, so a year clamped into FirstYear..LastYear
			// still lands in SelectedDate.
			UpdateSelectedDate();
		}

		private void UpdateSelectionInLists()
		{
			if (_isLoaded)
			{
				// The year is clamped into FirstYear..LastYear before being offset. With FirstYear
				// 1 and year 2024 the index is 2023. SelectedDate itself is not changed by the
				// clamp.
				// Read once: each list's selection change writes SelectedDate back from all three lists.
				var date = SelectedDate;
				// With FirstYear 2000, LastYear 2010 and year 2024, Min gives 2010, Max keeps
				// 2010, and the index is 10, the last item.
				this._elementYearsList.SelectedIndex = Math.Max(this.FirstYear,
						Math.Min(this.LastYear, date.Year)) - this.FirstYear;
				this._elementMonthsList.SelectedIndex = date.Month - 1;
				this._elementDaysList.SelectedIndex = date.Day - 1;
			}
		}

		private void UpdateSelectedDate()
		{
			// Runs only when every list has a selection; year index 10 with FirstYear 2000, month
			// index 1 and day index 14 give 15 February 2010.
			if (_isLoaded && !_updatingLists && this._elementYearsList.SelectedIndex >= 0 && this._elementMonthsList.SelectedIndex >= 0 && this._elementDaysList.SelectedIndex >= 0)
			{
				this.SelectedDate = new DateTime(this._elementYearsList.SelectedIndex + FirstYear, this._elementMonthsList.SelectedIndex + 1, _elementDaysList.SelectedIndex + 1);
			}
		}

		/// <summary>
		/// Pairs each pattern letter with the list at the same position and sorts lists by where
		/// the letter first appears; argument checks run at call time, the ordering when the result
		/// is enumerated.
		/// </summary>
		private static IEnumerable<C1LoopingList> GetSelectorsOrderedByCulturePattern(string pattern, char[] patternCharacters, C1LoopingList[] selectors)
		{
			if (pattern == null)
				throw new ArgumentNullException("pattern");
			if (patternCharacters == null)
				throw new ArgumentNullException("patternCharacters");
			if (selectors == null)
				throw new ArgumentNullException("selectors");
			if (patternCharacters.Length != selectors.Length)
				throw new ArgumentException("Arrays must contain the same number of elements.");

			List<KeyValuePair<int, C1LoopingList>> selOrder = new List<KeyValuePair<int, C1LoopingList>>(patternCharacters.Length);
			for (int i = 0; i < patternCharacters.Length; i++)
			{
				// A letter absent from the pattern yields -1, and that list is then left out of
				// the order and gets no column from this.
				selOrder.Add(new KeyValuePair<int, C1LoopingList>(pattern.IndexOf(patternCharacters[i]), selectors[i]));
			}

			// process abbreviated parts by pattern
			return selOrder
				.Where(p => -1 != p.Key)
				.OrderBy(p => p.Key)
				.Select(p => p.Value)
				.Where(s => null != s);
		}

		private void UpdateYears()
		{
			if (_elementYearsList != null)
			{
				this._elementYearsList.IsVirtualizing = true;
				// Holds every year from FirstYear to LastYear inclusive, 4000 items by default; a
				// LastYear below FirstYear minus one gives a negative count, which
				// Enumerable.Range rejects.
				this._elementYearsList.ItemsSource = Enumerable.Range(FirstYear, LastYear - FirstYear + 1)
					.Select(i => new YearItem(i));
			}
		}

		private void UpdateMonths()
		{
			// A pattern with "MM" gives "D2" and month 3 shows as "03"; a single "M" gives "N0"
			// and it shows as "3".
			var monthNumberFormat = Culture.DateTimeFormat.ShortDatePattern.ToUpperInvariant().Count(c => c == 'M') > 1 ? "D2" : "N0";
			this._elementMonthsList.ItemsSource = Enumerable.Range(1, 12)
				.Select(i => new MonthItem(i, monthNumberFormat, this.Culture));
		}

		private void UpdateDays()
		{
			var dayNumberFormat = Culture.DateTimeFormat.ShortDatePattern.ToUpperInvariant().Count(c => c == 'D') > 1 ? "D2" : "N0";

			// Going from a 31-day month to February 2023 (28 days), the selected index 30 is first
			// clamped to 27, then items 31, 30 and 29 are removed from the end.
			var actualDaysCount = DateTime.DaysInMonth(_year, _month);

			if (this._daysSource.Count < actualDaysCount)
			{
				for (int i = this._daysSource.Count; i < actualDaysCount; i++)
				{
					this._daysSource.Add(new DayItem(i + 1, dayNumberFormat));
				}
			}
			else if (actualDaysCount < this._daysSource.Count)
			{
				// sync SelectedIndex by SelectedDate
				if (null != _elementDaysList)
					_elementDaysList.SelectedIndex = Math.Min(_elementDaysList.SelectedIndex, actualDaysCount - 1);
				// remove necessary days
				for (int j = this._daysSource.Count; j > actualDaysCount; j--)
				{
					this._daysSource.RemoveAt(j - 1);
				}
			}

			// Weekdays shift with month and year, so every kept item is renamed, not only the
			// added ones.
			foreach (var day in this._daysSource)
			{
				try
				{
					var dayDate = new DateTime(_year, _month, day.Day);
					day.DayName = Culture.DateTimeFormat.GetDayName(dayDate.DayOfWeek);
				}
				catch
				{
					// If the date cannot be built the day is shown without a name.
					day.DayName = "";
				}
			}

		}

		#endregion

		private void ManageInput(C1LoopingList list)
		{
			// Tracks per list whether a gesture was a tap and whether it changed the selection;
			// both flags reset when a gesture begins.
			bool tap = false;
			bool selectionChanged = false;
			var listener = C1GestureService.GetGestureListener(list);
			list.SelectionChanged += (s, e) => { selectionChanged = true; };
			listener.Tap += (s, e) => { tap = true; };
			listener.GestureBegin += (s, e) => { tap = false; selectionChanged = false; };
			listener.GestureCompleted +=
				(s, e) =>
				{
					// manage ShowUnselectedItems accordingly
					var showUnselectedItems = list._showUnselectedItems;
					// Only the list that was touched may show unselected items, and the other two
					// are always collapsed; the touched list collapses only on a tap that changed
					// nothing while its unselected items were already showing.
					var showUnselectedItemsRequested = list == this._elementDaysList && (selectionChanged || !tap || (tap && !showUnselectedItems));
					if (this._elementDaysList._showUnselectedItems != showUnselectedItemsRequested)
					{
						this._elementDaysList.ShowUnselectedItems = showUnselectedItemsRequested;
					}

					showUnselectedItemsRequested = list == this._elementMonthsList && (selectionChanged || !tap || (tap && !showUnselectedItems));
					if (this._elementMonthsList._showUnselectedItems != showUnselectedItemsRequested)
					{
						this._elementMonthsList.ShowUnselectedItems = showUnselectedItemsRequested;
					}

					showUnselectedItemsRequested = list == this._elementYearsList && (selectionChanged || !tap || (tap && !showUnselectedItems));
					if (this._elementYearsList._showUnselectedItems != showUnselectedItemsRequested)
					{
						this._elementYearsList.ShowUnselectedItems = showUnselectedItemsRequested;
					}
				};
		}

		#region Helpers

		private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
		{
			// The part goes to ApplyTemplateHelper.VerifyTemplateChild with the shared error
			// string, and the as cast returns null when the child is not of type T.
			DependencyObject child = GetTemplateChild(childName);

			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, child, required, ref errors);

			return child as T;
		}

		private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
		{
			// Looks the key up only in the given element's own resource dictionary.
			object resource = root.Resources[resourceName];
			ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
			return resource as T;
		}

		private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
		{
			return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
		}

		#endregion
	}
}
