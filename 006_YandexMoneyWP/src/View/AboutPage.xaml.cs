/*
 * About page whose single handler resolves the shared navigation service from the container and
 * navigates to the applications state when the information control's applications entry is
 * clicked.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using Yandex.Money.WP.Ioc;

namespace Yandex.Money.WP.View
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        private void ApplicationInformationControlApplicationsClick(object sender, EventArgs e)
        {
            var navigationService = Yandex.Ioc.IocSingleton<MoneyIocInitializer>.Resolve<Yandex.Controls.Navigation.INavigationService>();
            navigationService.Navigate(new Navigation.States.ApplicationsState());
        }
    }
}
