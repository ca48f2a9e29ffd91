/*
 * Protected payment screen contract: a settable protection code, read-only operation details, an
 * action-in-progress flag, and commands to receive or cancel the payment. Init takes a
 * ProtectedPaymentState. The constants class names the code and progress properties.
 */
using System;
using Yandex.MVVM;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM.Interfaces;
using System.Windows;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Navigation.States;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public static class ProtectedPaymentViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="ProtectionCode" /> property's name.
        /// </summary>
        public const string ProtectionCode = "ProtectionCode";

        /// <summary>
        /// The <see cref="ActionInProgress" /> property's name.
        /// </summary>
        public const string ActionInProgress = "ActionInProgress";
    }

    public interface IProtectedPaymentViewModel : IViewModelBase
    {
        String ProtectionCode { get; set; }
        OperationInfo OperationDetails { get; }
        Boolean ActionInProgress { get; }
        
        RelayCommand ReceivePaymentCommand { get; }
        RelayCommand CancelPaymentCommand { get; }

        /// <summary>
        /// OperationDetails has no setter here, so Init's state is the only input for it that this
        /// interface offers.
        /// </summary>
        void Init(ProtectedPaymentState state);
    }
}
