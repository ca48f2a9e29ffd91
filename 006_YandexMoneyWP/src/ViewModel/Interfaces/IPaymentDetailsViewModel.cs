using Yandex.Money.API.DTO;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Each constant must stay equal to the name of the property it stands for.
    /// </summary>
    public static class PaymentDetailsPropertyNames
    {
        /// <summary>
        /// The <see cref="UpdateInProgress" /> property's name.
        /// </summary>
        public const string UpdateInProgress = "UpdateInProgress";

        /// <summary>
        /// The <see cref="ExclusiveOperationInProgress" /> property's name.
        /// </summary>
        public const string ExclusiveOperationInProgress = "ExclusiveOperationInProgress";

        /// <summary>
        /// The <see cref="IsFavorite" /> property's name.
        /// </summary>

        public const string IsFavorite = "IsFavorite";
    }

    public interface IPaymentDetailsViewModel : IPaymentParamsViewModel, IViewModelBase
    {
        /// <summary>
        /// Settable here, while the success page carries a SuccessInfo instead.
        /// </summary>
        OperationType OperationType { get; set; }
    }
}
