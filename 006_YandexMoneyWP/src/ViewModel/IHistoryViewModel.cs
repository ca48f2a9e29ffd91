/*
 * History screen contract that groups three per-kind operation lists (depositions, incomings and
 * outgoings) with the account id and a settable protected-payment count.
 */
using System;
using Yandex.MVVM.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    public interface IHistoryViewModel: IViewModelBase
    {
        IDepositionOperationsViewModel Depositions { get; }
        IIncomingOperationsViewModel Incomings { get; }
        IOutgoingOperationsViewModel Outgoings { get; }
        int ProtectedPaymentsCount { get; set; }
        String AccountId { get; set; }
    }
}
