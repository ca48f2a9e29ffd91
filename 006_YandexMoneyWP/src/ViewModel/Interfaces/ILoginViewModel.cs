/*
 * Login screen contract: login text, remember-me and initial-login flags, a write-only password
 * and a progress flag. It has commands to log in, add an account, restore a password, show about,
 * handle going back and handle password changes. LoginViewModelPropertyNames names only the
 * progress property.
 */
using System;
using Yandex.MVVM.Interfaces;
using Yandex.MVVM;
using System.Windows.Controls;
using Yandex.Money.WP.Database.Interfaces;
using System.Windows;
using Yandex.Money.API;
using Yandex.Money.WP.Navigation.Interfaces;
using System.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using Yandex.Money.WP.Navigation.States;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public static class LoginViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="LoginInProgress" /> property's name.
        /// </summary>
        public const string LoginInProgress = "LoginInProgress";
    }

    public interface ILoginViewModel : IViewModelBase
    {
        Boolean IsInitialLogin { get; set; }
        String Login { get; set; }
        /// <summary>
        /// Password has no getter; HandlePasswordChanged delivers new text as its String parameter.
        /// </summary>
        String Password { set; }
        Boolean RememberMe { get; set; }
        Boolean LoginInProgress { get; }

        RelayCommand LoginCommand { get; }
        RelayCommand AddNewAccountCommand { get; }
        RelayCommand RestorePasswordCommand { get; }
        RelayCommand ShowAboutCommand { get; }
        RelayCommand HandleGoBack { get; }
        RelayCommand<String> HandlePasswordChanged { get; }
    }
}
