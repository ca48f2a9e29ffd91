// Stands in for Silverlight's System.Windows.Controls.TextBox: Text (raising TextChanged), selection and input scope.
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(""));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty InputScopeProperty = DependencyProperty.Register("InputScope", typeof(InputScope), typeof(TextBox), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty) ?? ""; }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public InputScope InputScope
        {
            get { return (InputScope)GetValue(InputScopeProperty); }
            set { SetValue(InputScopeProperty, value); }
        }

        public int SelectionStart { get; set; }

        public int SelectionLength { get; set; }

        public event TextChangedEventHandler TextChanged;

        public event RoutedEventHandler SelectionChanged;

        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(e);
            if (e.Property == TextProperty)
            {
                SelectionStart = Math.Min(SelectionStart, Text.Length);
                var handler = TextChanged;
                if (handler != null)
                    handler(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }
    }
}
