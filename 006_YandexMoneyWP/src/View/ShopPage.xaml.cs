/*
 * Shop page code-behind that, on each view model assignment, sets the DataContext, empties
 * ShopItemsContainer and lets the view model fill it. Navigation in syncs the pay button with
 * IsReadyToPay and subscribes once to PropertyChanged, which then keeps that button and the
 * PaymentInProgress overlay current until Back navigation unsubscribes. The bar clicks run the
 * payment and home commands when a view model is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Threading.Interfaces;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.View
{
	public partial class ShopPage : Payments.PaymentPageBase
	{
		private bool _viewModelInitialized;
		private Yandex.Money.WP.ViewModel.Interfaces.IShopViewModel _viewModel;

		public IShopViewModel ViewModel
		{
			set
			{
				_viewModel = value;
				// A null view model clears the DataContext and stops here, leaving the container
				// as it is.
				DataContext = _viewModel;
				if (_viewModel == null)
					return;

				// Clearing first keeps items from an earlier fill from mixing with the new ones.
				if (ShopItemsContainer.HasItems())
					ShopItemsContainer.Clear();
				_viewModel.FillUiContainerUp(ShopItemsContainer);

				// Reset so the next navigation attaches the handler to this instance.
				_viewModelInitialized = false;
			}
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			// Without a view model, the page skips both the button sync and the subscription.
			if (_viewModel == null)
				return;

			// enable / disable pay button
			((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = _viewModel.IsReadyToPay;

			// The button is synced above on every visit because this handler only sees changes
			// made after it is attached.
			if (!_viewModelInitialized)
			{
				_viewModel.PropertyChanged += ViewModelPropertyChangedHandler;
				_viewModelInitialized = true;
			}
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);

			if (_viewModel != null && e.NavigationMode == NavigationMode.Back && _viewModelInitialized)
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
				_viewModelInitialized = false;
			}
		}

        public ShopPage()
		{
			InitializeComponent();
		}

		private void PaymentClick(object sender, EventArgs e)
		{
			if (_viewModel != null)
				_viewModel.PaymentCommand.Execute(null);
		}

		private void HomeClick(object sender, EventArgs e)
		{
			if (_viewModel != null)
				_viewModel.HomeCommand.Execute(null);
		}

		private void ShowProgressIndicator()
		{
			SystemTray.ProgressIndicator.IsVisible = true;
			Focus();
			ProgressScreen.Visibility = Visibility.Visible;
			ApplicationBar.IsVisible = false;
		}

		private void HideProgressIndicator()
		{
			SystemTray.ProgressIndicator.IsVisible = false;
			ProgressScreen.Visibility = Visibility.Collapsed;
			ApplicationBar.IsVisible = true;
		}

		private void ViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			if (_viewModel == null)
				return;

			switch (e.PropertyName)
			{
				// Assumes the pay button is the first application bar button.
				case "IsReadyToPay":
					((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = _viewModel.IsReadyToPay;
					break;

				case "PaymentInProgress":
					if(_viewModel.PaymentInProgress)
						ShowProgressIndicator();
					else
						HideProgressIndicator();
					break;
			}
		}
	}
}
