/*
 * Backs the page where the user receives or cancels a protected payment using its code word. Init
 * takes the operation and any saved code from the navigation state. Each command sends one API
 * request and blocks repeats through ActionInProgress until the shared response handler resets it.
 * The handler goes back a page on success. When the page is left, the typed code is written back
 * into the state so the page can restore it later.
 */
using System;
using System.Windows;
using JetBrains.Annotations;
using Yandex.MVVM;
using Yandex.Money.API;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Navigation.States;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	/// <summary>
	/// ViewModel для работы со страницей защищенных платежей
	/// </summary>
	public class ProtectedPaymentViewModel : YandexMoneyViewModelBase, IProtectedPaymentViewModel
	{
		#region Конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="uiDispatcher">Диспетчер потоков</param>
		/// <param name="navigationManager">Менеджер навигации</param>
		/// <param name="yandexMoneyClient">Клиент для обработки запросов к API</param>
		/// <exception cref="ArgumentNullException">Если хотя бы один из параметров равен null</exception>
		public ProtectedPaymentViewModel(IUiDispatcher uiDispatcher,
			[NotNull]INavigationManager navigationManager,
			[NotNull]IYandexMoneyClient yandexMoneyClient)
			: base(uiDispatcher, navigationManager)
		{
			_yandexMoneyClient = yandexMoneyClient;
		}

		#endregion Конструкторы

		#region Поля

		private readonly IYandexMoneyClient _yandexMoneyClient;

		/// <summary>
		/// The same state object that Init received and that NavigatedFromHandler writes back into;
		/// it stays null if Init got null.
		/// </summary>
		private ProtectedPaymentState _state;

		private string _protectionCode;
		private bool _actionInProgress;

		private RelayCommand _receivePaymentCommand;
		private RelayCommand _cancelPaymentCommand;

		#endregion Поля

		#region Публичные свойства

		/// <summary>
		/// Кодовое слово
		/// </summary>
		public string ProtectionCode
		{
			get
			{
				return _protectionCode;
			}
			set
			{
				_protectionCode = value;
				// Re-evaluates the receive command every time the code changes, so the button
				// enables or disables as the user types.
				ReceivePaymentCommand.OnCanExecuteChanged(new EventArgs());
				OnPropertyChanged("ProtectionCode");
			}
		}

		/// <summary>
		/// Информация о протекторованной операции
		/// </summary>
		public OperationInfo OperationDetails { get; private set; }

		/// <summary>
		/// Флаг отображения наличия выполняемого действия с операцией (получение оплаты/отмена платежа)
		/// </summary>
		public bool ActionInProgress
		{
			get
			{
				return _actionInProgress;
			}
			private set
			{
				_actionInProgress = value;
				OnPropertyChanged("ActionInProgress");
			}
		}

		/// <summary>
		/// Команда получения оплаты
		/// </summary>
		public RelayCommand ReceivePaymentCommand
		{
			get
			{
				// Created lazily on first access, which includes Init setting ProtectionCode. It
				// can execute only while the code word is non-empty.
				return _receivePaymentCommand ??
					(_receivePaymentCommand = new RelayCommand(() =>
					{
						if (ActionInProgress)
						{
							return;
						}
						// Set before the request is sent and reset in
						// ProcessProtectedPaymentActionResponse's finally block, so repeated taps
						// send only one request.
						ActionInProgress = true;

						_yandexMoneyClient.PerformRequest(
							new ReceiveProtectedPaymentRequest<ReceiveProtectedPaymentResponse>(OperationDetails.PaymentId,
								ProtectionCode)
							{
								CallBackHandler = (s, a) => ProcessProtectedPaymentActionResponse(a,
									ProtectedPaymentAction.Receiving)
							});
					},
					() => !String.IsNullOrEmpty(_protectionCode)));
			}
		}

		/// <summary>
		/// Команда отмены платежа
		/// </summary>
		public RelayCommand CancelPaymentCommand
		{
			get
			{
				// Unlike receiving, cancelling has no can-execute condition and needs no code
				// word.
				return _cancelPaymentCommand ??
					(_cancelPaymentCommand = new RelayCommand(() =>
					{
						if (ActionInProgress)
						{
							return;
						}
						ActionInProgress = true;

						_yandexMoneyClient.PerformRequest(
							new CancelProtectedPaymentRequest<CancelProtectedPaymentResponse>(OperationDetails.PaymentId)
							{
								CallBackHandler = (s, a) => ProcessProtectedPaymentActionResponse(a,
									ProtectedPaymentAction.Cancellation)
							});
					}));
			}
		}

		#endregion Публичные свойства

		#region Публичные методы

		/// <summary>
		/// Инициализация ViewModel
		/// </summary>
		/// <param name="state">Состояние страницы</param>
		public void Init(ProtectedPaymentState state)
		{
			_state = state;
			// With a null state, OperationDetails and ProtectionCode keep their previous values.
			if (_state != null)
			{
				OperationDetails = _state.OperationDetails;
				ProtectionCode = _state.ProtectionCode;
			}
		}

		#endregion Публичные методы

		#region Защищенные методы

		/// <summary>
		/// Сохранение состояния страницы для восстановления в случае Dictinated
		/// </summary>
		protected override void NavigatedFromHandler()
		{
			base.NavigatedFromHandler();
			if (_state != null)
			{
				// Stores the code typed so far, so a later Init from the same state restores it.
				_state.ProtectionCode = ProtectionCode;
			}
		}

		#endregion Защищенные методы

		#region Защищенные обработчики ответа API

		private void ProcessProtectedPaymentActionResponse(YmRequestCompletedEventArgs args,
			ProtectedPaymentAction action)
		{
			try
			{
				// The action selects both the error header and the response type expected by the
				// common response check, for example Cancellation pairs
				// CancelProtectedPaymentError with CancelProtectedPaymentResponse.
				var wrongParamsMessage = action == ProtectedPaymentAction.Receiving
					? (string)Application.Current.Resources.MergedDictionaries[1]["ReceiveProtectedPaymentError"]
					: (string)Application.Current.Resources.MergedDictionaries[1]["CancelProtectedPaymentError"];
				var responseType = action == ProtectedPaymentAction.Receiving
					? typeof (ReceiveProtectedPaymentResponse)
					: typeof (CancelProtectedPaymentResponse);

				if (!PerformCommonYmResponseProcessing(args,
					wrongParamsMessage,
					responseType,
					true))
				{
					return;
				}

				// A successful receive or cancel leaves the page, because the operation no longer
				// needs action here.
				NavigationManager.GoBack();
			}
			finally
			{
				// Reset on every outcome, including failures and exceptions, so either command can
				// be retried afterwards.
				ActionInProgress = false;
			}
		}

		#endregion Защищенные обработчики ответа API

		#region Информация о возможных действиях

		private enum ProtectedPaymentAction
		{
			Receiving,
			Cancellation
		};

		#endregion Информация о возможных действиях
	}
}
