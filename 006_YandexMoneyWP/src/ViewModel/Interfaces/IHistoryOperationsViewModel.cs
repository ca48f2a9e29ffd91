/*
 * Members shared by each per-kind history list: update and exclusive-operation flags, update,
 * details and repeat commands, an empty-list flag, the virtual operations list and the
 * OperationType the list covers.
 */
using System;
using Yandex.Money.API;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM;
using Yandex.Money.API.Methods.Operations;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public interface IHistoryOperationsViewModel : IViewModelBase
    {
        Boolean UpdateInProgress { get; }
        Boolean ExclusiveOperationInProgress { get; }
        RelayCommand UpdateCommand { get; }
        RelayCommand<Operation> ShowDetailsCommand { get; }
        RelayCommand<Operation> RepeatCommand { get; }
        void ReleaseOperationsContext();
        OperationType GetOperationType();
        Boolean NoOperations { get; }
        /// <summary>
        /// OperationsList is an IOperationsVirtualList, so the list can also report its own
        /// OperationType, alongside GetOperationType here.
        /// </summary>
        IOperationsVirtualList OperationsList { get; }
    }
}
