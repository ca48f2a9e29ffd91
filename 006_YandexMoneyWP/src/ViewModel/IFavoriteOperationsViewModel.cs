/*
 * Favorites variant of a history list, adding a command that takes the Operation to remove from
 * favorites.
 */
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel
{
    public interface IFavoriteOperationsViewModel : IHistoryOperationsViewModel, IViewModelBase
    {
        RelayCommand<Operation> RemoveFavoriteOperationCommand { get; }
    }
}
