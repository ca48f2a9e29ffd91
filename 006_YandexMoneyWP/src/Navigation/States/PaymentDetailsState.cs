/*
 * Carries an operation and its type from the navigating code to the payment details page. When
 * that page is shown, it builds a details view model from the container, copies both values into
 * it and binds it to the page.
 */
using System;
using JetBrains.Annotations;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View.Payments;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.Navigation.States
{
	public class PaymentDetailsState : NavigationState
	{
		public override Uri Uri
		{
			get
			{
				return new Uri("/View/Payments/PaymentDetailsPage.xaml", UriKind.Relative);
			}
		}

		public OperationInfo OperationDetails { get; set; }

		public OperationType OperationType { get; set; }

		public override bool TryInitialize([NotNull] PhoneApplicationPage page, bool activating)
		{
			// The values are copied only on first initialization; a page that already has a
			// DataContext keeps its old view model and ignores the current OperationDetails and
			// OperationType.
			if (page.DataContext == null)
			{
				var viewModel = IocSingleton<MoneyIocInitializer>.Resolve<IPaymentDetailsViewModel>();
				viewModel.OperationDetails = OperationDetails;
				viewModel.OperationType = OperationType;

				var paymentDetailsPage = (PaymentDetailsPage) page;
				paymentDetailsPage.ViewModel = viewModel;
				paymentDetailsPage.DataContext = viewModel;
			}
			return true;
		}
	}
}
