/*
 * View model for the incoming-payments page that collects only incomplete, protected incoming
 * payments into ProtectedPayments. UpdateCommand clears the collection, sets the month cursor to
 * today, and requests that month's incomplete incomings. Each response appends payments not
 * already held. If fewer than the count given through SetProtectedPaymentsCount have been found
 * and the cursor is still after the bound twelve months back, the handler moves the cursor one
 * month back and requests again. UpdateInProgress stays set across this whole chain of requests
 * and is cleared only when the chain ends. There is no scroll paging; the month walk is the only
 * way more data is fetched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.Phone.Net.NetworkInformation;
using Yandex.MVVM;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    /// <summary>
    /// Представляет модель представления для страницы поступлений на счет.
    /// </summary>
    public class IncomingOperationsViewModel : HistoryOperationsViewModel<IIncomingsVirtualList>,
                                             IIncomingOperationsViewModel
    {
        #region Readonly Fields

        /// <summary>
        /// Oldest month the walk may reach, fixed when the view model is built: the same day twelve
        /// months earlier.
        /// </summary>
        private readonly DateTime _upToDate = DateTime.Today.AddMonths(-12);

        #endregion

        #region Instance Fields

        /// <summary>
        /// Month cursor for the next request. UpdateCommand resets it to today, and each extra
        /// request moves it back one month.
        /// </summary>
        private DateTime _currentDate = DateTime.Today;

        /// <summary>
        /// Target number of protected payments. At the default of 0 the comparison in the handler
        /// is always false, so only the current month is requested.
        /// </summary>
        private int _protectedPaymentsCount;

        /// <summary>
        /// Cleared at the start of each UpdateCommand run and filled by IncomingsResponseHandler.
        /// </summary>
        private readonly ObservableCollection<Operation> _protectedPayments = new ObservableCollection<Operation>();

        /// <summary>
        /// Records that navigation subscribed to NetworkAvailabilityChanged, so
        /// NavigatedFromHandler must unsubscribe.
        /// </summary>
        private bool _needToRemoveNetworkAvailabilityChangedHandler;

        #region public ObservableCollection<Operation> ProtectedPayments { get; }

        /// <summary>
        /// Операции требующие защиты.
        /// </summary>
        public ObservableCollection<Operation> ProtectedPayments
        {
            get
            {
                return _protectedPayments;
            }
        }

        #endregion

        #endregion

        #region Instance Methods

        public IncomingOperationsViewModel(
            [NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager,
            [NotNull] IYandexMoneyClient yandexMoneyClient, [NotNull] IHistoryOperationProcessor operationProcessor,
            [NotNull] IStorageManager storageManager)
            : base(uiDispatcher, navigationManager, yandexMoneyClient, operationProcessor, storageManager)
        {
        }

        public override OperationType GetOperationType()
        {
            return OperationType.Incoming;
        }

        /// <summary>
        /// Requests only incompleted (protected, waiting) incoming operations of the single month held in _currentDate;
        /// args are ignored.
        /// </summary>
        public override void UpdateRequest(object[] args = null)
        {
            IYandexMoneyClient client = YandexMoneyClient;
            var incomingsRequest =
                new IncomingsRequest<OperationsHistoryResponse>(
                    OperationStatus.Incompleted, _currentDate.Year, _currentDate.Month)
                    {
                        CallBackHandler = IncomingsResponseHandler
                    };

            client.PerformRequest(incomingsRequest);
        }

        #region Public Methods

        /// <summary>
        /// Stores the target that IncomingsResponseHandler compares against after every response to
        /// decide whether to keep walking back.
        /// </summary>
        public void SetProtectedPaymentsCount(int count)
        {
            _protectedPaymentsCount = count;
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Each refresh empties ProtectedPayments and restarts the walk from the current month.
        /// Without a network, the first refresh waits for the base availability handler.
        /// </summary>
        protected override void NavigatedToHandler()
        {
            base.NavigatedToHandler();

            UpdateCommand = new RelayCommand(
                () =>
                    {
                        if (UpdateInProgress 
                            || ExclusiveOperationInProgress)
                        {
                            return;
                        }

                        UpdateInProgress = true;

                        _protectedPayments.Clear();
                        _currentDate = DateTime.Today;
                        UpdateRequest();
                    });

            if (!DeviceNetworkInformation.IsNetworkAvailable)
            {
                DeviceNetworkInformation.NetworkAvailabilityChanged +=
                    NetworkAvailabilityChangedHandler;
                _needToRemoveNetworkAvailabilityChangedHandler = true;
            }
            else
            {
                UpdateCommand.Execute(null);
            }
        }

        /// <summary>
        /// Removes the availability handler only if it was added, then drops UpdateCommand.
        /// </summary>
        protected override void NavigatedFromHandler()
        {
            if (_needToRemoveNetworkAvailabilityChangedHandler)
            {
                DeviceNetworkInformation.NetworkAvailabilityChanged -=
                    NetworkAvailabilityChangedHandler;
            }

            UpdateCommand = null;
        }

        /// <summary>
        /// executionCompleted becomes false only when a further month is requested. Every early
        /// return and every exception therefore reaches the finally block with it true and ends the
        /// update.
        /// </summary>
        private void IncomingsResponseHandler(object sender, YmRequestCompletedEventArgs args)
        {
            bool executionCompleted = true;

            try
            {
                if (!PerformCommonYmResponseProcessing(
                        args, ErrorDescription.ErrorCaption(GetOperationType()),
                        typeof(OperationsHistoryResponse)))
                {
                    return;
                }

                var result = (OperationsHistoryResponse)args.Result;
                // Non-success results stop the walk, except a TechnicalError that carries a
                // noHistoryItems error. That case is treated as an empty month, so the count check
                // below can still move to the previous month.
                if (result.ResultCode != YmResultCode.Success)
                {
                    if (result.ResultCode != YmResultCode.TechnicalError
                        || !result.ErrorList.Any(x => x.ErrorCode == "noHistoryItems"))
                    {
                        return;
                    }
                }

                if (result.History != null)
                {
                    // Except drops operations equal to ones already held, using Operation's own
                    // equality, and also removes duplicates within this batch.
                    IEnumerable<Operation> newProtectedPayments =
                        result.History
                              .Where(x => x.Status == OperationStatus.Incompleted)
                              .Select(
                                  x =>
                                  new Operation
                                      {
                                          OperationTime = x.OperationTime,
                                          Id = x.PaymentId,
                                          Sum = x.Sum,
                                          Description = x.Description,
                                          IsFavorite = x.IsFavorite,
                                          IsRepeat = x.IsFavorite,
                                          Scid = x.Scid
                                      }).Except(_protectedPayments);

                    foreach (Operation op in newProtectedPayments)
                    {
                        _protectedPayments.Add(op);
                    }
                }

                // For example, with a target of 5 and 2 payments found this month, the previous
                // month is requested next. This repeats until 5 are held or the cursor reaches
                // _upToDate, which covers the current month plus at most twelve earlier ones.
                if (_protectedPayments.Count < _protectedPaymentsCount
                    && _currentDate > _upToDate)
                {
                    // Keeping UpdateInProgress set blocks UpdateCommand from starting a parallel
                    // walk while the next month is being fetched.
                    executionCompleted = false;
                    _currentDate = _currentDate.AddMonths(-1);
                    UpdateRequest();
                }
            }
            finally
            {
                if (executionCompleted)
                {
                    UpdateInProgress = false;
                }
            }
        }

        #endregion

        #endregion
    }
}
