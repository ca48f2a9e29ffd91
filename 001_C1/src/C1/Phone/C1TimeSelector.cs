/*
 * Lets a user pick a time of day from up to three looping lists (hours, minutes, AM/PM) and keeps
 * them in step with the SelectedTime dependency property. OnApplyTemplate fetches the three parts,
 * fills each with items formatted for the current culture, and wires selection and gesture
 * handlers. A selection change in any list rebuilds SelectedTime from all three, and a change to
 * SelectedTime pushes indexes back into the lists. The _isLoaded flag gates both directions until
 * the parts exist, and after each completed gesture at most the touched list shows its unselected
 * items.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace C1.Phone
{
    /// <summary>
    /// OnApplyTemplate fetches all three parts as required; if the verification helper reports any
    /// error, the control throws outside design mode.
    /// </summary>
    [TemplatePart(Name = HoursListElementName, Type = typeof(C1LoopingList))]
    [TemplatePart(Name = MinutesListElementName, Type = typeof(C1LoopingList))]
    [TemplatePart(Name = AMPMListElementName, Type = typeof(C1LoopingList))]
    [StyleTypedProperty(Property = "ItemStyle", StyleTargetType = typeof(C1LoopingListItem))]
    public class C1TimeSelector : Control
    {
        /// <summary>
        /// Only the Hours and Minutes components reach the lists, so days and seconds in a value
        /// are ignored there and are dropped once a list change rebuilds the value.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register("SelectedTime", typeof(TimeSpan), typeof(C1TimeSelector), new PropertyMetadata(OnSelectedTimePropertyChanged));
        /// <summary>
        /// Has no change callback; StyleTypedProperty declares it as a style for C1LoopingListItem.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register("ItemStyle", typeof(Style), typeof(C1TimeSelector), null);

        internal const string HoursListElementName = "HoursList";
        internal const string MinutesListElementName = "MinutesList";
        internal const string AMPMListElementName = "AMPMList";
        
        /// <summary>
        /// Set in OnApplyTemplate and cleared again if template errors were collected, which turns
        /// both sync directions into no-ops.
        /// </summary>
        internal bool _isLoaded = false;
        internal C1LoopingList _elementHoursList;
        internal C1LoopingList _elementMinutesList;
        internal C1LoopingList _elementAMPMList;

        private void SetCustomDefaultValues()
        {
            // Runs in the constructor while _isLoaded is still false, so it only stores the value,
            // seconds included, and touches no list.
            SelectedTime = DateTime.Now.TimeOfDay;
        }

        private bool UsesTwentyFourHourClock
        {
            get
            {
                // A long time pattern such as "h:mm:ss tt" contains the AM/PM specifier and gives
                // a 12-hour clock, while "HH:mm:ss" gives 24-hour; it is evaluated again on every
                // access.
                return !Culture.DateTimeFormat.LongTimePattern.Contains("t");
            }
        }

        void OnAfterApplyTemplate()
        {
            // The AM/PM list is hidden rather than removed, so in 24-hour mode its index is simply
            // never read or written.
            _elementAMPMList.Visibility = UsesTwentyFourHourClock ? Visibility.Collapsed : Visibility.Visible;

            // Pushes the value stored before the template existed into the freshly filled lists.
            UpdateSelectionInLists();
        }
        
        CultureInfo Culture
        {
            get
            {
                // The item text is built from this culture only when the template is applied.
                return CultureInfo.CurrentCulture;
            }
        }

        void InitializeAMPMListPart()
        {
            ManageInput(_elementAMPMList);
            _elementAMPMList.SelectionChanged += OnDaysListSelectionChanged;
            UpdateAMPM();
        }

        void InitializeMinutesListPart()
        {
            ManageInput(_elementMinutesList);
            UpdateMinutes();
            _elementMinutesList.SelectionChanged += OnMinutesListSelectionChanged;
        }

        void InitializeHoursListPart()
        {
            // ManageInput's SelectionChanged flag handler is attached before the time-updating
            // handler, and the items are set in between.
            ManageInput(_elementHoursList);
            UpdateHours();
            _elementHoursList.SelectionChanged += OnHoursListSelectionChanged;
        }

        /// <summary>
        /// All three selection handlers do the same thing: rebuild the whole time from every list's
        /// current index.
        /// </summary>
        void OnHoursListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedTime();
        }

        void OnMinutesListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedTime();
        }

        void OnDaysListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedTime();
        }

        void OnSelectedTimeChanged(TimeSpan oldValue)
        {
            UpdateSelectionInLists();
        }

        void UpdateSelectionInLists()
        {
            if (_isLoaded)
            {
                // In 12-hour mode 14:35 becomes hour index 2, AM/PM index 1 and minute index 35.
                // Noon and midnight both select index 0 in the hours list.
                // Read once: each list's selection change writes SelectedTime back from all lists.
                var time = SelectedTime;
                _elementHoursList.SelectedIndex = UsesTwentyFourHourClock ? time.Hours : time.Hours % 12;
                _elementMinutesList.SelectedIndex = time.Minutes;

                if (!UsesTwentyFourHourClock)
                {
                    // In 24-hour mode the AM/PM index is left as it is, because UpdateSelectedTime
                    // ignores it then.
                    _elementAMPMList.SelectedIndex = time.Hours < 12 ? 0 : 1;
                }
            }
        }

        /// <summary>
        /// Updates all time components of the SelectedTime value when selected index of the corresponding 
        /// component becomes changed. 
        /// </summary>
        void UpdateSelectedTime()
        {
            // A negative index means a list has no selection, so the time is left unchanged rather
            // than built from a partial selection.
            if (_isLoaded &&
                _elementHoursList.SelectedIndex >= 0 &&
                _elementMinutesList.SelectedIndex >= 0)
            {
                if (UsesTwentyFourHourClock ||
                    _elementAMPMList.SelectedIndex >= 0)
                {
                    // Hour index 2 with PM index 1 gives 2 + 12 = 14, and minute index 35 gives
                    // 14:35:00. Index 0 gives midnight with AM and noon with PM. Seconds are
                    // always zero.
                    SelectedTime = new TimeSpan(_elementHoursList.SelectedIndex + 
                                                      (UsesTwentyFourHourClock ? 0 : _elementAMPMList.SelectedIndex * 12), 
                                                _elementMinutesList.SelectedIndex, 
                                                0);
                }
            }
        }
        
        void UpdateHours()
        {
            if (_elementHoursList != null)
            {
                // Counts H or h in the uppercased short pattern: "HH:mm" has two and yields "D2",
                // so 7 shows as "07". "h:mm tt" has one and yields "N0", so 7 shows as "7".
                var hourNumberFormat = Culture.DateTimeFormat.ShortTimePattern.ToUpperInvariant().Count(c => c == 'H') > 1 ? "D2" : "N0";
                // Items run 0–23 or 0–11, so each item's value equals its index, which both sync
                // methods rely on. Select is deferred, so every enumeration creates new HourItem
                // objects.
                var hours = Enumerable.Range(0, UsesTwentyFourHourClock ? 24 : 12).Select(i => new HourItem(i, hourNumberFormat));

                _elementHoursList.ItemsSource = hours;
            }
        }

        void UpdateMinutes()
        {
            if (_elementMinutesList != null)
            {
                // Uppercasing turns "mm" into "MM", so "H:mm" counts two and formats 5 as "05".
                var minuteNumberFormat = Culture.DateTimeFormat.ShortTimePattern.ToUpperInvariant().Count(c => c == 'M') > 1 ? "D2" : "N0";
                var minutes = Enumerable.Range(0, 60).Select(i => new MinuteItem(i, minuteNumberFormat));
                                                                       
                _elementMinutesList.ItemsSource = minutes;
            }
        }

        void UpdateAMPM()
        {
            if (_elementAMPMList != null)
            {
                // The order matters: index 0 must be AM and index 1 PM for the "* 12" hour math
                // and the "Hours < 12" check.
                var items = new AMPMItem[]
                { 
                    new AMPMItem(Culture.DateTimeFormat.AMDesignator),
                    new AMPMItem(Culture.DateTimeFormat.PMDesignator) 
                };

                _elementAMPMList.ItemsSource = items;
            }
        }
        
        /// <summary>
        /// Specifies, whether only the item under finger or all items should be shown due to gestures.
        /// </summary>
        void ManageInput(C1LoopingList list)
        {
            // Each call gets its own pair of captured flags, so the three lists track their
            // gestures independently.
            var tap = false;
            var selectionChanged = false;
            var gl = C1GestureService.GetGestureListener(list);

            list.SelectionChanged += (s, e) =>
            {
                selectionChanged = true;
            };
            gl.Tap += (s, e) =>
            {
                tap = true;
            };
            // Both flags are reset at the start of every gesture, so they describe only the
            // gesture that is about to complete.
            gl.GestureBegin += (s, e) =>
                              {
                                  tap = false;
                                  selectionChanged = false;
                              };
            // The touched list stays expanded if its selection changed, the gesture was not a tap,
            // or it was tapped while collapsed. A tap on an already expanded list with no
            // selection change collapses it, and every other list is collapsed. For example, a tap
            // expands a collapsed hours list, and a second plain tap collapses it again.
            gl.GestureCompleted += (s, e) =>
                {
                    // Captured before any ShowUnselectedItems assignment below, so the tap case
                    // compares against the state from before this gesture.
                    var show = list._showUnselectedItems;
                    // Ensure that some magic with showing/hiding looping lists does not affect properties of other lists. 
                    if (_elementAMPMList._showUnselectedItems != (list == _elementAMPMList && (selectionChanged || !tap || (tap && !show))))
                    {
                        _elementAMPMList.ShowUnselectedItems = list == _elementAMPMList && (selectionChanged || !tap || (tap && !show));
                    }
                    if (_elementMinutesList._showUnselectedItems != (list == _elementMinutesList && (selectionChanged || !tap || (tap && !show))))
                    {
                        _elementMinutesList.ShowUnselectedItems = list == _elementMinutesList && (selectionChanged || !tap || (tap && !show));
                    }
                    if (_elementHoursList._showUnselectedItems != (list == _elementHoursList && (selectionChanged || !tap || (tap && !show))))
                    {
                        _elementHoursList.ShowUnselectedItems = list == _elementHoursList && (selectionChanged || !tap || (tap && !show));
                    }
                };
        }

        # region DependencyProperties

        /// <summary>
        /// Gets or sets local time.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        static void OnSelectedTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c1TimeSelector = d as C1TimeSelector;
            var oldValue = (TimeSpan)e.OldValue;

            c1TimeSelector.OnSelectedTimeChanged(oldValue);
        }

        # endregion

        # region Styling and Templating

        public Style ItemStyle
        {
            get { return (Style)GetValue(ItemStyleProperty); }
            set { SetValue(ItemStyleProperty, value); }
        }

        #endregion

        # region ctor and overrides

        /// <summary>
        /// Initializes a new instance of the <see cref="C1TimeSelector"/> class.
        /// </summary>
        public C1TimeSelector()
            : base()
        {
            // Makes the theme style keyed to this type supply the template.
            base.DefaultStyleKey = typeof(C1TimeSelector);
            SetCustomDefaultValues();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Accumulates messages from all three lookups so that a single exception can report
            // every problem at once.
            string errors = string.Empty;
            base.OnApplyTemplate();
            // Set before the parts are initialized, so selection changes raised during
            // initialization already reach UpdateSelectedTime.
            _isLoaded = true;
            this._elementHoursList = this.GetTemplateChild<C1LoopingList>(HoursListElementName, true, ref errors);
            if (this._elementHoursList != null)
            {
                InitializeHoursListPart();
            }
            this._elementMinutesList = this.GetTemplateChild<C1LoopingList>(MinutesListElementName, true, ref errors);
            if (this._elementMinutesList != null)
            {
                InitializeMinutesListPart();
            }
            this._elementAMPMList = this.GetTemplateChild<C1LoopingList>(AMPMListElementName, true, ref errors);
            if (this._elementAMPMList != null)
            {
                InitializeAMPMListPart();
            }

            if (!string.IsNullOrEmpty(errors))
            {
                _isLoaded = false;
                // In the designer the control is left without an exception and with whichever
                // parts were found, but it stays unsynchronized.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1TimeSelector.\nDetails: {0}", new object[] { errors }));
                }
            }
            else
            {
                // Runs only when all three parts were found without errors.
                OnAfterApplyTemplate();
            }
        }

        # endregion

        # region Template Parts Verification

        /// <summary>
        /// The "as T" cast returns null when the child is absent or has another type. The helper
        /// decides whether that becomes an error message.
        /// </summary>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            DependencyObject templateChild = base.GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, templateChild, required, ref errors);
            return (templateChild as T);
        }

        /// <summary>
        /// Looks the resource up in the root element's own Resources dictionary and reports it
        /// through the same helper as template parts.
        /// </summary>
        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            object resource = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, resource, required, ref errors);
            return (resource as T);
        }

        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        #endregion
    }

    /// <summary>
    /// Hour holds the numeric value and HourNumber holds the culture-formatted text shown in the
    /// list.
    /// </summary>
    class HourItem
    {
        public HourItem(int hourNumber, string format)
        {
            Hour = hourNumber;
            HourNumber = hourNumber.ToString(format);
        }

        public int Hour { get; private set; }
        public string HourNumber { get; private set; }
    }

    /// <summary>
    /// Same shape as HourItem: Minute holds the number and MinuteNumber holds its "D2" or "N0"
    /// text.
    /// </summary>
    class MinuteItem
    {
        public MinuteItem(int minuteNumber, string format)
        {
            Minute = minuteNumber;
            MinuteNumber = minuteNumber.ToString(format);
        }

        public int Minute { get; private set; }
        public string MinuteNumber { get; private set; }
    }

    /// <summary>
    /// Holds the culture's AM or PM designator string as the display text.
    /// </summary>
    class AMPMItem
    {
        public AMPMItem(string AMPM)
        {
            AMPMName = AMPM;
        }

        public string AMPMName { get; private set; }
    }


}
