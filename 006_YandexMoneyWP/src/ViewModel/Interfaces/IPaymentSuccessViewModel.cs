using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.View.Controls.Interfaces;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Same values as PaymentDetailsPropertyNames; each must equal the property name it stands for.
    /// </summary>
    public static class PaymentSuccessPropertyNames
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

    public interface IPaymentSuccessViewModel : IPaymentParamsViewModel, IViewModelBase
    {
        SuccessInfo SuccessInfo { get; set; }

        /// <summary>
        /// Fills a container supplied by the caller; same signature as
        /// IShopViewModel.FillUiContainerUp.
        /// </summary>
        void FillUiContainerUp(IShopItemsContainer container);
    }
}
