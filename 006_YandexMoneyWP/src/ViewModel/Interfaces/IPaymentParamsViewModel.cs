/*
 * Base for screens that show one operation: settable OperationInfo, progress flags, and commands
 * to add to or remove from favorites, repeat, create a payment, return to the main page and handle
 * loading. The details and success view models extend it.
 */
using System;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public interface IPaymentParamsViewModel : IViewModelBase
    {
        RelayCommand AddToFavoriteCommand { get; }
        RelayCommand RemoveFromFavorite { get; }
        RelayCommand ReturnToMainPageCommand { get; }
        RelayCommand RepeatPaymentCommand { get; }
        RelayCommand CreatePaymentCommand { get; }
        OperationInfo OperationDetails { get; set; }
        Boolean UpdateInProgress { get; }
        Boolean ExclusiveOperationInProgress { get; }
        RelayCommand HandleLoaded { get; }
    }
}
