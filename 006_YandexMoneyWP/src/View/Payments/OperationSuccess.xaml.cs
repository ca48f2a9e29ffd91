/*
 * Payment success screen that forwards application bar clicks and page lifecycle events to
 * commands of an injected view model. Assigning ViewModel relabels the first menu item for
 * operations without a shop id or with a peer-to-peer one, and fills the page container from the
 * success info. While the page is navigated to, it listens to view-model property changes:
 * IsFavorite swaps the favorite button icon, and ExclusiveOperationInProgress toggles a progress
 * overlay that hides the application bar.
 */
using System;
using System.ComponentModel;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yandex.Money.WP.View.Controls;
using Yandex.Money.WP.ViewModel;
using Yandex.Money.WP.ViewModel.Interfaces;
using System.Linq;
using System.Windows;

namespace Yandex.Money.WP.View.Payments
{
    public partial class PaymentSuccessPage : YandexMoneyPageBase
    {
        private IPaymentSuccessViewModel _viewModel;
        private bool _viewModelInitialized;
        public IPaymentSuccessViewModel ViewModel
        {
            // Each step returns early on missing data, so a view model without OperationDetails
            // gets neither the relabel nor the container fill, and one without SuccessInfo gets
            // the relabel but no fill.
            set
            {
                _viewModel = value;
                if (_viewModel == null) return;

                if (_viewModel.OperationDetails == null) return;

                // A missing id and any id in Scids.P2PScids both select the alternate menu text
                // from the second merged resource dictionary.
                if (!_viewModel.OperationDetails.Scid.HasValue ||
                    Scids.P2PScids.Any(x => x == _viewModel.OperationDetails.Scid))
                {
                    ((IApplicationBarMenuItem)ApplicationBar.MenuItems[0]).Text = (string)Application.Current.Resources.MergedDictionaries[1]["PaymentParamsNewDeposition"];
                }


                if (_viewModel.SuccessInfo == null) return;
                _viewModel.FillUiContainerUp(Container);
            }
        }

        private void SetFavorite(bool favorite)
        {
            // A favorite operation gets the remove icon and a non-favorite one gets the add icon,
            // so the icon shows what a tap will do.
            var favoriteIcon = favorite
                                   ? string.Format("/Resources/Images/FavoriteAppBarIcons/{0}.png", "removefrom")
                                   : string.Format("/Resources/Images/FavoriteAppBarIcons/{0}.png", "addto");

            ((IApplicationBarIconButton)ApplicationBar.Buttons[0]).IconUri = new Uri(favoriteIcon, UriKind.Relative);
        }

        public PaymentSuccessPage()
        {
            InitializeComponent();
        }

        private void ShowProgressIndicator()
        {
            SystemTray.ProgressIndicator.IsVisible = true;
            Focus();
            ProgressScreen.Visibility = Visibility.Visible;
            // The application bar is hidden while the overlay is shown, so its buttons cannot
            // start another command during the operation.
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

            if (e.PropertyName == "IsFavorite")
            {
                if (_viewModel.OperationDetails == null) return;

                SetFavorite(_viewModel.OperationDetails.IsFavorite);
            }
            else if (e.PropertyName == "ExclusiveOperationInProgress")
            {
                if (_viewModel.ExclusiveOperationInProgress) ShowProgressIndicator();
                else HideProgressIndicator();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The flag keeps the handler from being attached twice when the page is navigated to
            // again. OnNavigatedTo and OnNavigatedFrom use _viewModel without a null check, so
            // ViewModel must be set before navigation reaches the page.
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

            // Only backward navigation takes the page off the back stack, so the handler stays
            // attached on forward navigation and is detached only here.
            if (_viewModelInitialized && e.NavigationMode == NavigationMode.Back)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
                _viewModelInitialized = false;
            }

            _viewModel.HandleNavigatedFrom.Execute(null);
        }

        private void ApplicationBarFavoriteIconClick(object sender, EventArgs e)
        {
            if ((_viewModel == null) || (_viewModel.OperationDetails == null)) return;

            // Toggles according to the current flag; the icon is updated afterwards through the
            // IsFavorite change notification.
            if (_viewModel.OperationDetails.IsFavorite)
                _viewModel.RemoveFromFavorite.Execute(null);
            else _viewModel.AddToFavoriteCommand.Execute(null);
        }

        private void ApplicationBarHomeIconClick(object sender, EventArgs e)
        {
            if (_viewModel != null) _viewModel.ReturnToMainPageCommand.Execute(null);
        }

        private void ApplicationBarRepeatIconClick(object sender, EventArgs e)
        {
            if (_viewModel != null) _viewModel.RepeatPaymentCommand.Execute(null);
        }

        private void ApplicationBarCreatePaymentMenuClick(object sender, EventArgs e)
        {
            if (_viewModel != null) _viewModel.CreatePaymentCommand.Execute(null);
        }

        private void PaymentSuccessPageLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null) _viewModel.HandleLoaded.Execute(null);
        }
    }
}
