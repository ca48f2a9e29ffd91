/*
 * Edits a decimal amount as text and keeps it in step with the Sum dependency property in both
 * directions. Typing parses the text into Sum, and setting Sum from outside rewrites the text
 * through TextToSumConverter. A "0" placeholder is replaced by the first character typed after
 * focus, and an empty box is put back to "0" when focus leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Yandex.Money.WP.View.Controls
{
    public partial class SumBox
    {
        /// <summary>
        /// Defaults to 0; the callback pushes outside changes into the text box.
        /// </summary>
        public static readonly DependencyProperty SumProperty =
            DependencyProperty.Register("Sum", typeof(decimal), typeof(SumBox), 
                                        new PropertyMetadata(new decimal(), SumPropertyChangedCallback));

        /// <summary>
        /// Reset on each focus, so only the first character typed after focusing can clear the "0"
        /// placeholder.
        /// </summary>
        private bool _sumInputStarted;

        public SumBox()
        {
            InitializeComponent();
        }

        private static void SumPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SumBox box = (SumBox)d;
            // Skipped when the text already parses to the new value. That is the case for changes
            // coming from SumTextBoxTextChanged, so the user's own text is not reformatted while
            // they type.
            if (GetSumByText(box.SumTextBox.Text) == (decimal)e.NewValue)
            {
                return;
            }

            Converters.TextToSumConverter converter = new Converters.TextToSumConverter();
            box.SumTextBox.Text = (string)converter.ConvertBack(e.NewValue, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        public decimal Sum
        {
            get { return (decimal)GetValue(SumProperty); }
            set { SetValue(SumProperty, value); }
        }

        private static decimal GetSumByText(string text)
        {
            Converters.TextToSumConverter converter = new Converters.TextToSumConverter();
            return (decimal)converter.Convert(text, typeof(decimal), null, System.Globalization.CultureInfo.InvariantCulture);
        }

        private void SumTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            _sumInputStarted = false;
            SumUnitsTextBox.Style = (Style)Application.Current.Resources.MergedDictionaries[0]["FocusedSumUnitsBorderStyle"];
            
            if (SumTextBox.Text == "0")
            {
                return;
            }

            SumTextBox.SelectionStart = SumTextBox.Text.Length;
        }

        private void SumTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            SumUnitsTextBox.Style = (Style)Application.Current.Resources.MergedDictionaries[0]["UnfocusedSumUnitsBorderStyle"];

            // An empty box becomes "0", and the TextChanged this raises sets Sum to whatever the
            // converter reads from "0".
            if (string.IsNullOrEmpty(SumTextBox.Text))
            {
                SumTextBox.Text = "0";
            }
        }

        private void SumTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            Sum = GetSumByText(SumTextBox.Text);
        }

        private void SumBoxTextInputStart(object sender, TextCompositionEventArgs e)
        {
            if (_sumInputStarted || SumTextBox.Text != "0")
            {
                return;
            }

            _sumInputStarted = true;

            // A decimal point typed after the 0 keeps the 0, giving "0.". Any other first
            // character, or one typed with the caret before the 0, replaces the 0: for example "7"
            // gives "7".
            if (SumTextBox.SelectionStart != 0 && e.Text.StartsWith("."))
            {
                return;
            }

            SumTextBox.Text = "";
        }

        private void SumUnitsTextBoxTap(object sender, GestureEventArgs e)
        {
            SumTextBox.Focus();
        }
    }
}
