/*
 * Text-entry dialog. The constructor fills the header, description and initial value, and Result
 * returns the typed text. Each text change raises ResultChanged, so the host can re-read
 * HasResult, which is true only for non-empty text.
 */
using System;
using System.Windows.Controls;

namespace Yandex.Money.WP.View.Dialogs
{
    public partial class MemoDialog : DialogControlBase
    {
        public MemoDialog()
        {
            InitializeComponent();
        }
        
        public MemoDialog(String header, String description, String value) : this()
        {
            Header.Text = header;
            Description.Text = description;
            Value.Text = value;
        }

        public override object Result { get { return Value.Text; } }
        
        // основное окно должно разблокировать кнопку OK, если есть текст
        public override bool HasResult { get { return !String.IsNullOrEmpty(Value.Text); } }

        private void ValueTextChanged(object sender, TextChangedEventArgs e)
        {
            OnResultChanged(new EventArgs());
        }
    }
}
