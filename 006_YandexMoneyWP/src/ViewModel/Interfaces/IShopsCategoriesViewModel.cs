/*
 * Shop category list contract: an observable collection of ShopsCategory, update and
 * exclusive-operation flags, and commands to refresh, to open a category's shops and to search.
 * The constants class names the Categories collection and both flags.
 */
using System;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using System.Collections.ObjectModel;
using Yandex.Money.WP.Navigation.Interfaces;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Each constant equals the property name it describes, so a rename must update both.
    /// </summary>
    public static class ShopsCategoriesViewModelPropertyNames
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
        /// The <see cref="Categories" /> property's name.
        /// </summary>
        public const string Categories = "Categories";
    }

    public interface IShopsCategoriesViewModel : IViewModelBase
    {
        ObservableCollection<ShopsCategory> Categories { get; }

        Boolean UpdateInProgress { get; }
        Boolean ExclusiveOperationInProgress { get; }

        RelayCommand UpdateCommand { get; }
        /// <summary>
        /// The command parameter is the ShopsCategory whose shops are opened.
        /// </summary>
        RelayCommand<ShopsCategory> ShowCategoryShopsCommand { get; }
        RelayCommand SearchCommand { get; }
    }
}
