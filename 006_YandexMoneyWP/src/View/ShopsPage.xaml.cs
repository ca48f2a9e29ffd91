using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.View.Payments;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.View
{
    public partial class ShopsPage : YandexMoneyPageBase
    {

        #region Поля

        private ICategoryShopsViewModel _viewModel;
        private bool _viewModelInitialized;

        #endregion

        #region Свойства

        /// <summary>
        /// Setting a different view model clears the subscribed flag, so the next navigation
        /// subscribes to the new one.
        /// </summary>
        public ICategoryShopsViewModel ViewModel
        {
            set
            {
                if (_viewModel == value) 
                    return;
                
                _viewModel = value;
                _viewModelInitialized = false;
            }
        }

        #endregion

        #region .ctor

        public ShopsPage()
        {
            InitializeComponent();
        }

        #endregion

        #region События

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            // With no view model nothing is subscribed; the flag stops double subscription on
            // repeated visits.
            if (_viewModel == null || _viewModelInitialized) 
                    return;
                
            _viewModel.PropertyChanged += ViewModelPropertyChangedHandler;
            _viewModelInitialized = true;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            
            // Only a back navigation leaves this page for good; on forward navigation it stays on
            // the stack and keeps listening.
            if (_viewModel != null
                && _viewModelInitialized
                && e.NavigationMode == NavigationMode.Back)
                _viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
        }

        private void ShopListTap(object sender, GestureEventArgs e)
        {
            // A tap with no selected item, or an item that is not a Shop, is ignored.
            var shop = ShopsList.SelectedItem as Shop;
            if (shop == null) return;

            _viewModel.GetSingleShopCommand.Execute(shop);
        }

        private void SearchShops(object sender, EventArgs e)
        {
            _viewModel.SearchCommand.Execute(null);
        }

        private void ShowProgressIndicator()
        {
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsVisible = true;
            // Moving focus to the page closes the on-screen keyboard before the overlay covers the
            // inputs.
            Focus();
            ProgressScreen.Visibility = Visibility.Visible;
            // The application bar is hidden while work runs, so its buttons cannot start a second
            // request.
            ApplicationBar.IsVisible = false;
        }

        private void HideProgressIndicator()
        {
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsVisible = false;
            ProgressScreen.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }

        #endregion

        #region Обработчики

        private void ViewModelPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_viewModel == null) 
                return;
            
            // Only the single-shop loading flag drives the overlay; other property changes are
            // ignored.
            if (e.PropertyName != "GettingSingleShopInProgress") 
                return;

            if (_viewModel.GettingSingleShopInProgress)
                ShowProgressIndicator();
            else
                HideProgressIndicator();
        }

        #endregion

    }
}
