/*
 * Shared shop list members: a settable list of Shop, a command that takes one Shop to fetch it,
 * and a flag for that fetch. The category and search view models extend it.
 */
using System;
using System.Collections.Generic;
using Yandex.MVVM;
using Yandex.Money.API.DTO;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Names of the two bindable members, as strings.
    /// </summary>
    public static class ShopsViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="GettingSingleShopInProgress" /> property's name.
        /// </summary>
        public const string GettingSingleShopInProgress = "GettingSingleShopInProgress";

        /// <summary>
        /// The <see cref="Shops" /> property's name.
        /// </summary>
        public const string Shops = "Shops";
    }

    public interface IShopsViewModel : IViewModelBase
    {
        Boolean GettingSingleShopInProgress { get; }

        RelayCommand<Shop> GetSingleShopCommand { get; }
        IList<Shop> Shops { get; set; }
    }
}
