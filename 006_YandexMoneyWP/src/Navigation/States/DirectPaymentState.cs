/*
 * Describes the navigation state for the direct payment page, carrying the payment parameters and
 * the page's relative URI. When a page is initialized without a data context, it resolves a
 * direct-payment view model from the IoC container and passes this state to the view model's Init.
 * It then attaches the view model to the page as both ViewModel and DataContext. The method
 * reports success in every case.
 */
using System;
using System.Windows;
using JetBrains.Annotations;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View.Payments;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.Navigation.States
{
    /// <summary>
    /// Представляет состояние страницы прямого вызова платежа.
    /// </summary>
    public class DirectPaymentState : NavigationState
    {
        public DirectPaymentParams PaymentParams { [UsedImplicitly] get; [UsedImplicitly] set; }
            
        [NotNull]
        public override Uri Uri
        {
            get
            {
                return new Uri("/View/Payments/DirectPaymentPage.xaml", UriKind.Relative);
            }
        }

        public override bool TryInitialize(
            PhoneApplicationPage page, bool activating)
        {
            // Work happens only on the first initialization, so a page that already has a data
            // context keeps its existing view model.
            if (page.DataContext == null)
            {
                // The cast throws if the page is not a DirectPaymentPage.
                var paymentPage = (DirectPaymentPage)page;
                IDirectPaymentViewModel viewModel = 
                    IocSingleton<MoneyIocInitializer>.Resolve<IDirectPaymentViewModel>();
                viewModel.Init(this);

                paymentPage.ViewModel = viewModel;
                paymentPage.DataContext = viewModel;
            }
            return true;
        }
    }
}
