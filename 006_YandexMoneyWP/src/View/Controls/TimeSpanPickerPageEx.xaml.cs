/*
 * Time-span picker page that offers day, hour, minute and second columns, each built from the
 * matching parts of Max, Min and IncrementStep. When the day column has no data, it is hidden and
 * hours, minutes and seconds are shown; otherwise the seconds column is emptied and hidden. Column
 * order follows the current culture's long time pattern, with days always first. Values set
 * through Value are clamped to Min and Max, and a missing value starts at 30 days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Coding4Fun.Phone.Controls;
using Coding4Fun.Phone.Controls.Primitives;
using Coding4Fun.Phone.Controls.Toolkit.Primitives;
using Microsoft.Phone.Shell;

namespace Yandex.Money.WP.View.Controls
{
    public partial class TimeSpanPickerPageEx : TimeSpanPickerBasePage, ITimeSpanPickerPageEx<TimeSpan>
    {
        public TimeSpanPickerPageEx()
        {
            InitializeComponent();
        }

        public override void InitDataSource()
        {
            // Each selector gets only its own component, e.g. Max of 2 days 5 hours gives the day
            // source 2 and the hour source 5.
            SecondSelector.DataSource = new SecondTimeSpanDataSource(Max.Seconds, Min.Seconds, IncrementStep.Seconds);
            MinuteSelector.DataSource = new MinuteTimeSpanDataSource(Max.Minutes, Min.Minutes, IncrementStep.Minutes);
            HourSelector.DataSource = new HourTimeSpanDataSource(Max.Hours, Min.Hours, IncrementStep.Hours);
            DaySelector.DataSource = new DayTimeSpanDataSource(Max.Days, Min.Days, IncrementStep.Days);

            InitializeValuePickerPage(DaySelector, HourSelector, MinuteSelector, SecondSelector);
        }

        private void InitializeValuePickerPage(LoopingSelector daySelector, LoopingSelector hourSelector, LoopingSelector minuteSelector, LoopingSelector secondSelector)
        {
            if(daySelector.DataSource.IsEmpty)
            {
                DaySelector.Visibility = Visibility.Collapsed;

                base.InitializeValuePickerPage(hourSelector, minuteSelector, secondSelector);
            }
            else
            {
                // Seconds get an all-zero range as well as being hidden, so they add nothing once
                // days are shown.
                SecondSelector.DataSource = new SecondTimeSpanDataSource(0, 0, 0);
                SecondSelector.Visibility = Visibility.Collapsed;

                base.InitializeValuePickerPage(daySelector, hourSelector, minuteSelector);
            }

            // Button labels are swapped for strings from the second merged resource dictionary
            // only when exactly two buttons exist, Select first and Cancel second.
            if (this.ApplicationBar == null) return;

            if (this.ApplicationBar.Buttons.Count != 2) return;

            var button = this.ApplicationBar.Buttons[0] as IApplicationBarIconButton;
            if(button != null) button.Text = (string)Application.Current.Resources.MergedDictionaries[1]["Select"];

            button = this.ApplicationBar.Buttons[1] as IApplicationBarIconButton;
            if(button != null) button.Text = (string)Application.Current.Resources.MergedDictionaries[1]["Cancel"];
        }

        protected override IEnumerable<LoopingSelector> GetSelectorsOrderedByCulturePattern()
        {
            // The long time pattern is upper-cased so that the letters M, H and S can be matched
            // to the minute, hour and second selectors.
            var selectors = GetSelectorsOrderedByCulturePattern(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern.ToUpperInvariant(), new[] { 'M', 'H', 'S' }, MinuteSelector, HourSelector, SecondSelector);
            // Empty columns are dropped, so a hidden seconds column takes no place in the order.
            var result = new List<LoopingSelector>(selectors.Where(s => !s.DataSource.IsEmpty));
            if (!DaySelector.DataSource.IsEmpty)
            {
                result.Insert(0, DaySelector);
            }

            return result;
        }

        protected override ValueWrapper<TimeSpan> GetNewWrapper(TimeSpan? value)
        {
            // A null value starts the picker at 30 days.
            return new TimeSpanWrapperEx(value.GetValueOrDefault(TimeSpan.FromDays(30)));
        }

        public TimeSpan Min { get; set; }

        public override TimeSpan? Value
        {
            set
            {
                // Clamps the value, e.g. with Min 1 hour, setting 30 minutes stores 1 hour; a null
                // value fails both lifted comparisons and is passed on unchanged.
                if (value < Min)
                {
                    base.Value = Min;
                    return;
                }
                if (value > Max)
                {
                    base.Value = Max;
                    return;
                }
                base.Value = value;
            }
        }

        private void OpenAnimationCompleted(object sender, EventArgs e)
        {
            var visibleSelectors = new[] { DaySelector, HourSelector, MinuteSelector, SecondSelector }.Where(s => s.Visibility == Visibility.Visible).ToList();
            // Only a page that shows a single column is changed here.
            if (visibleSelectors.Count != 1) return;

            // Setting the value to false and then to true forces a change to expanded even when
            // the column was already expanded.
            visibleSelectors[0].IsExpanded = false;
            visibleSelectors[0].IsExpanded = true;
        }
    }
}
