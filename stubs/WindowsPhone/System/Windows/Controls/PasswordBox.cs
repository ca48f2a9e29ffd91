// Stands in for Silverlight's System.Windows.Controls.PasswordBox.
namespace System.Windows.Controls
{
    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(""));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(PasswordBox), null);

        public string Password
        {
            get { return (string)GetValue(PasswordProperty) ?? ""; }
            set { SetValue(PasswordProperty, value ?? ""); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public event RoutedEventHandler PasswordChanged;

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(e);
            if (e.Property == PasswordProperty && PasswordChanged != null)
                PasswordChanged(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
