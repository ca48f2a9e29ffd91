/*
 * Loads the user's favorite operations page by page from the money client and offers commands to
 * refresh, show, repeat or remove them. UpdateCommand resets state and sends the first request;
 * FavoritesResponseHandler appends each page to Favorites and requests the next one until a
 * response brings no items, an error or the no-history code. UpdateInProgress stays true across
 * that whole chain. The operation processor's start and stop events set
 * ExclusiveOperationInProgress, and every command returns at once while it is true. Removing a
 * favorite triggers a fresh update when processing stops.
 */
namespace Yandex.Money.WP.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    using JetBrains.Annotations;

    using Yandex.Money.API.Interfaces;
    using Yandex.Money.API.Methods;
    using Yandex.Money.API.Methods.Operations;
    using Yandex.Money.WP.Database;
    using Yandex.Money.WP.Navigation.Interfaces;
    using Yandex.Money.WP.ViewModel.Interfaces;
    using Yandex.MVVM;
    using Yandex.Threading.Interfaces;

    public class FavoritesViewModel : YandexMoneyViewModelBase, IFavoritesViewModel
    {
        private readonly IYandexMoneyClient _yandexMoneyClient;

        private readonly IHistoryOperationProcessor _operationProcessor;

        private RelayCommand _updateCommand;

        private RelayCommand<Operation> _showDetailsCommand;

        private RelayCommand<Operation> _repeatCommand;

        private RelayCommand<Operation> _removeCommand;

        /// <summary>
        /// Set by UpdateCommand and cleared only after a page leads to a follow-up request, so it
        /// is true exactly while the first response of a refresh is awaited.
        /// </summary>
        private bool _firstUpdateRequest;

        private bool _updateInProgress;

        private bool _exclusiveOperationInProgress;

        private bool _noFavorites;

        private ObservableCollection<Operation> _favorites;

        public FavoritesViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] IYandexMoneyClient yandexMoneyClient, [NotNull] INavigationManager navigationManager, [NotNull] IHistoryOperationProcessor historyOperationProcessor)
            : base(uiDispatcher, navigationManager)
        {
            _yandexMoneyClient = yandexMoneyClient;
            _operationProcessor = historyOperationProcessor;

            _operationProcessor.OperationProcessingStarted += (s, a) => ExclusiveOperationInProgress = true;
            _operationProcessor.OperationProcessingStopped += (s, a) => ExclusiveOperationInProgress = false;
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

        public bool NoFavorites
        {
            get { return _noFavorites; }

            private set
            {
                _noFavorites = value;
                OnPropertyChanged("NoFavorites");
            }
        }

        public ObservableCollection<Operation> Favorites
        {
            get { return _favorites; }

            private set
            {
                _favorites = value;
                OnPropertyChanged("Favorites");
            }
        }

        public RelayCommand UpdateCommand
        {
            get
            {
                return _updateCommand ?? (_updateCommand = new RelayCommand(
                    () =>
                    {
                        // A tap during a paging chain or during processing is ignored, so two
                        // chains never append to Favorites at once.
                        if (UpdateInProgress || ExclusiveOperationInProgress)
                        {
                            return;
                        }

                        UpdateInProgress = true;
                        NoFavorites = false;
                        _firstUpdateRequest = true;

                        // The handler is also the callback for every follow-up page, forming a
                        // loop that ends when it issues no further request.
                        _yandexMoneyClient.PerformRequest(new FavoritesRequest<OperationsHistoryResponse>(-1)
                            {
                                CallBackHandler = FavoritesResponseHandler
                            });
                    }));
            }
        }

        public RelayCommand<Operation> ShowDetailsCommand
        {
            get
            {
                return _showDetailsCommand ?? (_showDetailsCommand = new RelayCommand<Operation>(
                    delegate(Operation payment)
                    {
                        if (ExclusiveOperationInProgress)
                        {
                            return;
                        }

                        _operationProcessor.ShowOperationDetails(payment, OperationType.Outgoing);
                    }));
            }
        }

        public RelayCommand<Operation> RepeatCommand
        {
            get
            {
                return _repeatCommand ?? (_repeatCommand = new RelayCommand<Operation>(
                    delegate(Operation payment)
                    {
                        if (ExclusiveOperationInProgress)
                        {
                            return;
                        }

                        _operationProcessor.RepeatOperation(payment);
                    },
                    payment => payment.IsRepeat));
            }
        }

        public RelayCommand<Operation> RemoveCommand
        {
            get
            {
                return _removeCommand ?? (_removeCommand = new RelayCommand<Operation>(
                    delegate(Operation payment)
                    {
                        if (ExclusiveOperationInProgress)
                        {
                            return;
                        }

                        // The one-shot refresh handler is attached before the removal starts, so
                        // it also catches a stop raised during RemoveFavoriteOperation itself.
                        _operationProcessor.OperationProcessingStopped += UpdateOnOperationProcessingsStopped;
                        _operationProcessor.RemoveFavoriteOperation(payment);
                    }));
            }
        }

        private void UpdateOnOperationProcessingsStopped(object sender, EventArgs e)
        {
            // Detaching first keeps it to one refresh per removal; later stops from other commands
            // trigger nothing.
            _operationProcessor.OperationProcessingStopped -= UpdateOnOperationProcessingsStopped;
            // The constructor's stop handler was subscribed earlier and runs first, so
            // ExclusiveOperationInProgress is already false here and the update is not skipped.
            UpdateCommand.Execute(null);
        }

        private void FavoritesResponseHandler(object sender, YmRequestCompletedEventArgs args)
        {
            // Stays true on every exit except after a next page is requested; the finally block
            // then either ends the update or only marks the first page as handled while
            // UpdateInProgress stays true.
            var finally_executed = true;

            try
            {
                // A new collection is made for the first page of a refresh before the response is
                // checked, so even a failed refresh drops the old list and leaves it empty.
                if (_firstUpdateRequest)
                {
                    Favorites = new ObservableCollection<Operation>();
                }

                // When common processing rejects the response the handler stops, and finally
                // resets UpdateInProgress.
                if (!PerformCommonYmResponseProcessing(
                    args, (string)Application.Current.Resources.MergedDictionaries[1]["UpdateFavoritesError"],
                    typeof(OperationsHistoryResponse),
                    false))
                {
                    return;
                }

                var response = (OperationsHistoryResponse)args.Result;

                if (response.ResultCode != YmResultCode.Success)
                {
                    // NotAuthorized with the noHistoryItems code marks the end of the list rather
                    // than an error; NoFavorites becomes true only if earlier pages added nothing.
                    if (response.ResultCode == YmResultCode.NotAuthorized &&
                        response.ErrorList != null)
                    {
                        if (response.ErrorList.Any(x => x.ErrorCode == "noHistoryItems"))
                        {
                            NoFavorites = Favorites.Count == 0;
                            return;
                        }
                    }

                    // Other failures show the first server error message, or the generic
                    // technical-error text when the list is missing or empty, under the
                    // update-error title.
                    if (response.ErrorList != null && response.ErrorList.Count > 0)
                    {
                        SendDialogMessage(
                            response.ErrorList[0].ErrorMessage, (string)Application.Current.Resources.MergedDictionaries[1]["UpdateFavoritesError"]);
                    }
                    else
                    {
                        SendDialogMessage(
                            (string)Application.Current.Resources.MergedDictionaries[1]["TechnicalError"], (string)Application.Current.Resources.MergedDictionaries[1]["UpdateFavoritesError"]);
                    }

                    return;
                }

                // Each history item becomes an Operation with PaymentId as its Id and the other
                // display and repeat fields copied over.
                var data = response.History.Select(
                    historyOperation => new Operation
                        {
                            Description = historyOperation.Description,
                            Id = historyOperation.PaymentId,
                            IsFavorite = historyOperation.IsFavorite,
                            IsRepeat = historyOperation.IsRepeat,
                            OperationTime = historyOperation.OperationTime,
                            Scid = historyOperation.Scid,
                            Sum = historyOperation.Sum
                        }).ToList();

                // An empty page ends the chain, and NoFavorites is true only if no earlier page
                // added anything.
                if (data.Count == 0)
                {
                    NoFavorites = Favorites.Count == 0;
                    return;
                }

                foreach (var operation in data)
                {
                    Favorites.Add(operation);
                }

                // Cleared just before the follow-up request so the finally block keeps
                // UpdateInProgress true while that request is pending.
                finally_executed = false;

                // The next request's argument is RecordsPerPage times PageNumber, e.g. 20 records
                // per page on page 3 gives 60.
                _yandexMoneyClient.PerformRequest(
                    new FavoritesRequest<OperationsHistoryResponse>(response.RecordsPerPage * response.PageNumber)
                        {
                            CallBackHandler = FavoritesResponseHandler
                        });
            }
            finally
            {
                if (finally_executed)
                {
                    UpdateInProgress = false;
                }
                else
                {
                    _firstUpdateRequest = false;
                }
            }
        }
    }
}
