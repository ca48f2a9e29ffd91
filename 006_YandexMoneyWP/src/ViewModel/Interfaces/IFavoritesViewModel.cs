using System;
using System.Linq;
using Yandex.Money.API;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;
using System.Collections.ObjectModel;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    /// <summary>
    /// Mirrors the progress flags and commands of IHistoryOperationsViewModel, but lists favorites
    /// in an ObservableCollection instead of a virtual list.
    /// </summary>
    public interface IFavoritesViewModel : IViewModelBase
    {
        /// <summary>
        /// True when update for favorites from server.
        /// </summary>
        Boolean UpdateInProgress { get; }

        /// <summary>
        /// True when another operation in progress.
        /// </summary>
        Boolean ExclusiveOperationInProgress { get; }

        /// <summary>
        /// True for user without favorites.
        /// </summary>
        Boolean NoFavorites { get; }

        /// <summary>
        /// Returns collection of favorites.
        /// </summary>
        ObservableCollection<Operation> Favorites { get; }

        /// <summary>
        /// Try update operations from db.
        /// </summary>
        RelayCommand UpdateCommand { get; }

        /// <summary>
        /// Prepare operation info.
        /// </summary>
        RelayCommand<Operation> ShowDetailsCommand { get; }

        /// <summary>
        /// Try repeat operation.
        /// </summary>
        RelayCommand<Operation> RepeatCommand { get; }

        /// <summary>
        /// Try remove favorite operation.
        /// </summary>
        RelayCommand<Operation> RemoveCommand { get; }
    }
}
