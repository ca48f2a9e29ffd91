/*
 * Navigation state for the about page: it maps to AboutPage.xaml, and its initialization succeeds
 * with no page setup, whether navigating or reactivating.
 */
using System;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;

namespace Yandex.Money.WP.Navigation.States
{
    public class AboutState : NavigationState
    {
        public override Uri Uri
        {
            get { return new Uri("/View/AboutPage.xaml", UriKind.Relative); }
        }

        public override bool TryInitialize(PhoneApplicationPage page, bool activating)
        {
            return true;
        }
    }
}
