/*
 * Main screen contract built from three child view models (account info, favorites and shop
 * categories), plus commands for logout, about, direct payment, deposit, identification, help and
 * loading.
 */
using System;
using Yandex.MVVM.Interfaces;
using Yandex.MVVM;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.API.Methods.Operations;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public interface IMainViewModel : IViewModelBase
    {
        IAccountInfoViewModel AccountInfoViewModel { get; }
        IFavoritesViewModel FavoritesViewModel { get; }
        IShopsCategoriesViewModel ShopsCategoriesViewModel { get; }

        RelayCommand LogoutCommand { get; }
        RelayCommand ShowAboutCommand { get; }

        RelayCommand CreateDirectPaymentCommand { get; }
        RelayCommand DepositCommand { get; }
        RelayCommand IdentifyAccountCommand { get; }
        
        RelayCommand ShowIdentificationInfoCommand { get; }
        RelayCommand ShowForgottenPasswordHelpCommand { get; }
        RelayCommand ShowHelpCommand { get; }

        /// <summary>
        /// The history command takes an Int32 argument.
        /// </summary>
        RelayCommand<Int32> GoToHistoryCommand { get; }
        RelayCommand HandleLoaded { get; }
    }
}
