/*
 * View model for the main page: it holds the account, favorites and shop-category child view
 * models and runs their UpdateCommand on each navigation to the page, or waits for a network
 * interface to connect when no network is available. Its commands are created lazily and cached.
 * They log out, navigate to app pages or history, open external pages whose addresses come from
 * IYandexMoneyBrowserUriProvider, and show an identification dialog whose text depends on whether
 * the account is identified.
 */
using System.Windows;
using JetBrains.Annotations;
using Microsoft.Phone.Net.NetworkInformation;
using Yandex.Money.API.Interfaces;
using Yandex.MVVM;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	public class MainViewModel : YandexMoneyViewModelBase, IMainViewModel
	{
		private readonly IYandexMoneyClient _yandexMoneyClient;
		private readonly IYandexMoneyBrowserUriProvider _browserUriProvider;

		/// <summary>
		/// Set once the network handler has been subscribed, so that NavigatedFromHandler
		/// unsubscribes only a handler that was added.
		/// </summary>
		private bool _needToRemoveNetworkAvailabilityChangedHandler;

		public MainViewModel(IUiDispatcher uiDispatcher,
		                     [NotNull] IAccountInfoViewModel accountInfoViewModel,
		                     [NotNull] IFavoritesViewModel favoritesViewModel,
		                     [NotNull] IShopsCategoriesViewModel categoryViewModel,
		                     [NotNull] IYandexMoneyClient yandexMoneyClient,
		                     [NotNull] INavigationManager navigationManager,
		                     [NotNull] IYandexMoneyBrowserUriProvider browserUriProvider)
			: base(uiDispatcher, navigationManager)
		{
			AccountInfoViewModel = accountInfoViewModel;
			FavoritesViewModel = favoritesViewModel;
			ShopsCategoriesViewModel = categoryViewModel;

			_yandexMoneyClient = yandexMoneyClient;
			_browserUriProvider = browserUriProvider;
		}

		#region ViewModels

		public IAccountInfoViewModel AccountInfoViewModel { get; private set; }
		public IFavoritesViewModel FavoritesViewModel { get; private set; }
		public IShopsCategoriesViewModel ShopsCategoriesViewModel { get; private set; }

		#endregion

		#region Main view model update commands

		/// <summary>
		/// Refreshes the children in a fixed order (account, favorites, shop categories), each with
		/// a null parameter.
		/// </summary>
		private void UpdateChildViewModels()
		{
			AccountInfoViewModel.UpdateCommand.Execute(null);
			FavoritesViewModel.UpdateCommand.Execute(null);
			ShopsCategoriesViewModel.UpdateCommand.Execute(null);
		}

		protected override void NavigatedToHandler()
		{
			base.NavigatedToHandler();

			// Without a network the refresh is skipped, and the handler below performs it once an
			// interface connects.
			if (!DeviceNetworkInformation.IsNetworkAvailable)
			{
				DeviceNetworkInformation.NetworkAvailabilityChanged += NetworkAvailabilityChangedHandler;
				_needToRemoveNetworkAvailabilityChangedHandler = true;
				return;
			}

			UpdateChildViewModels();
		}

		protected override void NavigatedFromHandler()
		{
			base.NavigatedFromHandler();
			if (_needToRemoveNetworkAvailabilityChangedHandler)
			{
				DeviceNetworkInformation.NetworkAvailabilityChanged -= NetworkAvailabilityChangedHandler;
			}
		}

		/// <summary>
		/// Only InterfaceConnected notifications trigger the refresh, and it is marshalled to the
		/// UI thread through the dispatcher.
		/// </summary>
		private void NetworkAvailabilityChangedHandler(object sender, NetworkNotificationEventArgs e)
		{
			if (e.NotificationType != NetworkNotificationType.InterfaceConnected)
			{
				return;
			}
			_uiDispatcher.BeginInvoke(UpdateChildViewModels);
		}

		#endregion

		#region Main command handlers

		private RelayCommand _logoutCommand;
		public RelayCommand LogoutCommand
		{
			get
			{
				return _logoutCommand ??
				       (_logoutCommand =
				        new RelayCommand(
				       	() =>
				       		{
				       			// The client is logged out before navigating to the login page.
				       			_yandexMoneyClient.Logout();
				       			NavigationManager.NavigateToLogin(true);
				       		}));
			}
		}

		private RelayCommand _showAboutCommand;
		public RelayCommand ShowAboutCommand
		{
			get
			{
				return _showAboutCommand ??
				       (_showAboutCommand =
				        new RelayCommand(
				       	() => NavigationManager.NavigateToAbout()));
			}
		}

		private RelayCommand _createDirectPaymentCommand;
		public RelayCommand CreateDirectPaymentCommand
		{
			get
			{
				return _createDirectPaymentCommand ??
				       (_createDirectPaymentCommand =
				        new RelayCommand(
				       	() => NavigationManager.NavigateToDirectPayment(null)));
			}
		}

		private RelayCommand _depositCommand;
		public RelayCommand DepositCommand
		{
			get
			{
				return _depositCommand ??
				       (_depositCommand =
				        new RelayCommand(
				       	() => NavigationManager.NavigateToExternalUrl(_browserUriProvider.DepositUri)));
			}
		}

		private RelayCommand _identifyAccountCommand;
		public RelayCommand IdentifyAccountCommand
		{
			get
			{
				return _identifyAccountCommand ??
				       (_identifyAccountCommand =
				        new RelayCommand(
				       	() => NavigationManager.NavigateToExternalUrl(_browserUriProvider.IdentificationUri)));
			}
		}

		private RelayCommand _showIdentificationInfoCommand;
		public RelayCommand ShowIdentificationInfoCommand
		{
			get
			{
				return _showIdentificationInfoCommand ??
				       (_showIdentificationInfoCommand =
				        new RelayCommand(
				       	()=>
				        	{
				        		// Does nothing until the account info has loaded, because the
				        		// dialog text depends on its Identified flag.
				        		if (AccountInfoViewModel.AccountInfo == null)
				        			return;
				        		string msg, caption;
				       			if (AccountInfoViewModel.AccountInfo.Identified)
				       			{
				       				// Caption and text come from the second merged resource
				       				// dictionary of the application, as a pair for either the
				       				// identified or the not-identified state.
				       				caption = (string) Application.Current.Resources.MergedDictionaries[1]["IdentificationInfoIdentifiedCaption"];
				       				msg = (string) Application.Current.Resources.MergedDictionaries[1]["IdentificationInfoIdentifiedText"];
				       			}
				       			else
				       			{
				       				caption = (string)Application.Current.Resources.MergedDictionaries[1]["IdentificationInfoNotIdentifiedCaption"];
				       				msg = (string)Application.Current.Resources.MergedDictionaries[1]["IdentificationInfoNotIdentifiedText"];				       					
				       			}
				        		// Only OK opens the identification page in the browser; Cancel
				        		// just closes the dialog.
				        		SendDialogMessage(msg, caption, MessageBoxButton.OKCancel,
				        		                  result =>
				        		                  	{
				        		                  		if (result == MessageBoxResult.OK)
				        		                  		{
				        		                  			NavigationManager.NavigateToExternalUrl(_browserUriProvider.IdentificationUri);
				        		                  		}
				        		                  	});
				        	}));
			}
		}

		private RelayCommand _showForgottenPasswordHelpCommand;
		public RelayCommand ShowForgottenPasswordHelpCommand
		{
			get
			{
				return _showForgottenPasswordHelpCommand ??
				       (_showForgottenPasswordHelpCommand =
				        new RelayCommand(
				       	() => NavigationManager.NavigateToExternalUrl(_browserUriProvider.ForgottenPasswordHelpUri)));
			}
		}

		private RelayCommand _showHelpCommand;
		public RelayCommand ShowHelpCommand
		{
			get
			{
				return _showHelpCommand ??
				       (_showHelpCommand =
				        new RelayCommand(
				       	() => NavigationManager.NavigateToExternalUrl(_browserUriProvider.HelpUri)));
			}
		}

		private RelayCommand<int> _goToHistoryCommand;
		public RelayCommand<int> GoToHistoryCommand
		{
			get { return _goToHistoryCommand ?? (_goToHistoryCommand = new RelayCommand<int>(
				protectedPaymentsCount => NavigationManager.NavigateToHistory(AccountInfoViewModel.AccountInfo.AccountId, protectedPaymentsCount)));
			}
		}

		private RelayCommand _handleLoaded;
		public RelayCommand HandleLoaded
		{
			get
			{
				// Remove login page from navigation history after main page is loaded
				return _handleLoaded ?? (_handleLoaded = new RelayCommand(() => NavigationManager.RemoveBackHistory(0)));
			}
		}

		#endregion
	}
}
