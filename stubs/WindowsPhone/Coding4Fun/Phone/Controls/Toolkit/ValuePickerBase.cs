// Stands in for Coding4Fun's ValuePickerBase<T>: a value shown as text; a tap opens the picker page, whose accepted value comes back.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls.Primitives;
using Microsoft.Phone.Controls;

namespace Coding4Fun.Phone.Controls.Toolkit
{
    public abstract class ValuePickerBase<T> : Control where T : struct
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T?), typeof(ValuePickerBase<T>), new PropertyMetadata(OnValueChanged));
        public static readonly DependencyProperty ValueStringProperty =
            DependencyProperty.Register("ValueString", typeof(string), typeof(ValuePickerBase<T>), null);

        private PhoneApplicationFrame _frame;
        private ITimeSpanPickerPage<T> _page;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string ValueString
        {
            get { return (string)GetValue(ValueStringProperty); }
            set { SetValue(ValueStringProperty, value); }
        }

        public string ValueStringFormat { get; set; }

        public Uri PickerPageUri { get; set; }

        protected virtual void UpdateValueString()
        {
            ValueString = Value.HasValue ? string.Format(ValueStringFormat ?? "{0}", Value.Value) : "";
        }

        /// <summary>The picker page was navigated to: it gets the value to start from.</summary>
        protected virtual void NavigateToNewPage(object page)
        {
            var pickerPage = page as ITimeSpanPickerPage<T>;
            if (pickerPage != null)
                pickerPage.Value = Value;
        }

        protected override void OnTap(GestureEventArgs e)
        {
            _frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (_frame == null || PickerPageUri == null || !IsEnabled)
                return;
            _frame.Navigated += FrameNavigated;
            _frame.Navigate(PickerPageUri);
        }

        private void FrameNavigated(object sender, NavigationEventArgs e)
        {
            if (_page == null)
            {
                _page = e.Content as ITimeSpanPickerPage<T>;
                NavigateToNewPage(e.Content);
                return;
            }
            _frame.Navigated -= FrameNavigated;
            if (_page.Accepted)
                Value = _page.Value;
            _page = null;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ValuePickerBase<T>)d).UpdateValueString();
        }
    }
}
