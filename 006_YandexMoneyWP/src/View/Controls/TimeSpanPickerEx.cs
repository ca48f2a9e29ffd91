/*
 * Time span picker that clamps its value between Min and Max and writes its own display text from
 * unit-word converters instead of a format string. UpdateValueString first pulls an out-of-range
 * value back to the nearer bound. Otherwise it builds the text from each non-zero component
 * followed by its unit word. Min is passed to the picker page when it opens.
 */
using Coding4Fun.Phone.Controls.Toolkit;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Yandex.Money.WP.Converters;

namespace Yandex.Money.WP.View.Controls
{
    public class TimeSpanPickerEx : TimeSpanPicker
    {
        /// <summary>
        /// Gets or sets the time span
        /// </summary>
        public new TimeSpan? Value
        {
            // Hides the base Value with a nullable wrapper over the same dependency property; null
            // means no time is chosen and shows as an empty string.
            get { return (TimeSpan?)GetValue(ValuePickerBase<TimeSpan>.ValueProperty); }
            set { SetValue(ValuePickerBase<TimeSpan>.ValueProperty, value); }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Проверить аргументы или открытые методы", Justification = "<Ожидание>")]
        public TimeSpanPickerEx()
        {
            // Points the default style key at this type, so a theme style keyed to it applies.
            DefaultStyleKey = typeof(TimeSpanPickerEx);
        }

        protected override void UpdateValueString()
        {
            if (Value != null)
            {
                TimeSpan value = Value.Value;
                // A bound equal to TimeSpan.Zero counts as unset and turns that check off. When
                // clamping happens, the method assigns the bound and returns without writing
                // ValueString in this call.
                if (Max > TimeSpan.Zero && value > Max)
                {
                    Value = Max;
                    return;
                }
                if (Min > TimeSpan.Zero && value < Min)
                {
                    Value = Min;
                    return;
                }
                // Unit words are fetched for all four components, each converter getting its
                // count, even for components left out of the text later.
                Object days = new DaysToUnitsStringConverter().Convert(value.Days, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                Object hours = new HoursToUnitsStringConverter().Convert(value.Hours, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                Object minutes = new MinutesToUnitsStringConverter().Convert(value.Minutes, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                Object seconds = new SecondsToUnitsStringConverter().Convert(value.Seconds, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                StringBuilder strb = new StringBuilder();
                // A zero value shows "0 " plus the largest unit that Max uses. For example, a Max
                // of 2 hours gives the hour word. With no days, hours or minutes in Max, it falls
                // back to seconds.
                if (Equals(value, TimeSpan.Zero))
                {
                    strb.Append("0 ");
                    if (Max.Days != 0)
                    {
                        ValueString = strb.Append(days).ToString();
                        return;
                    }
                    if (Max.Hours != 0)
                    {
                        ValueString = strb.Append(hours).ToString();
                        return;
                    }
                    if (Max.Minutes != 0)
                    {
                        ValueString = strb.Append(minutes).ToString();
                        return;
                    }
                    ValueString = strb.Append(seconds).ToString();
                    return;
                }
                // Each non-zero component adds a leading space. For 1 hour and 5 seconds the
                // builder holds " 1 <hour word> 5 <second word>".
                if (value.Days != 0)
                    strb.AppendFormat(" {0} {1}", value.Days, days);

                if (value.Hours != 0)
                    strb.AppendFormat(" {0} {1}", value.Hours, hours);

                if (value.Minutes != 0)
                    strb.AppendFormat(" {0} {1}", value.Minutes, minutes);

                if (value.Seconds != 0)
                    strb.AppendFormat(" {0} {1}", value.Seconds, seconds);

                // Removes the leading space added by the first appended component.
                ValueString = strb.Remove(0, 1).ToString();
                return;
            }

            ValueString = "";
        }

        /// <summary>
        /// Gets the value string format.
        /// </summary>
        /// <value>The value string format.</value>
        [Browsable(false)]
        public new string ValueStringFormat
        {
            // Read-only and hidden from the property browser, since the text is built in
            // UpdateValueString rather than from a format.
            get { return base.ValueStringFormat; }
        }

        /// <summary>
        /// Lower bound for clamping, where zero leaves the lower side unchecked. It is copied to
        /// the picker page when that page opens.
        /// </summary>
        public TimeSpan Min { get; set; }

        protected override void NavigateToNewPage(object page)
        {
            // Only pages that implement the extended interface receive Min; other pages open with
            // the base behavior.
            var timeSpanPage = page as ITimeSpanPickerPageEx<TimeSpan>;
            if (timeSpanPage != null)
            {
                timeSpanPage.Min = Min;
            }
            base.NavigateToNewPage(page);
        }
    }
}
