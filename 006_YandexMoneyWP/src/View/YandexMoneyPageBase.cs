/*
 * Base page that, while shown, handles dialog requests sent through the MVVM Light default
 * messenger. A DialogMessage opens a blocking MessageBox, and a ChallengeMessage opens a challenge
 * dialog with OK and Cancel; each passes the user's answer to the message callback. Every
 * navigation away removes all of the page's registrations, so only the page in view responds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yandex.Money.API;
using Yandex.Money.WP.View.Dialogs;
using Yandex.Money.WP.ViewMessages;

namespace Yandex.Money.WP.View
{
    public class YandexMoneyPageBase : PhoneApplicationPage
    {
        readonly DialogHelper<ChallengeDialog> _challengeDialogHelper = new DialogHelper<ChallengeDialog>(DialogButtons.OkCancel);

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            Messenger.Default.Register<DialogMessage>(this, message => {
                var result = MessageBox.Show(message.Content, message.Caption, message.Button);
                message.ProcessCallback(result);
            });

            Messenger.Default.Register<ChallengeMessage>(this, message =>
            {
                EventHandler<DialogClosedEventArgs> handler = null;
                // The handler removes itself on close, so each result goes only to the message
                // that opened the dialog; a close without a result passes null.
                handler = (s, args) =>
                {
                    _challengeDialogHelper.DialogClosed -= handler;
                    var r = args.ResultPresent ? args.Result as ChallengeResult : null;
                    message.ProcessCallback(r);
                };
                _challengeDialogHelper.DialogClosed += handler;
                _challengeDialogHelper.OpenDialog(message.Title, message.Content);
            });
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            Messenger.Default.Unregister(this);
        }
    }
}
