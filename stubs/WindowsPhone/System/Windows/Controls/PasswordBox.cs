// Stands in for Silverlight's System.Windows.Controls.PasswordBox.
namespace System.Windows.Controls
{
    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(""));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty) ?? ""; }
            set { SetValue(PasswordProperty, value ?? ""); }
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
