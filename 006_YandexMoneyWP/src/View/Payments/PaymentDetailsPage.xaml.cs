/*
 * Code-behind for an operation details page that trims its application bar to fit the view model
 * and forwards bar clicks to view model commands. Setting ViewModel removes buttons by index, so a
 * second assignment would remove further buttons. A PropertyChanged subscription, added on
 * navigation to the page and dropped only on back navigation, updates the favorite icon and a
 * progress overlay.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Yandex.Money.WP.ViewModel;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.View.Payments
{
	public partial class PaymentDetailsPage
	{
		private IPaymentDetailsViewModel _viewModel;

		public IPaymentDetailsViewModel ViewModel
		{
			set
			{
				_viewModel = value;
				if (_viewModel == null) return;
				// The repeat button starts at index 1, right after the button at index 0.
				var repeatIndex = 1;
				if (_viewModel.OperationDetails != null)
				{
					// Button removal shifts indexes: after removing index 0, the repeat button
					// becomes index 0, so the later removal uses the shifted index.
					if (_viewModel.OperationDetails.IsFavorite || (_viewModel.OperationType & Database.OperationType.Incomings) != 0)
					{
						// Favorite entries and incoming operations lose the first button, so the
						// repeat button moves to index 0.
						ApplicationBar.Buttons.RemoveAt(0);
						repeatIndex = 0;
					}
					else SetFavorite(_viewModel.OperationDetails.IsFavorite);
					// If there is no scid, or the scid is listed as person-to-person, the first
					// menu item gets the new-deposition text.
					if (!_viewModel.OperationDetails.Scid.HasValue || Scids.P2PScids.Any(x => x == _viewModel.OperationDetails.Scid))
					{
						((IApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = (string)Application.Current.Resources.MergedDictionaries[1]["PaymentParamsNewDeposition"];
					}
				}
				if ((_viewModel.OperationType & Database.OperationType.Incomings) != 0)
				{
					// Incoming operations also drop the repeat button. The index is 0 when details
					// were present and 1 when OperationDetails is null.
					ApplicationBar.Buttons.RemoveAt(repeatIndex);
				}
			}
		}

		/// <summary>
		/// True while ViewModelPropertyChangedHandler is subscribed to the current view model.
		/// </summary>
		private bool _viewModelInitialized;

		private void SetFavorite(bool favorite)
		{
			// A favorite shows the remove icon and anything else shows the add icon. Either way
			// the icon is written to button 0 of the bar.
			var path = favorite
				? string.Format("/Resources/Images/FavoriteAppBarIcons/{0}.png", "removefrom")
				: string.Format("/Resources/Images/FavoriteAppBarIcons/{0}.png", "addto");
			((IApplicationBarIconButton)ApplicationBar.Buttons[0]).IconUri = new Uri(path, UriKind.Relative);
		}

		public PaymentDetailsPage()
		{
			InitializeComponent();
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
			if (_viewModel == null) return;
			// An IsFavorite change swaps the icon, and an ExclusiveOperationInProgress change
			// toggles the overlay and app bar. Other properties are ignored.
			if (e.PropertyName == "IsFavorite")
			{
				if (_viewModel.OperationDetails == null) return;
				SetFavorite(_viewModel.OperationDetails.IsFavorite);
				return;
			}
			if (e.PropertyName != "ExclusiveOperationInProgress") return;
			if (_viewModel.ExclusiveOperationInProgress)
			{
				ShowProgressIndicator();
				return;
			}
			HideProgressIndicator();
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);
			if (!_viewModelInitialized)
			{
				_viewModel.PropertyChanged += ViewModelPropertyChangedHandler;
				_viewModelInitialized = true;
			}
			_viewModel.HandleNavigatedTo.Execute(null);
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);
			// The handler is kept on forward navigation so the page still updates when the user
			// returns to it.
			if (_viewModelInitialized && e.NavigationMode == NavigationMode.Back)
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
				_viewModelInitialized = false;
			}
			_viewModel.HandleNavigatedFrom.Execute(null);

		}

		private void ApplicationBarFavoriteIconClick(object sender, EventArgs e)
		{
			// The button toggles: it removes an existing favorite and adds one otherwise. Nothing
			// happens while details are missing.
			if (_viewModel == null || _viewModel.OperationDetails == null) return;
			if (_viewModel.OperationDetails.IsFavorite)
			{
				_viewModel.RemoveFromFavorite.Execute(null);
				return;
			}
			_viewModel.AddToFavoriteCommand.Execute(null);
		}

		private void ApplicationBarHomeIconClick(object sender, EventArgs e)
		{
			// Bar clicks do nothing while no view model is set.
			if (_viewModel != null)
				_viewModel.ReturnToMainPageCommand.Execute(null);
		}

		private void ApplicationBarRepeatIconClick(object sender, EventArgs e)
		{
			if (_viewModel != null)
				_viewModel.RepeatPaymentCommand.Execute(null);
		}

		private void ApplicationBarCreatePaymentMenuClick(object sender, EventArgs e)
		{
			if (_viewModel != null)
				_viewModel.CreatePaymentCommand.Execute(null);
		}
	}
}
