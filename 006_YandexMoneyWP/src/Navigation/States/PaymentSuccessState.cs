/*
 * Describes the navigation state for the payment success page, holding the operation details and
 * success info to be shown. When a page is initialized without a data context, it resolves a
 * success view model from the IoC container and copies both values into it. It then attaches the
 * view model to the page as both ViewModel and DataContext, and reports success in every case.
 */
using System;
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
    /// Представляет состояние страницы успешности платежа.
    /// </summary>
    public class PaymentSuccessState : NavigationState
    {
        public OperationInfo OperationDetails { [UsedImplicitly]get; [UsedImplicitly]set; }

        public SuccessInfo SuccessInfo { [UsedImplicitly]get; [UsedImplicitly]set; }

        [NotNull]
        public override Uri Uri
        {
            get
            {
                return new Uri("/Success", UriKind.Relative);
            }
        }

        public override bool TryInitialize(
            PhoneApplicationPage page, bool activating)
        {
            // Values are copied only at the first initialization; if these properties change
            // afterwards, an already bound view model does not see the change.
            if (page.DataContext == null)
            {
                IPaymentSuccessViewModel viewModel =
                    IocSingleton<MoneyIocInitializer>.Resolve<IPaymentSuccessViewModel>();
                viewModel.OperationDetails = OperationDetails;
                viewModel.SuccessInfo = SuccessInfo;

                // The cast throws if the page is not a PaymentSuccessPage.
                var paymentSuccessPage = (PaymentSuccessPage)page;
                paymentSuccessPage.ViewModel = viewModel;
                paymentSuccessPage.DataContext = viewModel;
            }

            return true;
        }

        public PaymentSuccessState()
        {
        }
    }
}
