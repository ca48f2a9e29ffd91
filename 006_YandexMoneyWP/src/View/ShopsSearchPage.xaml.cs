/*
 * Code-behind for the shop search screen: it forwards keyboard and tap input to a search view
 * model and mirrors the model's progress flags in the tray indicator and a blocking overlay. The
 * view model must be assigned before navigation. On arrival the page subscribes to the model's
 * PropertyChanged, and it unsubscribes when leaving backward. Each arrival and departure runs the
 * matching model command. While the search box has focus, the results row is capped in height.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Money.API.DTO;
using System.Windows.Controls;
using System.Windows.Navigation;
using Yandex.Money.WP.View.Dialogs;

namespace Yandex.Money.WP.View
{
    /// <summary>
    /// Экран поиска магазина
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "<Ожидание>")]
    public partial class ShopsSearchPage
    {
        #region private fields

        /// <summary>
        /// Maximum height of the results row while the search box has focus and no hardware
        /// keyboard is deployed.
        /// </summary>
        private const double SmallShopsListHeight = 290.0;

        /// <summary>
        /// True while this page is subscribed to the current model's PropertyChanged; it prevents a
        /// second subscription on later arrivals.
        /// </summary>
        private bool _viewModelInitialized;

        private IShopsSearchViewModel _viewModel;

        private int _processesInProgressCount;

        #endregion

        #region public properties

        public IShopsSearchViewModel ViewModel
        {
            set
            {
                // Setting the same model keeps the subscription state. A new model is marked as
                // not subscribed, so the next arrival hooks it.
                if (_viewModel == value)
                {
                    return;
                }
                _viewModel = value;
                _viewModelInitialized = false;
            }
        }

        #endregion

        #region overrided members

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Only on a fresh forward navigation started by the app is the search box focused, and
            // this waits until the page's Loaded event.
            if (e.NavigationMode == NavigationMode.New && e.IsNavigationInitiator)
            {
                Loaded += (s, a) =>
                              {
                                  SearchStringBox.Focus();
                                  
                              };
            }
            // Returning to the page clears the query text.
            if (e.NavigationMode == NavigationMode.Back && e.IsNavigationInitiator)
            {
                SearchStringBox.Text = "";
            }
            if (!_viewModelInitialized)
            {
                _viewModel.PropertyChanged += ViewModelPropertyChangedHandler;
                _viewModelInitialized = true;
            }
            // This runs on every arrival, after subscription, so progress changes the model raises
            // during it reach the page.
            _viewModel.HandleNavigatedTo.Execute(null);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            //при переходе "вперед" ViewModel всегда остается актуальной,
            //при переходе "назад" (при переходе к родительской форме из списка найденных магазинов) - нужно её обновлять,
            base.OnNavigatedFrom(e);
            // Only backward departures unsubscribe. Forward navigation keeps the subscription, and
            // the flag stops a return from subscribing twice.
            if (_viewModelInitialized && e.NavigationMode == NavigationMode.Back)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
                _viewModelInitialized = false;
            }
            _viewModel.HandleNavigatedFrom.Execute(null);
        }

        #endregion

        /// <summary>
        /// Конструктор страницы.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Проверить аргументы или открытые методы", Justification = "<Ожидание>")]
        public ShopsSearchPage()
        {
            InitializeComponent();
            // The search box border and background share one of two fixed brushes, picked by the
            // theme's dark-theme visibility resource.
            var additionalStringBrush = ((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"]) == Visibility.Visible ? 
                new SolidColorBrush(Color.FromArgb(0xFF, 0xBD, 0xbe, 0xbd)) : 
                new SolidColorBrush(Color.FromArgb(0xFF, 0xd6, 0xdb, 0xd6));
            SearchStringBox.BorderBrush = additionalStringBrush;
            SearchStringBox.Background = additionalStringBrush;
            SearchStringBox.GotFocus += KeyboardAppeared;
            SearchStringBox.LostFocus += KeyboardDisappeared;
        }

        /// <summary>
        /// Обработчик нажатия на элемент списка магазинов.
        /// </summary>
        /// <param name="sender">Список магазинов.</param>
        /// <param name="e">Аргументы нажатия.</param>
        private void ShopListTap(object sender, GestureEventArgs e)
        {
            // A tap with no selected shop is ignored.
            var shop = ShopsList.SelectedItem as Shop;
            if (shop == null) return;
            _viewModel.GetSingleShopCommand.Execute(shop);
        }

        /// <summary>
        /// Обработчик нажатия кнопки "Поиск" на клавиатуре вместо "Ввод".
        /// </summary>
        /// <param name="sender">Поле ввода поиска.</param>
        /// <param name="e">Аргументы события нажатия.</param>
        private void SearchStringKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the search command with no parameter.
            if (e.Key == Key.Enter)
            {
                _viewModel.SearchCommand.Execute(null);
            }
        }

        private void KeyboardAppeared(object sender, RoutedEventArgs e)
        {
            // When a hardware keyboard is present and deployed, the list keeps its full height.
            if (DeviceStatus.IsKeyboardPresent && DeviceStatus.IsKeyboardDeployed) return;
            LayoutRoot.RowDefinitions[2].MaxHeight = SmallShopsListHeight;
        }

        private void KeyboardDisappeared(object sender, RoutedEventArgs e)
        {
            // Infinity removes the cap on the row's height.
            LayoutRoot.RowDefinitions[2].MaxHeight = double.PositiveInfinity;
        }

        private void ShowProgressIndicator(bool lockScreen)
        {
            if (lockScreen)
                ProgressScreen.Visibility = Visibility.Visible;
            SystemTray.ProgressIndicator.IsVisible = true;
            // Counts overlapping operations, so the tray indicator stays visible until every
            // started operation has called Hide.
            _processesInProgressCount++;
        }

        private void HideProgressIndicator(bool unlockScreen)
        {
            _processesInProgressCount--;
            // Any unlocking call hides the overlay, whatever the count.
            if (unlockScreen)
                ProgressScreen.Visibility = Visibility.Collapsed;
            if (_processesInProgressCount == 0)
                SystemTray.ProgressIndicator.IsVisible = false;
        }

        private void ViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null) return;
            // A search only shows the tray indicator, while fetching a single shop also blocks the
            // screen with the overlay.
            if (e.PropertyName == "SearchInProgress")
            {
                if (_viewModel.SearchInProgress)
                    ShowProgressIndicator(false);
                else
                    HideProgressIndicator(false);
            }
            if (e.PropertyName == "GettingSingleShopInProgress")
            {
                if (_viewModel.GettingSingleShopInProgress)
                    ShowProgressIndicator(true);
                else
                    HideProgressIndicator(true);
            }
        }
    }
}
