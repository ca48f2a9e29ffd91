/*
 * Dialog that asks for a single line of text, shown with an upper-cased header, a label and an
 * initial value. Its result is the current text, and it counts as having a result only when that
 * text is non-empty.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Yandex.Money.WP.View.Dialogs
{
    public partial class TextBoxDialog
    {
        public TextBoxDialog()
        {
            InitializeComponent();
        }

        public TextBoxDialog(string header, string label, string value) : this()
        {
            Header.Text = header.ToUpper();
            Label.Text = label;
            Value.Text = value;
        }

        public override object Result
        {
            get { return Value.Text; }
        }

        public override bool HasResult
        {
            get { return !string.IsNullOrEmpty(Value.Text); }
        }

        private void ValueTextChanged(object sender, TextChangedEventArgs e)
        {
            // Raised on every edit so that listeners can read HasResult and Result again.
            OnResultChanged(new EventArgs());
        }

        private void ValueKeyDown(object sender, KeyEventArgs e)
        {
            // Enter closes the dialog only when the text is non-empty, so an empty value cannot be
            // confirmed from the keyboard.
            if (e.Key == Key.Enter && HasResult)
            {
                OnControlClosed(new EventArgs());
            }
        }

        private void TextBoxDialogLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Value.Focus();
        }
    }
}
