/*
 * Lists shop categories and fetches their shops into local storage. UpdateCommand requests the
 * category list. Its handler then starts a thread-pool chain: UpdateNextCategory requests shops
 * for one category, and that response's handler saves the shops, adds the category to Categories
 * if storage holds shops for it, and queues the next step. Meanwhile ShowCategoryShopsCommand lets
 * the user open a category from storage, by waiting on a pending request, or through its own
 * request. The locked _categoriesUpdateStates records per category whether a request is pending or
 * done.
 */
namespace Yandex.Money.WP.ViewModel
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using API;
  using API.DTO;
  using API.Interfaces;
  using API.Methods;
  using API.Methods.Payments;
  using JetBrains.Annotations;
  using MVVM;
  using Navigation.Interfaces;
  using Threading.Interfaces;
  using Yandex.Money.WP.Database.Interfaces;
  using Yandex.Money.WP.ViewModel.Interfaces;

  public class ShopsCategoriesViewModel : YandexMoneyViewModelBase, IShopsCategoriesViewModel
  {
    private readonly IYandexMoneyClient _yandexMoneyClient;

    private readonly IStorageManager _storageManager;

    private readonly ObservableCollection<ShopsCategory> _categories = new ObservableCollection<ShopsCategory>();

    private bool _updateInProgress;

    /// <summary>
    /// Set on the UI thread once every category has been walked. After that, UpdateCommand does
    /// nothing.
    /// </summary>
    private bool _updateCompleted;
    /// <summary>
    /// True while a category chosen by the user is being opened. Further ShowCategoryShopsCommand
    /// calls are ignored until ShowStoredCategoryShops or the failure dialog clears it.
    /// </summary>
    private bool _exclusiveOperationInProgress;

    private IList<ShopsCategory> _fullCategoriesList;

    private bool _fullCategoriesListReceived;

    /// <summary>
    /// false means a shops request for the category is pending, true means its response was stored.
    /// A failed category is removed. The dictionary is null until the category list arrives, which
    /// is why the show command first checks _fullCategoriesListReceived.
    /// </summary>
    private Dictionary<ShopsCategory, bool> _categoriesUpdateStates;

    /// <summary>
    /// Only UpdateNextCategory advances this enumerator, one category per step, so the background
    /// chain has at most one request outstanding.
    /// </summary>
    private IEnumerator<ShopsCategory> _categoriesEnumerator;

    private RelayCommand _updateCommand;

    /// <summary>
    /// The category the user is waiting to open. The response handler for that category clears it
    /// and completes or fails the open.
    /// </summary>
    private ShopsCategory _awaitedCategory;

    private RelayCommand<ShopsCategory> _showCategoryShopsCommand;

    private RelayCommand _searchCommand;

    public ShopsCategoriesViewModel([NotNull] IUiDispatcher uiDispatcher,
      [NotNull] INavigationManager navigationManager, [NotNull] IYandexMoneyClient yandexMoneyClient,
      [NotNull] IStorageManager shopsStorageManager)
      : base(uiDispatcher, navigationManager)
    {
      _yandexMoneyClient = yandexMoneyClient;
      _storageManager = shopsStorageManager;
    }

    public bool UpdateInProgress
    {
      get { return _updateInProgress; }
      private set
      {
        _updateInProgress = value;
        OnPropertyChanged("UpdateInProgress");
      }
    }

    public bool ExclusiveOperationInProgress
    {
      get { return _exclusiveOperationInProgress; }
      private set
      {
        _exclusiveOperationInProgress = value;
        OnPropertyChanged("ExclusiveOperationInProgress");
      }
    }

    public ObservableCollection<ShopsCategory> Categories
    {
      get { return _categories; }
    }

    public RelayCommand UpdateCommand
    {
      get
      {
        return _updateCommand
               ?? (_updateCommand = new RelayCommand(
                 () =>
                   {
                     // A press while the list is loading, or after the walk has finished, is
                     // ignored.
                     if (_updateCompleted || UpdateInProgress)
                       return;
                     UpdateInProgress = true;
                     var request = new CategoriesRequest<CategoriesResponse>
                       {
                         CallBackHandler = GetCategoriesResponseHandler,
                       };
                     _yandexMoneyClient.PerformRequest(request);
                   }));
      }
    }

    public RelayCommand<ShopsCategory> ShowCategoryShopsCommand
    {
      get
      {
        return _showCategoryShopsCommand
               ?? (_showCategoryShopsCommand = new RelayCommand<ShopsCategory>(
                 category =>
                   {
                     // Ignored until the category list has arrived, because the state dictionary
                     // exists only from then, and ignored while another open is under way.
                     if (!_fullCategoriesListReceived || ExclusiveOperationInProgress)
                       return;
                     ExclusiveOperationInProgress = true;
                     var categoryCached = false;
                     lock (_categoriesUpdateStates)
                     {
                       if (_categoriesUpdateStates.ContainsKey(category))
                       {
                         // A request for this category is still pending. The command marks the
                         // category as awaited and returns with ExclusiveOperationInProgress still
                         // true, so that response's handler finishes the open.
                         if (!_categoriesUpdateStates[category])
                         {
                           _awaitedCategory = category;
                           return;
                         }
                         categoryCached = true;

                       }
                       else
                       {
                         // For a category not seen yet, the command marks it pending inside the
                         // lock, so UpdateNextCategory skips it and no second request is made.
                         _categoriesUpdateStates.Add(category, false);
                         _awaitedCategory = category;
                       }
                     }
                     if (categoryCached)
                     {
                       ThreadPool.QueueUserWorkItem(o => ShowStoredCategoryShops(category));
                       return;
                     }
                     // Requests the shops with no last-update time, and passes false so this
                     // response does not queue another background step.
                     var request =
                       new ShopsRequest<ShopsResponse>(category.CategorytId, null)
                         {
                           CallBackHandler = (sender, args) =>
                                             GetShopsResponseHandler(args, category, false)
                         };
                     _yandexMoneyClient.PerformRequest(request);
                   }
                 ));
      }
    }


    public RelayCommand SearchCommand
    {
      get
      {
        return _searchCommand
               ?? (_searchCommand = new RelayCommand(
                 () => NavigationManager.NavigateToShopsSearch(null)
                 ));
      }
    }

    private void GetCategoriesResponseHandler(object sender, YmRequestCompletedEventArgs args)
    {
      // errorOccured stays true on every early return and on any exception, so the finally block
      // clears UpdateInProgress. On success, UpdateInProgress stays true while the background
      // chain runs.
      var errorOccured = true;
      try
      {
        if (!PerformCommonYmResponseProcessing(args,
                                              (string)Application.Current.Resources.MergedDictionaries[1]["CategoriesError"],
                                              typeof(CategoriesResponse),
                                              true))
          return;
        var resp = (CategoriesResponse)args.Result;
        _fullCategoriesList = resp.Categories;
        _fullCategoriesListReceived = true;
        _categoriesEnumerator = _fullCategoriesList.GetEnumerator();
        // All per-category state is set up before the first UpdateNextCategory is queued, because
        // that method and the show command read it.
        _categoriesUpdateStates = new Dictionary<ShopsCategory, bool>(_fullCategoriesList.Count);
        errorOccured = false;
        ThreadPool.QueueUserWorkItem(UpdateNextCategory);
      }
      finally
      {
        if (errorOccured)
          UpdateInProgress = false;
      }
    }

    /// <summary>
    /// One step of the background walk. It skips null categories and those already in
    /// _categoriesUpdateStates, requests shops for the next one and stops, leaving the response
    /// handler to queue the following step. When the list runs out, the update is marked finished
    /// on the UI thread.
    /// </summary>
    private void UpdateNextCategory(object o)
    {

      try
      {
        while (true)
        {
          if (!_categoriesEnumerator.MoveNext())
          {
            _uiDispatcher.BeginInvoke(() =>
              {
                UpdateInProgress = false;
                _updateCompleted = true;
              });
            break;
          }


          var currentCategory = _categoriesEnumerator.Current;
          if (currentCategory == null)
            continue;
          DateTime? lastUpdateTime;
          // Storage calls are serialised by locking _storageManager, here, in the response handler
          // and in ShowStoredCategoryShops.
          lock (_storageManager)
            lastUpdateTime = _storageManager.GetLastUpdateTimeByShopsCategoryId(currentCategory.CategorytId);

          lock (_categoriesUpdateStates)
          {
            if (_categoriesUpdateStates.ContainsKey(currentCategory))
              continue;
            _categoriesUpdateStates.Add(currentCategory, false);
          }

          var shopsRequest = new ShopsRequest<ShopsResponse>(currentCategory.CategorytId, lastUpdateTime);
          // Moves response handling onto the thread pool and passes true, so the handler queues
          // the next step.
          shopsRequest.CallBackHandler = (sender, args) =>
            ThreadPool.QueueUserWorkItem(o1 => GetShopsResponseHandler(args, currentCategory, true));
          _yandexMoneyClient.PerformRequest(shopsRequest);
          break;
        }

      }
      catch (Exception)
      {
        // Any exception ends the walk with an error dialog. _updateCompleted stays false, so
        // UpdateCommand can start again from a fresh category list.
        _uiDispatcher.BeginInvoke(() =>
          {
            UpdateInProgress = false;
            SendDialogMessage(Application.Current.Resources.MergedDictionaries[1]["InternalExceptionShopsError"] as string,
                              Application.Current.Resources.MergedDictionaries[1]["ShopsError"] as string);
          });
      }
    }

    /// <summary>
    /// Handles one shops response. A failure yields an error text. The finally block then either
    /// removes the category's state and shows the error if the user awaited it, or marks the
    /// category done and opens it if awaited and stored. updateNextCategory continues the walk even
    /// after a failure.
    /// </summary>
    private void GetShopsResponseHandler(YmRequestCompletedEventArgs args, ShopsCategory category,
      bool updateNextCategory)
    {
      var isNewCategory = false;
      string errorMessage = null;
      try
      {

        if (args == null)
          return;
        if (args.Error != null)
        {
          // The finally block reads errorMessage right after this call, so it sees the text only
          // if Invoke has run the callback by then.
          _uiDispatcher.Invoke((SendOrPostCallback)((state) =>
                                                    errorMessage =
                                                    (string)Application.Current.Resources.MergedDictionaries[1]["InternalExceptionShopsError"]));
          return;
        }
        var res = args.Result as ShopsResponse;

        if (res == null || res.ResultCode != YmResultCode.Success)
        {
          _uiDispatcher.Invoke((SendOrPostCallback)((state) =>
                                                    errorMessage =
                                                    (string)Application.Current.Resources.MergedDictionaries[1]["InternalExceptionShopsError"]));
          return;
        }
        // A category is listed only if the shops database holds a live shop of it once the response
        // is saved: a response with a last-update time holds only the shops changed since then.
        lock (_storageManager)
        {
          _storageManager.SaveShops(res.Shops);
          isNewCategory = _storageManager.GetShopsByCategoryId(category.CategorytId).Count > 0;
        }
        if (isNewCategory)
          _uiDispatcher.BeginInvoke(() => _categories.Add(category));
      }
      catch (Exception)
      {
        _uiDispatcher.Invoke((SendOrPostCallback)((state) =>
                                                  errorMessage =
                                                  (string)Application.Current.Resources.MergedDictionaries[1]["InternalExceptionShopsError"]));
      }
      finally
      {
        try
        {
          var operationFailed = false;
          // With no error text, the response counts as handled. This is also the path taken when
          // args is null.
          if (!string.IsNullOrEmpty(errorMessage))
          {
            lock (_categoriesUpdateStates)
            {
              // Removing the entry lets a later ShowCategoryShopsCommand request this category
              // again.
              if (_categoriesUpdateStates.ContainsKey(category))
                _categoriesUpdateStates.Remove(category);
              // operationFailed is set only when this was the awaited category. Only then are the
              // error dialog shown and ExclusiveOperationInProgress cleared.
              if (_awaitedCategory == category)
              {
                _awaitedCategory = null;
                operationFailed = true;
              }
            }
            if (operationFailed)
              _uiDispatcher.BeginInvoke(() =>
                {
                  SendDialogMessage(errorMessage,
                                    Application.Current.Resources.MergedDictionaries[1]["ShopsError"] as string);
                  ExclusiveOperationInProgress = false;
                });

          }
          else
          {
            lock (_categoriesUpdateStates)
            {
              if (!_categoriesUpdateStates.ContainsKey(category))
                _categoriesUpdateStates.Add(category, true);
              else
                _categoriesUpdateStates[category] = true;
              if (_awaitedCategory == category)
              {
                _awaitedCategory = null;
                operationFailed = true;
              }
            }
            // The awaited category is opened from storage only when the save left shops for it.
            if (operationFailed && isNewCategory)
              ShowStoredCategoryShops(category);
          }
        }
        finally
        {
          // Runs whatever happened above, so one failing category does not stop the walk.
          if (updateNextCategory)
            ThreadPool.QueueUserWorkItem(UpdateNextCategory);
        }
      }
    }

    /// <summary>
    /// Reads a category's stored shops and, on the UI thread, navigates to them or shows an
    /// empty-list dialog. The finally block clears ExclusiveOperationInProgress in both cases and
    /// on an exception.
    /// </summary>
    private void ShowStoredCategoryShops(ShopsCategory category)
    {
      try
      {
        IList<Shop> shops;
        lock (_storageManager)
          shops = _storageManager.GetShopsByCategoryId(category.CategorytId);

        if (shops == null || shops.Count == 0)
        {
          _uiDispatcher.BeginInvoke(
            () =>
            SendDialogMessage(Application.Current.Resources.MergedDictionaries[1]["ShopsListEmpty"] as string,
                              Application.Current.Resources.MergedDictionaries[1]["ShopsListEmptyCaption"] as string));
          return;
        }
        _uiDispatcher.BeginInvoke(() => NavigationManager.NavigateToShops(shops, category));
      }
      finally
      {
        _uiDispatcher.BeginInvoke(() => ExclusiveOperationInProgress = false);
      }
    }
  }
}
