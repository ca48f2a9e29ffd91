/*
 * Shop search contract: a category scope, a settable search string, a search-in-progress flag and
 * a search command, plus Init from a ShopsSearchState, on top of the shared shop members.
 */
using System;
using Yandex.Money.API.DTO;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using Yandex.Money.WP.Navigation.States;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public static class ShopsSearchViewModelPropertyNames
    {
        /// <summary>
        /// The <see cref="SearchInProgress" /> property's name.
        /// </summary>
        public const string SearchInProgress = "SearchInProgress";

        /// <summary>
        /// The <see cref="SearchString" /> property's name.
        /// </summary>
        public const string SearchString = "SearchString";
    }

    public interface IShopsSearchViewModel : IShopsViewModel, IViewModelBase
    {
        ShopsCategory Category { get; set; }

        Boolean SearchInProgress { get; }
        String SearchString { get; set; }

        RelayCommand SearchCommand { get; }

        /// <summary>
        /// Set-up comes in as one ShopsSearchState object rather than as separate values.
        /// </summary>
        void Init(ShopsSearchState state);
    }
}
