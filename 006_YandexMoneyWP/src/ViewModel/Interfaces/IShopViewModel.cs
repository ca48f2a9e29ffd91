/*
 * Shop payment form contract: a shop name and XFormWrapper set from outside, read-only
 * ready-to-pay and payment-in-progress flags, and payment and home commands. FillUiContainerUp
 * receives an IShopItemsContainer to place form controls into. ShopViewModelPropertyNames holds
 * the names of the two flags.
 */
using System;
using Yandex.MVVM;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.API;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Dialogs;
using Yandex.Money.API.Methods;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public static class ShopViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="IsReadyToPay" /> property's name.
        /// </summary>
        public const string IsReadyToPay = "IsReadyToPay";

        /// <summary>
        /// The <see cref="PaymentInProgress" /> property's name.
        /// </summary>
        public const string PaymentInProgress = "PaymentInProgress";
    }

    public interface IShopViewModel : IViewModelBase
    {
        RelayCommand PaymentCommand { get; }
        RelayCommand HomeCommand { get; }
        string ShopName { get; set; }
        XFormWrapper XFormWrapper { get; set; }

        Boolean IsReadyToPay { get; }
        Boolean PaymentInProgress { get; }
        /// <summary>
        /// Takes the container as an argument rather than returning controls, the same shape as in
        /// IPaymentSuccessViewModel.
        /// </summary>
        void FillUiContainerUp(IShopItemsContainer container);
    }
}
