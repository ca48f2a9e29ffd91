/*
 * Code-behind for the protected payment page, bound to an IProtectedPaymentViewModel through the
 * ViewModel property, whose private getter means only this class reads it. Navigation in
 * subscribes once to PropertyChanged and to the receive command's CanExecuteChanged, then runs the
 * view model's navigated-to command. Back navigation away drops both subscriptions.
 * ActionInProgress toggles a progress overlay, the receive command's state enables the first bar
 * button, and the two bar buttons run the receive and cancel commands.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.View.Payments
{
    public partial class ProtectedPaymentPage : YandexMoneyPageBase
    {
        IProtectedPaymentViewModel _viewModel;
        /// <summary>
        /// Tracks whether handlers are attached to the current view model; a new assignment resets
        /// it so OnNavigatedTo subscribes to the new instance.
        /// </summary>
        bool _viewModelInitialized;

        public IProtectedPaymentViewModel ViewModel
        {
            private get { return _viewModel; }
            set
            {
                // Reassigning the same view model leaves the flag set, which avoids a second
                // subscription.
                if (_viewModel == value)
                    return;

                _viewModel = value;
                _viewModelInitialized = false;
            }
        }

        public ProtectedPaymentPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Отображаем индикатор загрузки
        /// </summary>
        private void ShowProgressIndicator()
        {
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsVisible = true;
            // Moves focus to the page so no input control keeps focus under the overlay.
            Focus();
            ProgressScreen.Visibility = Visibility.Visible;
            // The bar is hidden so receive and cancel cannot be pressed while an action runs.
            ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Скрываем индикатор загрузки
        /// </summary>
        private void HideProgressIndicator()
        {
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsVisible = false;
            ProgressScreen.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }

        #region События

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The view model must be set before the first navigation, because it is used here
            // without a null check.
            if (!_viewModelInitialized)
            {
                _viewModel.PropertyChanged += ViewModelPropertyChangedHandler;
                _viewModel.ReceivePaymentCommand.CanExecuteChanged += ReceiveCommandCanExecuteChangedHandler;
                _viewModelInitialized = true;
            }

            _viewModel.HandleNavigatedTo.Execute(null);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Forward navigation keeps the handlers so the page still reacts when it is returned
            // to; Back removes the page, so they are detached then.
            if (_viewModelInitialized && e.NavigationMode == NavigationMode.Back)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
                _viewModel.ReceivePaymentCommand.CanExecuteChanged -= ReceiveCommandCanExecuteChangedHandler;
                _viewModelInitialized = false;
            }

            // Runs on every navigation away, whether Back or not.
            _viewModel.HandleNavigatedFrom.Execute(null);
        }

        #endregion

        #region Обработчики

        private void ViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Any other property change is ignored; only ActionInProgress drives the overlay.
            if (e.PropertyName != "ActionInProgress") return;

            if (ViewModel.ActionInProgress)
                ShowProgressIndicator();
            else
                HideProgressIndicator();
        }

        /// <summary>
        /// Buttons[0] must be the receive button; the cast works because IApplicationBarMenuItem
        /// exposes IsEnabled.
        /// </summary>
        private void ReceiveCommandCanExecuteChangedHandler(object sender, System.EventArgs e)
        {
            ((Microsoft.Phone.Shell.IApplicationBarMenuItem)ApplicationBar.Buttons[0]).IsEnabled = ViewModel.ReceivePaymentCommand.CanExecute(null);
        }

        private void ApplicationBarReceiveIconClick(object sender, System.EventArgs e)
        {
            ViewModel.ReceivePaymentCommand.Execute(null);
        }

        private void ApplicationBarCancelIconClick(object sender, System.EventArgs e)
        {
            // Cancel has no CanExecute wiring, so its button is enabled whenever the bar is shown.
            ViewModel.CancelPaymentCommand.Execute(null);
        }

        #endregion
    }
}
