/*
 * Base page for payment screens that answers payment confirmation requests with an OK/Cancel
 * dialog. On each arrival it registers for ConfirmPaymentMessage. Each message opens the dialog
 * with the message's content, and the dialog's result goes back through the message's callback.
 */
namespace Yandex.Money.WP.View.Payments
{
    using System;
    using System.Windows.Navigation;

    using Dialogs;

    using GalaSoft.MvvmLight.Messaging;

    using ViewMessages;

    public class PaymentPageBase : YandexMoneyPageBase
    {
        private readonly DialogHelper<ConfirmPaymentDialog> _confirmPaymentDialogHelper = new DialogHelper<ConfirmPaymentDialog>(DialogButtons.OkCancel);

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Messenger.Default.Register<ConfirmPaymentMessage>(this, msg =>
            {
                // The handler removes itself when the dialog closes, so a close answers only the
                // message that opened it. A close without a result passes null to the callback.
                EventHandler<DialogClosedEventArgs> handler = null;
                handler = (s, args) =>
                          {
                              _confirmPaymentDialogHelper.DialogClosed -= handler;
                              msg.ProcessCallback(args.ResultPresent ? args.Result as ConfirmPaymentMessageResult : null);
                          };
                _confirmPaymentDialogHelper.DialogClosed += handler;
                _confirmPaymentDialogHelper.OpenDialog(msg.Content);
            });
        }
    }
}
