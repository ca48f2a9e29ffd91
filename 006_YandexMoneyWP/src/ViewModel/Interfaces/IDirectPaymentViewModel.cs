using System;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using System.ComponentModel;
using Yandex.Money.API;
using Yandex.Money.API.Methods;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.API.DTO;
using System.Windows.Controls;
using Yandex.Money.WP.Navigation.States;
using System.Net.NetworkInformation;
using System.Windows;
using Yandex.Money.WP.View.Dialogs;
using Yandex.Money.WP.View;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Each constant must stay equal to the property it names; Payee has no constant in this set.
    /// </summary>
    public static class DirectPaymentViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="PaymentInProgress" /> property's name.
        /// </summary>
        public const string PaymentInProgress = "PaymentInProgress";

        /// <summary>
        /// The <see cref="Sum" /> property's name.
        /// </summary>
        public const string Sum = "Sum";

        /// <summary>
        /// The <see cref="SumWithFee" /> property's name.
        /// </summary>
        public const string SumWithFee = "SumWithFee";

        /// <summary>
        /// The <see cref="IsProtected" /> property's name.
        /// </summary>
        public const string IsProtected = "IsProtected";

        /// <summary>
        /// The <see cref="ProtectionCode" /> property's name.
        /// </summary>
        public const string ProtectionCode = "ProtectionCode";

        /// <summary>
        /// The <see cref="ProtectionPeriod" /> property's name.
        /// </summary>
        public const string ProtectionPeriod = "ProtectionPeriod";

        /// <summary>
        /// The <see cref="Comment" /> property's name.
        /// </summary>
        public const string Comment = "Comment";

        /// <summary>
        /// The <see cref="Description" /> property's name.
        /// </summary>
        public const string Description = "Description";
    }

    public interface IDirectPaymentViewModel : IViewModelBase
    {
        String Payee { get; set; }
        /// <summary>
        /// Sum and SumWithFee are both settable Decimals; the interface does not derive one from
        /// the other.
        /// </summary>
        Decimal Sum { get; set; }
        Decimal SumWithFee { get; set; }
        Boolean IsProtected { get; set; }
        String ProtectionCode { get; set; }
        TimeSpan ProtectionPeriod { get; set; }
        String Comment { get; set; }
        String Description { get; set; }

        /// <summary>
        /// Read-only through the interface, so views can observe it but never clear it.
        /// </summary>
        Boolean PaymentInProgress { get; }

        /// <summary>
        /// Redirect to confirmation-of-transaction URL
        /// </summary>
        RelayCommand RequestPaymentCommand { get; }

        /// <summary>
        /// Return to previous page
        /// </summary>
        RelayCommand GoBackCommand { get; }

        RelayCommand GetNewProtectionCodeCommand { get; }

        /// <summary>
        /// Initialize fields
        /// </summary>
        void Init(DirectPaymentState state);
    }
}
