/*
 * Searches shops in local storage on a BackgroundWorker, either across all shops or within
 * Category, and publishes the matches to Shops. Changing SearchString or Category cancels a busy
 * worker, replaces it with a new one and clears the results; SearchCommand starts a query. A
 * finished worker's result is used only if that worker is still _activeSearchWorker. Init restores
 * the category, text and results from a ShopsSearchState, and leaving the page writes the text and
 * results back to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.Annotations;
using Yandex.Common;
using Yandex.MVVM;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Interfaces;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Navigation.States;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	public class ShopsSearchViewModel : ShopsViewModel, IShopsSearchViewModel
	{
		private readonly IStorageManager _shopsStorageManager;

		/// <summary>
		/// Null until Init runs; leaving the page before then saves nothing.
		/// </summary>
		private ShopsSearchState _state;

		/// <summary>
		/// The only worker whose results are accepted; a cancelled worker is replaced rather than
		/// reused, because a BackgroundWorker cannot be started again while it is busy.
		/// </summary>
		private BackgroundWorker _activeSearchWorker;

		private ShopsCategory _category;

		private bool _searchInProgress;

		private string _searchString;

		private RelayCommand _searchCommand;

		public ShopsSearchViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager,
		                            [NotNull] IYandexMoneyClient yandexMoneyClient,
		                            [NotNull] IStorageManager shopsStorageManager)
			: base(uiDispatcher, navigationManager, yandexMoneyClient)
		{
			_shopsStorageManager = shopsStorageManager;
			_activeSearchWorker = CreateSearchWorker();
		}

		protected override void NavigatedFromHandler()
		{
			base.NavigatedFromHandler();
			if (_state == null)
			{
				return;
			}
			_state.SearchString = SearchString;
			_state.SearchResult = Shops;
		}

		private BackgroundWorker CreateSearchWorker()
		{
			var backgroundWorker = new BackgroundWorker
			                       	{
			                       		WorkerSupportsCancellation = true
			                       	};

			backgroundWorker.DoWork += (s, e) =>
			                           	{
			                           		// The query runs under a lock on the storage manager
			                           		// and reads SearchString and Category from the view
			                           		// model, not from the worker argument.
			                           		lock (_shopsStorageManager)
			                           		{
			                           			e.Result = Category == null
			                           			           	? _shopsStorageManager.GetShopsBySearchString(SearchString)
			                           			           	: _shopsStorageManager.GetShopsFromCategoryBySearchString(
			                           			           		Category.CategorytId, SearchString);
			                           		}
			                           		// Cancellation is checked only after the query
			                           		// finishes, and it marks the run as cancelled so the
			                           		// completion handler discards the result.
			                           		if (((BackgroundWorker) s).CancellationPending)
			                           		{
			                           			e.Cancel = true;
			                           		}
			                           	};

			backgroundWorker.RunWorkerCompleted += (s, e) =>
			                                       	{
			                                       		// Errors are logged and no result is published.
			                                       		if (e.Error != null)
			                                       		{
			                                       			Logger.TrackException(e.Error);
			                                       			return;
			                                       		}
			                                       		if (e.Cancelled || !ReferenceEquals(s, _activeSearchWorker))
			                                       		{
			                                       			return;
			                                       		}

			                                       		Shops = (IList<Shop>) e.Result;

			                                       		SearchInProgress = false;
			                                       	};

			return backgroundWorker;
		}

		public ShopsCategory Category
		{
			get { return _category; }
			set
			{
				// Assigning the same category instance does nothing; a different one resets the
				// search text, which also clears results and cancels a running search.
				if (ReferenceEquals(value, _category))
				{
					return;
				}
				_category = value;
				SearchString = "";
			}
		}

		public bool SearchInProgress
		{
			get { return _searchInProgress; }
			private set
			{
				_searchInProgress = value;
				OnPropertyChanged("SearchInProgress");
			}
		}

		public string SearchString
		{
			get { return _searchString; }
			set
			{
				if (_searchString == value)
				{
					return;
				}
				_searchString = value;
				if (_activeSearchWorker.IsBusy)
				{
					_activeSearchWorker.CancelAsync();
					_activeSearchWorker = CreateSearchWorker();
					SearchInProgress = false;
				}
				// Results are cleared on every text change, so Shops never shows matches for an
				// older string.
				Shops = null;
				OnPropertyChanged("SearchString");

				// The command's can-execute state depends on the text, so bound controls are told
				// to query it again.
				SearchCommand.OnCanExecuteChanged(new EventArgs());
			}
		}

		public RelayCommand SearchCommand
		{
			get
			{
				return _searchCommand ??
				       (_searchCommand =
				        new RelayCommand(
				       	() =>
				       		{
				       			if (_activeSearchWorker.IsBusy)
				       			{
				       				_activeSearchWorker.CancelAsync();
				       				_activeSearchWorker = CreateSearchWorker();
				       			}
				       			// An empty string clears the results without querying storage.
				       			if (String.IsNullOrEmpty(SearchString))
				       			{
				       				Shops = null;
				       				return;
				       			}
				       			SearchInProgress = true;
				       			_activeSearchWorker.RunWorkerAsync(Category);
				       		},
				       	() => !string.IsNullOrEmpty(_searchString)));
			}
		}

		public void Init(ShopsSearchState state)
		{
			_state = state;
			// Order matters: setting Category resets SearchString to "", and setting SearchString
			// clears Shops, so the saved results have to be assigned last.
			Category = state.Category;
			SearchString = _state.SearchString;
			Shops = _state.SearchResult;
		}
	}
}
