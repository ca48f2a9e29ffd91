/*
 * Base view model for a paged operations history: derived classes supply the operation type and
 * send the request in UpdateRequest, and each reply goes to UpdateOperationsResponseHandler. That
 * handler merges the page into StorageManager while holding a lock on it, rebuilds OperationsList
 * on the UI dispatcher and may ask for the next page by advancing NextRecordOffset.
 * HistoryOperationProcessor start and stop events set ExclusiveOperationInProgress, which makes
 * the detail and repeat commands do nothing while processing runs. IsInitialOperationReached is
 * read lazily from storage and set when the server reports no more history.
 */
using System.Diagnostics.CodeAnalysis;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using System.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using JetBrains.Annotations;
using Yandex.Ioc;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Operations;
using Yandex.MVVM;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	public abstract class HistoryOperationsViewModel<T> : YandexMoneyViewModelBase, IHistoryOperationsViewModel
		where T : class, IOperationsVirtualList
	{
		protected readonly IYandexMoneyClient YandexMoneyClient;

		protected readonly IHistoryOperationProcessor HistoryOperationProcessor;
		protected readonly IStorageManager StorageManager;
		/// <summary>
		/// Starts at 0 and grows by each page's item count only when paging goes on; it is the only
		/// argument passed to UpdateRequest, e.g. a first page of 30 items leads to
		/// UpdateRequest([30]).
		/// </summary>
		protected int NextRecordOffset;

		/// <summary>
		/// Null means storage has not been checked yet; the getter fills it on first read, and the
		/// setter replaces it without a storage lookup.
		/// </summary>
		private bool? _isInitialOperationReached;
		
		protected bool IsInitialOperationReached
		{
			get
			{
				if (!_isInitialOperationReached.HasValue)
				{
					_isInitialOperationReached = CheckInitialOperation();
				}
				return _isInitialOperationReached.GetValueOrDefault();
			}

			set
			{
				_isInitialOperationReached = value;
			}
		}

		[NotNull]
		private readonly ListBoxBoundaryDetector _listBoxBoundaryDetector;
		public ListBoxBoundaryDetector ListBoxBoundaryDetector
		{
			get { return _listBoxBoundaryDetector; }
		}

		[NotNull]
		public RelayCommand UpdateCommand { get; protected set; }
		
		private RelayCommand<Operation> _showDetailsCommand;

		[NotNull]
		public RelayCommand<Operation> ShowDetailsCommand
		{
			get
			{
				// Created on first read and cached, so bindings always get the same command
				// instance.
				return _showDetailsCommand ?? (_showDetailsCommand = new RelayCommand<Operation>(
					operation =>
						{
							// Taps are ignored while the history processor reports that an
							// operation is being processed.
							if (ExclusiveOperationInProgress)
							{
								return;
							}
							HistoryOperationProcessor.ShowOperationDetails(operation, GetOperationType());
						}));
			}
		}

		private RelayCommand<Operation> _repeatCommand;

		[NotNull]
		public RelayCommand<Operation> RepeatCommand
		{
			get
			{
				return _repeatCommand ?? (_repeatCommand = new RelayCommand<Operation>(
					operation =>
						{
							if (ExclusiveOperationInProgress)
							{
								return;
							}
							HistoryOperationProcessor.RepeatOperation(operation);
						},
					operation => operation.IsRepeat));
			}
		}

		private bool _updateInProgress;

		public bool UpdateInProgress
		{
			get { return _updateInProgress; }
			set
			{
				_updateInProgress = value;
				OnPropertyChanged("UpdateInProgress");
			}
		}

		private bool _exclusiveOperationInProgress;
		public bool ExclusiveOperationInProgress
		{
			get { return _exclusiveOperationInProgress; }
			protected set
			{
				_exclusiveOperationInProgress = value;
				OnPropertyChanged("ExclusiveOperationInProgress");
			}
		}
		
		private bool _noOperations;

		public bool NoOperations
		{
			get { return _noOperations; }
			private set
			{
				_noOperations = value;
				OnPropertyChanged("NoOperations");
			}
		}

		private IOperationsVirtualList _operationsList;

		public IOperationsVirtualList OperationsList
		{
			get
			{
				return _operationsList ??
				       (_operationsList =
				        IocSingleton<MoneyIocInitializer>.Resolve<T>());
			}
			private set
			{
				_operationsList = value;
				OnPropertyChanged("OperationsList");
			}
		}

		/// <summary>
		/// Drops the list reference so the next OperationsList read resolves a new T, and releases
		/// storage data contexts under the same StorageManager lock used by every storage access
		/// here; no change notification is raised.
		/// </summary>
		public void ReleaseOperationsContext()
		{
			if (_operationsList != null)
			{
				_operationsList.Clear();
				_operationsList = null;
			}
			if (StorageManager != null)
			{
				lock (StorageManager)
				{
					StorageManager.ReleaseOperationsDataContexts();	
				}
			}
		}

		protected HistoryOperationsViewModel([NotNull] IUiDispatcher uiDispatcher,
		                                     [NotNull] INavigationManager navigationManager,
		                                     [NotNull] IYandexMoneyClient yandexMoneyClient,
		                                     [NotNull] IHistoryOperationProcessor historyOperationProcessor,
		                                     [NotNull] IStorageManager storageManager)
			: base(uiDispatcher, navigationManager)
		{
			YandexMoneyClient = yandexMoneyClient;
			HistoryOperationProcessor = historyOperationProcessor;
			// These handlers are the only place that sets ExclusiveOperationInProgress, and they
			// stay attached as long as the processor holds them.
			HistoryOperationProcessor.OperationProcessingStarted += (s, a) => { ExclusiveOperationInProgress = true; };
			HistoryOperationProcessor.OperationProcessingStopped += (s, a) => { ExclusiveOperationInProgress = false; };
			StorageManager = storageManager;
			NextRecordOffset = 0;
			_listBoxBoundaryDetector = new ListBoxBoundaryDetector(true);
		}

		public abstract OperationType GetOperationType();
		
		public abstract void UpdateRequest(object[] args = null);

		// Internal methods

		private bool CheckInitialOperation()
		{
			Operation opearation;
			lock (StorageManager)
			{
				opearation = StorageManager.GetMinTimeOperation(GetOperationType());
				if (opearation == null)
				{
					return false;
				}
				return opearation.AuxFlag == 1;
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public void UpdateOperationsResponseHandler(YmRequestCompletedEventArgs args)
		{
			bool noOperations = false;
			bool stopProgress = true;
			try
			{
				lock (StorageManager)
				{
					var response = args.Result as OperationsHistoryResponse;

					// A result that is not an OperationsHistoryResponse ends the handler, but the
					// finally block still clears UpdateInProgress and NoOperations.
					if (response == null)
					{
						return;
					}

					if (response.ResultCode != YmResultCode.Success)
					{
						// Of the failures, only UnknownError carrying a noHistoryItems error has
						// an effect: with an empty store it marks the list as having no
						// operations, otherwise it flags the oldest stored operation as the
						// initial one so paging is known to be complete.
						if (response.ResultCode == YmResultCode.UnknownError)
						{
							if (response.ErrorList.Any(x => x.ErrorCode == "noHistoryItems"))
							{
								noOperations = StorageManager.OperationsCount(GetOperationType()) == 0;
								if (!noOperations)
								{
									// All old operations are loaded
									var item = StorageManager.GetMinTimeOperation(GetOperationType());
									if (item == null)
									{
										return;
									}
									StorageManager.SetOperationAuxFlag(item.Id, GetOperationType(), AuxFlag.Initial);
									IsInitialOperationReached = true;
								}
							}
						}
						return;
					}

					// Empty store: the whole page is saved and the list rebuilt, and no further
					// page is requested.
					if (StorageManager.OperationsCount(GetOperationType()) == 0)
					{
						// Nothing stored yet, simply save first portion of operations
						StorageManager.SaveOperations(response.History, GetOperationType());

						_uiDispatcher.BeginInvoke(
							() =>
								{
									if (_operationsList != null)
									{
										_operationsList.Clear();
										_operationsList = null;
									}
									OperationsList =
										IocSingleton<MoneyIocInitializer>.Resolve<T>();
								});
						return;
					}
					// Check if operations list contains first and last operations from response
					var itemFirstStored = StorageManager.IsOperationStored(response.History[0], GetOperationType());
					var itemLastStored =
						StorageManager.IsOperationStored(response.History[response.History.Count - 1], GetOperationType());

					if (itemFirstStored && itemLastStored)
					{
						// All done
						return;
					}

					if (itemLastStored)
					{
						// Same as max time operation
						var maxTime = StorageManager.OperationMaxTime(GetOperationType());
						// Only items at or after the latest stored time are saved; e.g. with a
						// stored maximum of 10:00 and items at 10:30, 10:15, 10:00 and 9:45, the
						// 9:45 item is skipped.
						var newOperations = response.History.Where(x => x.OperationTime >= maxTime);

						StorageManager.SaveOperations(newOperations, GetOperationType());
						_uiDispatcher.BeginInvoke(
							() =>
							{
								if (_operationsList != null)
								{
									_operationsList.Clear();
									_operationsList = null;
								}
								OperationsList =
									IocSingleton<MoneyIocInitializer>.Resolve<T>();
							});
						return;
					}

					// The earliest stored time is read before saving, because the save below can
					// change it.
					var minTime = StorageManager.OperationMinTime(GetOperationType());
					StorageManager.SaveOperations(response.History, GetOperationType());
					// The list is rebuilt on the UI thread, since OperationsList raises a change
					// notification; the old list is cleared before it is replaced.
					_uiDispatcher.BeginInvoke(
						() =>
						{
							if (_operationsList != null)
							{
								_operationsList.Clear();
								_operationsList = null;
							}
							OperationsList =
								IocSingleton<MoneyIocInitializer>.Resolve<T>();
						});

					// If the page's first item is older than everything stored before, the page
					// added only older history and paging stops here.
					if (response.History[0].OperationTime < minTime)
					{
						return;
					}
					// At least the first one operation wasn't loaded
					stopProgress = false;
					NextRecordOffset += response.History.Count;
					UpdateRequest(new object[] {NextRecordOffset});
				}
			}
			finally
			{
				// UpdateInProgress stays true only on the chained-request path; NoOperations is
				// reassigned on every path, so any reply except noHistoryItems with an empty store
				// sets it to false.
				_uiDispatcher.BeginInvoke(() =>
				                          	{
				                          		if (stopProgress)
				                          		{
				                          			UpdateInProgress = false;
				                          		}
				                          		NoOperations = noOperations;
				                          	});
			}
		}

		/// <summary>
		/// Reacts only when a network interface connects, and runs UpdateCommand on the UI thread;
		/// the null check covers derived classes that have not assigned UpdateCommand.
		/// </summary>
		protected void NetworkAvailabilityChangedHandler(object sender, NetworkNotificationEventArgs e)
		{
			if (e.NotificationType != NetworkNotificationType.InterfaceConnected)
			{
				return;
			}
			_uiDispatcher.BeginInvoke(
				() =>
					{
						if (UpdateCommand != null)
						{
							UpdateCommand.Execute(null);
						}
					});
		}
	}
}
