/*
 * Login screen code-behind that connects the page to an ILoginViewModel set from outside through
 * the setter-only ViewModel property. On navigation in, it subscribes once to the login command's
 * CanExecuteChanged, to the view model's PropertyChanged and to the password box, and then runs
 * the view model's navigated-to command. These subscriptions are dropped only when the page is
 * left by Back navigation. The command state drives the first application bar button, and
 * LoginInProgress shows or hides a progress overlay. Keyboard, button and menu handlers pass user
 * actions to view model commands.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Yandex.Money.WP.View.Dialogs;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.View
{
    public partial class LoginPage : YandexMoneyPageBase
    {
        ILoginViewModel _viewModel;
        /// <summary>
        /// True while this page's handlers are attached to the current view model; assigning a
        /// different view model clears it so the next navigation subscribes to that instance.
        /// </summary>
        bool _viewModelInitialized;

        public LoginPage()
        {
            InitializeComponent();
        }

        public ILoginViewModel ViewModel
        {
            set
            {
                // Assigning the same instance again keeps the flag, so the existing subscriptions
                // are not added a second time.
                if (_viewModel == value) return;

                _viewModel = value;
                _viewModelInitialized = false;
            }
        }

        #region События

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The view model must be assigned before the first navigation here, since it is used
            // without a null check.
            if (!_viewModelInitialized)
            {
                _viewModel.LoginCommand.CanExecuteChanged += LoginCommandCanExecuteChangedHandler;
                _viewModel.PropertyChanged += ViewModelPropertyChangedHandler;
                PasswordBox.PasswordChanged += PasswordChangedHandler;
                _viewModelInitialized = true;
            }

            _viewModel.HandleNavigatedTo.Execute(null);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Leaving by forward navigation keeps the handlers because the page can be returned
            // to, while Back removes the page; resetting the flag lets a later navigation
            // subscribe again.
            if (_viewModelInitialized && e.NavigationMode == NavigationMode.Back)
            {
                _viewModel.LoginCommand.CanExecuteChanged -= LoginCommandCanExecuteChangedHandler;
                _viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
                PasswordBox.PasswordChanged -= PasswordChangedHandler;
                _viewModelInitialized = false;
            }

            _viewModel.HandleNavigatedFrom.Execute(null);
        }

        #endregion

        #region Обработка команд
        
        /// <summary>
        /// Assumes the login button is the first application bar button; its enabled state follows
        /// CanExecute on every change.
        /// </summary>
        private void LoginCommandCanExecuteChangedHandler(object sender, EventArgs e)
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = _viewModel.LoginCommand.CanExecute(null);
        }

        private void ViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "LoginInProgress") 
                return;

            if (_viewModel.LoginInProgress)
                ShowProgressIndicator();
            else
                HideProgressIndicator();
        }

        /// <summary>
        /// Отображаем индикатор загрузки
        /// </summary>
        private void ShowProgressIndicator()
        {
            // Takes focus off the input boxes before the overlay covers them.
            Focus();
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.IsVisible = true;
            ProgressScreen.Visibility = Visibility.Visible;
            // Hiding the bar keeps its buttons from being pressed while login runs.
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

        #endregion

        private void ApplicationBarCheckIconButtonClick(object sender, EventArgs e)
        {
            // Moves focus off the input boxes before the command runs, as the progress view also
            // does.
            Focus(); 
            _viewModel.LoginCommand.Execute(null);
        }

        private void ApplicationBarAddIconButtonClick(object sender, EventArgs e)
        {
            _viewModel.AddNewAccountCommand.Execute(null);
        }

        #region Обработчики

        private void LoginBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the login field moves on to the password field instead of submitting.
            if (e.Key == Key.Enter)
                PasswordBox.Focus();
        }

        private void PasswordBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits only when the command allows it, which matches the enabled state of
            // the bar button.
            if (e.Key == Key.Enter && _viewModel.LoginCommand.CanExecute(null))
                _viewModel.LoginCommand.Execute(null);
        }

        private void LoginPageLoaded(object sender, RoutedEventArgs e)
        {
            LoginBox.Focus();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Of the handlers here, only this one checks for a missing view model before passing
            // the back key to it.
            if (_viewModel != null)
                _viewModel.HandleGoBack.Execute(null);
        }

        private void AboutMenuItemClick(object sender, EventArgs e)
        {
            _viewModel.ShowAboutCommand.Execute(null);
        }

        private void ForgotPasswordMenuItemClick(object sender, EventArgs e)
        {
            _viewModel.RestorePasswordCommand.Execute(null);
        }

        void PasswordChangedHandler(object sender, RoutedEventArgs routedEventArgs)
        {
            // The password reaches the view model only through this handler, sent as the command
            // parameter on every change.
            _viewModel.HandlePasswordChanged.Execute(PasswordBox.Password);
        }

        #endregion
    }
}
