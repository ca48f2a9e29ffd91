/*
 * Maps the dialog screen to its page address. Initialization accepts the page as it is and
 * attaches no view model here.
 */
using System;
using Microsoft.Phone.Controls;

namespace Yandex.Money.WP.Navigation.States
{
    /// <summary>
    /// Состояние специального экрана ответов на вопросы.
    /// </summary>
    public class DialogState : Controls.Navigation.NavigationState
    {
        public override Uri Uri { get { return new Uri("/View/Dialogs/DialogPage.xaml", UriKind.Relative); } }


        public override bool TryInitialize(PhoneApplicationPage page, bool activating)
        {
            return true;
        }
    }
}
