/*
 * Outgoing history list with commands to add an Operation to favorites or remove it; each command
 * takes the operation as its parameter.
 */
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Money.API.Methods.Operations;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel
{
    public interface IOutgoingOperationsViewModel : IHistoryOperationsViewModel, IViewModelBase
    {
        RelayCommand<Operation> AddFavoriteOperationCommand { get; }
        RelayCommand<Operation> RemoveFavoriteOperationCommand { get; }
    }
}
