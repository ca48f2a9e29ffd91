/*
 * Collects what a payment confirmation needs: the chosen money source, a CVC when that source is a
 * bank card, and the answer to an optional challenge shown through ChallengeControl. The
 * constructor hides whatever the message content makes unnecessary. Every input change, including
 * those inside the embedded control, is reported through OnResultChanged so a host can check
 * HasResult again.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Yandex.Money.API;
using Yandex.Money.WP.ViewMessages;

namespace Yandex.Money.WP.View.Dialogs
{
    public partial class ConfirmPaymentDialog
    {
        public ConfirmPaymentDialog()
        {
            InitializeComponent();
        }

        public ConfirmPaymentDialog(ConfirmPaymentMessageContent content)
            : this()
        {
            MoneySourceBox.ItemsSource = content.MoneySources;

            // With a single money source there is nothing to choose, so the picker is hidden.
            if (content.MoneySources.Count == 1)
            {
               MoneySourcePanel.Visibility = Visibility.Collapsed;
            }

            // The CVC panel is needed only when some offered source is a bank card; selection
            // changes update it afterwards.
            if (content.MoneySources.FirstOrDefault(ms => ms.Type == MoneySourceType.BankCard) == null)
            {
                CvcPanel.Visibility = Visibility.Collapsed;
            }

            // ChallengeControl's setter throws for Unknown, so that case is hidden here instead of
            // being assigned.
            if (content.Challenge == null || content.Challenge.Type == ChallengeType.Unknown)
            {
                ChallengeControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                ChallengeControl.Challenge = content.Challenge;
                ChallengeControl.ControlClosed += ChallengeControlClosed;
                ChallengeControl.ResultChanged += ChallengeControlResultChanged;
            }
        }

        public override object Result
        {
            get
            {
                var result = new ConfirmPaymentMessageResult
                                 {
                                     ChallengeResult = ChallengeControl.Result,
                                     MoneySource = (MoneySource)MoneySourceBox.SelectedItem,
                                     Cvc = CvcBox.Text
                                 };
                return result;
            }
        }

        public override bool HasResult
        {
            get
            {
                MoneySource ms = (MoneySource)MoneySourceBox.SelectedItem;
                // && binds tighter than ||, so an account source needs nothing more, while a bank
                // card also needs a non-empty CVC.
                return ChallengeControl.HasResult &&
                       (ms.Type == MoneySourceType.YandexMoneyAccount || ms.Type == MoneySourceType.BankCard && !string.IsNullOrEmpty(CvcBox.Text));
            }
        }

        private void ChallengeControlResultChanged(object sender, System.EventArgs e)
        {
            OnResultChanged(e);
        }

        /// <summary>
        /// Enter inside the challenge control closes the dialog only once the whole dialog, not
        /// just the challenge, is complete.
        /// </summary>
        private void ChallengeControlClosed(object sender, System.EventArgs e)
        {
            if (HasResult)
            {
                OnControlClosed(e);
            }
        }

        private void MoneySourceBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A deselection adds no item, so the CVC panel is left as it is.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            CvcPanel.Visibility =
                e.AddedItems.Cast<MoneySource>().FirstOrDefault(ms => ms.Type == MoneySourceType.BankCard) == null
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            OnResultChanged(e);
        }

        private void CvcBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            OnResultChanged(e);
        }
    }
}
