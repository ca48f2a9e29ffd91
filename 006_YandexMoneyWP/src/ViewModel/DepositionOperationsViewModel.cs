/*
 * View model for the list of deposits into the account, loading history in pages through the
 * shared history base class. UpdateCommand requests from offset 0, and FetchMoreData requests from
 * the current list length once the list is scrolled to its bottom. Both paths refuse to start
 * while an update or exclusive operation is running, and they set UpdateInProgress before sending.
 * The request callback clears that flag on failure, and otherwise hands the response to the base
 * handler on a thread-pool thread. ErrorDescription maps an operation type to an error caption
 * taken from the second merged resource dictionary.
 */
using System.Threading;
using System.Windows;
using JetBrains.Annotations;
using Microsoft.Phone.Net.NetworkInformation;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;
using Yandex.MVVM;

namespace Yandex.Money.WP.ViewModel
{
    /// <summary>
    /// Представляется модель представления для страницы списка зачислений на счет.
    /// </summary>
    public class DepositionOperationsViewModel : HistoryOperationsViewModel<IDepositionsVirtualList>,
                                                 IDepositionOperationsViewModel    
    {
        #region Instance Fields

        /// <summary>
        /// Set when navigation finds no network and subscribes to NetworkAvailabilityChanged.
        /// NavigatedFromHandler checks it to decide whether to unsubscribe.
        /// </summary>
        private bool _needToRemoveNetworkAvailabilityChangedHandler;

        #endregion

        #region Instance Methods

        public DepositionOperationsViewModel(
            [NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager,
            [NotNull] IYandexMoneyClient yandexMoneyClient, [NotNull] IHistoryOperationProcessor operationProcessor,
            [NotNull] IStorageManager storageManager)
            : base(uiDispatcher, navigationManager, yandexMoneyClient, operationProcessor,storageManager)
        {
        }

        public override OperationType GetOperationType()
        {
            return OperationType.Deposition;
        }

        /// <summary>
        /// The single argument must be a boxed int, otherwise no request is made. UpdateCommand
        /// passes 0 and FetchMoreData passes the current list count, so with 20 operations loaded
        /// the request is built with 20.
        /// </summary>
        public override void UpdateRequest(object[] arg = null)
        {
            if (arg == null || arg.Length == 0 || !(arg[0] is int))
            {
                return;
            }

            IYandexMoneyClient client = YandexMoneyClient;

            var request = 
                new DepositionsRequest<OperationsHistoryResponse>((int)arg[0])
            {
                CallBackHandler = (sender, args) =>
                {
                    // When common processing rejects the response, no further handler runs, so
                    // UpdateInProgress must be cleared here. Otherwise the next update would be
                    // blocked forever.
                    if (!PerformCommonYmResponseProcessing(
                            args, ErrorDescription.ErrorCaption(GetOperationType()),
                            typeof(OperationsHistoryResponse)))
                    {
                        UpdateInProgress = false;
                        return;
                    }

                    // большие библиотеки очень долго парсятся в одном потоке из-за затраты на выполнения JIT
                    // поэтому необходимо перенести обработку ответа на рабочий поток
                    ThreadPool.QueueUserWorkItem(callBack => UpdateOperationsResponseHandler(args));
                }
            };

            client.PerformRequest(request);
        }

        #region private void FetchMoreData(object sender, BoundaryChangedEventArgs e)

        /// <summary>
        /// Called by the list boundary detector, and continues only when the bottom edge has been
        /// reached and the oldest operation has not yet been loaded.
        /// </summary>
        private void FetchMoreData(object sender, BoundaryChangedEventArgs e)
        {
            if (!e.IsReached
                || e.Boundary != Boundary.Bottom
                || IsInitialOperationReached)
            {
                return;
            }

            // This guard stops a second page request from overlapping one that is still in flight.
            if (UpdateInProgress
                || ExclusiveOperationInProgress)
            {
                return;
            }

            UpdateInProgress = true;
            // The next page starts at the number of items already in the list.
            UpdateRequest(new object[] { OperationsList.Count });
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// UpdateCommand is rebuilt on every visit. Without a network, the first load waits for the
        /// base class's availability handler, and otherwise it starts at once.
        /// </summary>
        protected override void NavigatedToHandler()
        {
            base.NavigatedToHandler();

            ListBoxBoundaryDetector.BoundaryChanged += FetchMoreData;

            UpdateCommand = new RelayCommand(() =>
            {
                if (UpdateInProgress
                    || ExclusiveOperationInProgress)
                {
                    return;
                }

                UpdateInProgress = true;

                UpdateRequest(new object[] { 0 });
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
        /// Unsubscribes from both events and drops UpdateCommand, so the next visit wires
        /// everything up again.
        /// </summary>
        protected override void NavigatedFromHandler()
        {
            if (_needToRemoveNetworkAvailabilityChangedHandler)
            {
                DeviceNetworkInformation.NetworkAvailabilityChanged -=
                    NetworkAvailabilityChangedHandler;
            }

            ListBoxBoundaryDetector.BoundaryChanged -= FetchMoreData;
            UpdateCommand = null;
        }

        #endregion Instance

        #endregion Instance Methods
    }

    /// <summary>
    /// Shared by the deposit, incoming and outgoing view models to title their load errors.
    /// </summary>
    public static class ErrorDescription
    {
        #region static string ErrorCaption(OperationType operationType)

        public static string ErrorCaption(OperationType operationType)
        {
            // Reads index 1 of the application's merged dictionaries and casts the entry to
            // string. Incoming maps to UpdateIncomingsError, and any type not listed falls back to
            // UpdateOperationsError.
            switch (operationType)
            {
                case OperationType.Deposition:
                    return (string)Application.Current.Resources.
                        MergedDictionaries[1]
                        ["UpdateDepositionsError"];

                case OperationType.Outgoing:
                    return (string)Application.Current.Resources.
                        MergedDictionaries[1]
                        ["UpdateOutgoingsError"];

                 case OperationType.Incoming:
                    return (string)Application.Current.Resources.
                        MergedDictionaries[1]
                        ["UpdateIncomingsError"];
                
                default:
                    return (string)Application.Current.Resources.
                        MergedDictionaries[1]
                        ["UpdateOperationsError"];
            }
        }

        #endregion static string ErrorCaption(OperationType operationType)
    }
}
