/*
 * Navigation state for the start page: it reports the relative URI "/Start" and, when a page
 * arrives without a data context, gives it a start view model resolved from the IoC container.
 */
namespace Yandex.Money.WP.Navigation.States
{
    using System;

    using Microsoft.Phone.Controls;

    using Yandex.Controls.Navigation;
    using Yandex.Ioc;
    using Yandex.Money.WP.Ioc;
    using Yandex.Money.WP.View;
    using Yandex.Money.WP.ViewModel.Interfaces;

    public class StartState : NavigationState
    {
        public override Uri Uri
        {
            get { return new Uri("/Start", UriKind.Relative); }
        }

        public override bool TryInitialize(PhoneApplicationPage page, bool activating)
        {
            // A page that already has a DataContext is accepted as is, so the existing view model
            // is kept; only a bare page of another type fails.
            if (page.DataContext == null)
            {
                var view = page as StartPage;

                if (view == null)
                {
                    return false;
                }

                var model = IocSingleton<MoneyIocInitializer>.Resolve<IStartViewModel>();
                view.ViewModel = model;
            }

            return true;
        }
    }
}
