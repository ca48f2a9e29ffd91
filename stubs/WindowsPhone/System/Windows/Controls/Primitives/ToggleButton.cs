// Stands in for Silverlight's System.Windows.Controls.Primitives.ToggleButton: a click toggles IsChecked.
namespace System.Windows.Controls.Primitives
{
    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle()
        {
            IsChecked = IsChecked != true;
        }

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(e);
            if (e.Property != IsCheckedProperty)
                return;
            var handler = (bool?)e.NewValue == true ? Checked : Unchecked;
            if (handler != null)
                handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
