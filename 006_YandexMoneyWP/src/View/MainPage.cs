/*
 * Code-behind for a three-panel Panorama page that forwards taps, menu clicks and app bar clicks
 * to commands on an IMainViewModel and its account, favorites and shops-category child view
 * models. The ViewModel setter must run before the first navigation, because OnNavigatedTo
 * subscribes to the three children's PropertyChanged events without a null check. OnNavigatedFrom
 * detaches those handlers only on back navigation. The children's update and exclusive-operation
 * flags drive a shared counter, so the system tray progress indicator stays visible while any
 * counted process is still running. Exclusive operations also show a full-screen overlay. The
 * account app bar's second button follows the protected-notification count through a cached value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.ViewModel;
using Yandex.Money.WP.ViewModel.Interfaces;
using MessageBox = System.Windows.MessageBox;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;
using MenuItem = Microsoft.Phone.Controls.MenuItem;

namespace Yandex.Money.WP.View
{
    public partial class MainPage : YandexMoneyPageBase
    {
        /// <summary>
        /// True from construction until the first navigation away. MainPageLoaded uses it to
        /// install the account app bar only on the first load, so a returning page keeps the bar
        /// that SelectionChanged chose.
        /// </summary>
        private bool _isNewPageInstance;
        /// <summary>
        /// Tells whether the PropertyChanged handlers are attached to the current view model's
        /// children. The ViewModel setter resets it so that a new view model is subscribed on the
        /// next OnNavigatedTo.
        /// </summary>
        private bool _viewModelInitialized;

        private IMainViewModel _viewModel;

        /// <summary>
        /// Counts show calls not yet matched by a hide call. The tray indicator is hidden only when
        /// this drops to zero or below.
        /// </summary>
        private int _processesInProgressCount;
        /// <summary>
        /// Holds the last protected-notification count applied to the history icon. It starts at 0,
        /// so the icon is replaced only when a new count differs from the previous one.
        /// </summary>
        private int _lastInProtectedNotifications;

        #region Constructor

        public MainPage()
        {
            InitializeComponent();

            _isNewPageInstance = true;
        }

        #endregion

        public IMainViewModel ViewModel
        {
            set
            {
                _viewModel = value;

                AccountInfo.ViewModel = _viewModel;

                // Cleared so that the next OnNavigatedTo attaches handlers to this view model's
                // children.
                _viewModelInitialized = false;
            }
        }

        private void MainPageLoaded(object sender, RoutedEventArgs e)
        {
            if (_isNewPageInstance)
                ApplicationBar = (ApplicationBar) Resources[@"AccountInfo"];

            // HandleLoaded runs only if a view model was supplied; a page loaded without one still
            // gets its app bar.
            if (_viewModel != null)
                _viewModel.HandleLoaded.Execute(null);
        }

        #region Progress indicator

        private void ShowProgressIndicator(bool lockScreen)
        {
            // A locking call shows the ProgressScreen overlay and hides the app bar until the
            // matching unlock. Non-locking calls only show the tray indicator and add to the
            // count.
            if (lockScreen)
            {
                ProgressScreen.Visibility = Visibility.Visible;
                if (ApplicationBar != null)
                    ApplicationBar.IsVisible = false;
            }
            if (SystemTray.ProgressIndicator != null)
                SystemTray.ProgressIndicator.IsVisible = true;
            _processesInProgressCount++;
        }

        private void HideProgressIndicator(bool unlockScreen)
        {
            // The decrement comes first so the check below sees the remaining count. For example,
            // with two updates running the count is 2; one finishing leaves 1, and the tray
            // indicator stays visible.
            _processesInProgressCount--;
            if (unlockScreen)
            {
                // The overlay and app bar are restored at once on unlock, however many other
                // processes are still counted.
                ProgressScreen.Visibility = Visibility.Collapsed;
                if (ApplicationBar != null)
                    ApplicationBar.IsVisible = true;
            }
            if (_processesInProgressCount > 0)
                return;
            if (SystemTray.ProgressIndicator != null)
                SystemTray.ProgressIndicator.IsVisible = false;
        }

        #endregion

        #region AppBar events

        private void AddFavorites(object sender, EventArgs e)
        {
            // Runs the history command with the account's protected-notification count. Nothing
            // happens until account info has loaded.
            if (_viewModel != null && _viewModel.AccountInfoViewModel != null && _viewModel.AccountInfoViewModel.AccountInfo != null)
                _viewModel.GoToHistoryCommand.Execute(_viewModel.AccountInfoViewModel.AccountInfo.InProtectedNotifications);
        }

        private void UpdateFavorites(object sender, EventArgs e)
        {
            if (_viewModel != null)
                _viewModel.FavoritesViewModel.UpdateCommand.Execute(null);
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each panorama panel has its own app bar resource: 0 is account, 1 is favorites and 2
            // is payment categories. Any other index keeps the current bar.
            switch (((Panorama) sender).SelectedIndex)
            {
                case 0:
                    ApplicationBar = (ApplicationBar) Resources[@"AccountInfo"];
                    break;
                case 1:
                    ApplicationBar = (ApplicationBar) Resources[@"Favorites"];
                    FavoritesList.Focus();
                    break;
                case 2:
                    ApplicationBar = (ApplicationBar) Resources[@"PaymentCategories"];
                    break;
            }
        }

        private void AboutMenuItemClick(object sender, EventArgs e)
        {
            if (_viewModel != null)
                _viewModel.ShowAboutCommand.Execute(null);
        }

        #endregion

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Handlers are attached once per view model. After a forward navigation away they stay
            // attached, because they are removed only on back navigation, so returning does not
            // subscribe them twice.
            if (!_viewModelInitialized)
            {
                _viewModel.AccountInfoViewModel.PropertyChanged += AccountInfoViewModelPropertyChangedHandler;
                _viewModel.FavoritesViewModel.PropertyChanged += FavoritesViewModelPropertyChangedHandler;
                _viewModel.ShopsCategoriesViewModel.PropertyChanged += ShopsCategoriesViewModelPropertyChangedHandler;
                _viewModelInitialized = true;
            }
            
            // The view model is notified after the subscriptions are in place, so property changes
            // it raises during this command reach the handlers.
            _viewModel.HandleNavigatedTo.Execute(null);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Any navigation away marks the instance as no longer new, so a later Loaded event
            // leaves the current app bar in place.
            _isNewPageInstance = false;

            // Handlers are detached only when the page is left by back navigation. Navigating
            // forward keeps them, so the page still tracks progress when it is returned to.
            if (_viewModelInitialized && e.NavigationMode == NavigationMode.Back)
            {
                _viewModel.AccountInfoViewModel.PropertyChanged -= AccountInfoViewModelPropertyChangedHandler;
                _viewModel.FavoritesViewModel.PropertyChanged -= FavoritesViewModelPropertyChangedHandler;
                _viewModel.ShopsCategoriesViewModel.PropertyChanged -= ShopsCategoriesViewModelPropertyChangedHandler;
            }
            
             _viewModel.HandleNavigatedFrom.Execute(null);
        }
        
        #region Favorites events

        private void MenuItemDeleteFavoriteClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // The Operation is taken from the menu item's DataContext. A missing sender or a
            // non-Operation context makes the click a no-op, and the two handlers below do the
            // same.
            var operation = menuItem != null ? menuItem.DataContext as Operation : null;

            if (operation == null)
                return;

            _viewModel.FavoritesViewModel.RemoveCommand.Execute(operation);
        }

        private void MenuItemRepeatPaymentClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            var operation = menuItem != null ? menuItem.DataContext as Operation : null;

            if (operation == null)
                return;

            _viewModel.FavoritesViewModel.RepeatCommand.Execute(operation);
        }

        private void MenuItemPaymentDetailsClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            var operation = menuItem != null ? menuItem.DataContext as Operation : null;

            if (operation == null)
                return;

            _viewModel.FavoritesViewModel.ShowDetailsCommand.Execute(operation);
        }
        
        private void FavoritesListTap(object sender, GestureEventArgs e)
        {
            // Reads the list's selected item rather than the tap target; nothing happens when no
            // Operation is selected.
            var operation = FavoritesList.SelectedItem as Operation;

            if (operation == null)
                return;

            // Repeatable operations go straight to the repeat command, and all others open their
            // details.
            if (operation.IsRepeat)
            {
                _viewModel.FavoritesViewModel.RepeatCommand.Execute(operation);
                return;
            }
            
            _viewModel.FavoritesViewModel.ShowDetailsCommand.Execute(operation);
        }
        #endregion

        private void ExitMenuItemClick(object sender, EventArgs e)
        {
            _viewModel.LogoutCommand.Execute(null);
        }

        private void AccountInfoViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Account updates use the non-locking indicator. A change of AccountInfo refreshes
                // the history button's state and icon.
                case @"UpdateInProgress":
                    if (_viewModel.AccountInfoViewModel.UpdateInProgress)
                        ShowProgressIndicator(false);
                    else
                        HideProgressIndicator(false);
                    break;
                case @"AccountInfo":
                    UpdateAppBarHistoryIcon();
                    break;
            }
        }

        private void FavoritesViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case @"UpdateInProgress":
                    // While favorites update, the second button of the app bar stored under
                    // "History" is disabled, and it is re-enabled when the update ends. The Count
                    // check skips bars with fewer than two buttons.
                    if (_viewModel.FavoritesViewModel.UpdateInProgress)
                    {
                        ShowProgressIndicator(false);
                        var appBar = Resources[@"History"] as ApplicationBar;
                        if (appBar != null && appBar.Buttons.Count>1)
                        {
                            ((ApplicationBarIconButton)appBar.Buttons[1]).IsEnabled = false;            
                        }
                    }
                    else
                    {
                        HideProgressIndicator(false);
                        var appBar = Resources[@"History"] as ApplicationBar;
                        if (appBar != null && appBar.Buttons.Count > 1)
                        {
                            ((ApplicationBarIconButton)appBar.Buttons[1]).IsEnabled = true;            
                        }
                    }
                    break;
                // Exclusive operations lock the screen with the overlay, unlike plain updates.
                case @"ExclusiveOperationInProgress":
                    if (_viewModel.FavoritesViewModel.ExclusiveOperationInProgress)
                        ShowProgressIndicator(true);
                    else
                        HideProgressIndicator(true);
                    break;
            }
        }
        
        private void ForgotPaymentPasswordMenuItemClick(object sender, EventArgs e)
        {
            _viewModel.ShowForgottenPasswordHelpCommand.Execute(null);
        }

        private void HelpMenuItemClick(object sender, EventArgs e)
        {
            _viewModel.ShowHelpCommand.Execute(null);
        }

        #region Shops categories

        private void SearchShops(object sender, EventArgs e)
        {
            _viewModel.ShopsCategoriesViewModel.SearchCommand.Execute(null);
        }

        private void ShopsCategoriesViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Follows the same pattern as favorites: updates show only the tray indicator,
                // while exclusive operations also lock the screen.
                case @"UpdateInProgress":
                    if (_viewModel.ShopsCategoriesViewModel.UpdateInProgress)
                        ShowProgressIndicator(false);
                    else
                        HideProgressIndicator(false);
                    break;
                case @"ExclusiveOperationInProgress":
                    if (_viewModel.ShopsCategoriesViewModel.ExclusiveOperationInProgress)
                        ShowProgressIndicator(true);
                    else
                        HideProgressIndicator(true);
                    break;
            }
        }

        private void CategoryTap(object sender, GestureEventArgs e)
        {
            // The selected category is used, and a tap with no ShopsCategory selected does
            // nothing.
            var category = CategoriesList.SelectedItem as ShopsCategory;
            if (category == null)
                return;

            _viewModel.ShopsCategoriesViewModel.ShowCategoryShopsCommand.Execute(category);
        }

        #endregion

        #region Pano Events

        private void DirectPaymentIconClick(object sender, EventArgs e)
        {
            if (_viewModel != null)
                _viewModel.CreateDirectPaymentCommand.Execute(null);
        }

        private void HistoryIconClick(object sender, EventArgs e)
        {
            // Same action as AddFavorites: opens history with the protected-notification count
            // once account info exists.
            if (_viewModel != null && _viewModel.AccountInfoViewModel != null && _viewModel.AccountInfoViewModel.AccountInfo != null)
                _viewModel.GoToHistoryCommand.Execute(_viewModel.AccountInfoViewModel.AccountInfo.InProtectedNotifications);
        }

        private void DepositIconClick(object sender, EventArgs e)
        {
            if (_viewModel != null)
                _viewModel.DepositCommand.Execute(null);
        }

        #endregion

        private void UpdateAppBarHistoryIcon()
        {
            var appBar = Resources[@"AccountInfo"] as ApplicationBar;
            // The history button is the account app bar's second button. A missing bar, or one
            // with fewer than two buttons, is left untouched.
            if (appBar == null || appBar.Buttons.Count < 2)
                return;

            AccountInfo accountInfo = null;
            if (_viewModel != null && _viewModel.AccountInfoViewModel != null)
            {
                accountInfo = _viewModel.AccountInfoViewModel.AccountInfo;
            }
            ((ApplicationBarIconButton) appBar.Buttons[1]).IsEnabled = accountInfo != null;

            // A missing AccountInfo counts as 0 protected notifications.
            int inProtectedNotifications = accountInfo == null ? 0 : accountInfo.InProtectedNotifications;
            // Equal counts skip the icon update. Because the cache starts at 0, an initial count
            // of 0 leaves the bar's existing icon in place.
            if (inProtectedNotifications == _lastInProtectedNotifications)
                return;
            _lastInProtectedNotifications = inProtectedNotifications;
            
            // A count of 0 uses the plain history icon, and 1 to 20 use a numbered file; for
            // example, 7 loads HistoryProtectAppBarIcons/7.png. Anything above 20, such as 21,
            // uses infinity.png.
            if (inProtectedNotifications == 0)
                ((ApplicationBarIconButton) appBar.Buttons[1]).IconUri = new Uri(@"/Resources/Images/48_history_w.png", UriKind.Relative);
            else if (inProtectedNotifications <= 20)
                ((ApplicationBarIconButton)appBar.Buttons[1]).IconUri = new Uri(string.Format(@"/Resources/Images/HistoryProtectAppBarIcons/{0}.png", inProtectedNotifications), UriKind.Relative);
            else
                ((ApplicationBarIconButton)appBar.Buttons[1]).IconUri = new Uri(@"/Resources/Images/HistoryProtectAppBarIcons/infinity.png", UriKind.Relative);
        }
    }
}
