/*
 * Incoming history list that also holds an observable collection of protected payments and
 * receives their count from outside through SetProtectedPaymentsCount.
 */
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Money.WP.Database;
using System.Collections.ObjectModel;

namespace Yandex.Money.WP.ViewModel
{
    public interface IIncomingOperationsViewModel: IHistoryOperationsViewModel
    {
        void SetProtectedPaymentsCount(int count);
        ObservableCollection<Operation> ProtectedPayments { get; }
    }
}
