// Stands in for Coding4Fun's TimeSpanPicker: a time span picker with an upper bound and a step.
using System;

namespace Coding4Fun.Phone.Controls.Toolkit
{
    public class TimeSpanPicker : ValuePickerBase<TimeSpan>
    {
        public TimeSpan Max { get; set; }

        public TimeSpan Step { get; set; }

        protected override void NavigateToNewPage(object page)
        {
            var pickerPage = page as Coding4Fun.Phone.Controls.Primitives.ITimeSpanPickerPage<TimeSpan>;
            if (pickerPage != null)
            {
                pickerPage.Max = Max;
                pickerPage.IncrementStep = Step;
            }
            base.NavigateToNewPage(page);
        }
    }
}
