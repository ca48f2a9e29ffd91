/*
 * Navigation state for the protected-payment page. It carries the operation details and the
 * protection code. On first initialization it resolves the page's view model from the IoC
 * container and connects it to this state.
 */
using System;
using Microsoft.Phone.Controls;
using Yandex.Ioc;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View.Payments;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.Navigation.States
{
    public class ProtectedPaymentState : Controls.Navigation.NavigationState
    {
        public override Uri Uri { get { return new Uri("/View/Payments/ProtectedPaymentPage.xaml", UriKind.Relative); } }


        public override bool TryInitialize(PhoneApplicationPage page, bool activating)
        {
            // A page that already has a DataContext keeps its view model, so coming back to the
            // page neither creates nor re-initializes one.
            if (page.DataContext == null)
            {
                // The cast throws if this state is initialized with any other page type.
                var protectedPaymentPage = (ProtectedPaymentPage)page;
                var viewModel = IocSingleton<MoneyIocInitializer>.Resolve<IProtectedPaymentViewModel>();
                // The view model is given this state, which holds OperationDetails and
                // ProtectionCode, before it becomes the page's DataContext.
                viewModel.Init(this);
                protectedPaymentPage.ViewModel = viewModel;
                protectedPaymentPage.DataContext = viewModel;
            }
            return true;
        }


        public OperationInfo OperationDetails { get; set; }
        public string ProtectionCode { get; set; }
    }
}
