/*
 * Maps the applications screen to its page address for navigation. Its initialization accepts any
 * page and does not set up the page or its DataContext.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Navigation.States;

namespace Yandex.Money.WP.Navigation.States
{
    public class ApplicationsState : NavigationState
    {
        public override Uri Uri { get { return new Uri("/View/ApplicationsPage.xaml", UriKind.Relative); } }


        public override bool TryInitialize(PhoneApplicationPage page, bool activating)
        {
            return true;
        }
    }
}
