/*
 * Drives a payment through a chain of asynchronous API requests: create, confirm, optionally a
 * user confirmation dialog, process, success info, operation details, and finally navigation to
 * the success page. Each response handler starts the next request from the previous response,
 * passing the shared request id and CVC along. Only one payment runs at a time, guarded by a busy
 * flag. Every path that does not hand off to a further request or the dialog calls
 * StopPaymentProcessing, which clears the flag and raises PaymentProcessingStopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using JetBrains.Annotations;
using Yandex.Money.API;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Money.WP.ViewMessages;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	/// <summary>
	/// Класс управления процессом выполнения внешних и внутренних платежей
	/// </summary>
	public class PaymentProcessor : YandexMoneyViewModelBase, IPaymentProcessor
	{
		#region Конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="uiDispatcher">Диспетчер потоков</param>
		/// <param name="navigationManager">Менеджер навигации</param>
		/// <param name="yandexMoneyClient">Клиент для обработки запросов к API</param>
		/// <exception cref="ArgumentNullException">Если хотя бы один из параметров равен null</exception>
		/// <exception cref="ArgumentException">Если диспетчер не инициализирован</exception>
		public PaymentProcessor(IUiDispatcher uiDispatcher,
			[NotNull]INavigationManager navigationManager,
			[NotNull]IYandexMoneyClient yandexMoneyClient)
			: base(uiDispatcher, navigationManager)
		{
			_yandexMoneyClient = yandexMoneyClient;
		}

		#endregion Конструкторы

		#region Поля

		private readonly IYandexMoneyClient _yandexMoneyClient;

		private string _errorMessageHeader;

		private string _paymentRequestId;
		private string _cvc;
		/// <summary>
		/// Set when a payment starts and cleared only by StopPaymentProcessing, so it spans the
		/// whole request chain, not a single call.
		/// </summary>
		private bool _isBusy;

		#endregion Поля

		#region Список действий после которых можно использовать cvc и ответ на вопрос

		/// <summary>
		/// A confirm response whose action is in this list goes to the user dialog for money
		/// source, challenge answer and CVC. Such an action also keeps a failed confirm from ending
		/// the payment.
		/// </summary>
		private static readonly YmAction[] ChallengePaymentConfirmActions = 
		{
			YmAction.UnknownAction, // Например, если выбрали предоплаченную карту - просьба указать cvc.
			YmAction.ProceedToNextStep,
			YmAction.FirstChallengeStrongAuth
		};

		#endregion Список действий после которых можно использовать cvc и ответ на вопрос

		#region Публичные методы

		/// <summary>
		/// Выполнить перевод на счет
		/// </summary>
		/// <param name="paymentParams">Параметры перевода</param>
		public void PerformDirectPayment(DirectPaymentParams paymentParams)
		{
			// A second payment requested while one is running is silently ignored, and no events
			// are raised for it.
			if (_isBusy)
			{
				return;
			}
			_isBusy = true;
			_errorMessageHeader = (string)Application.Current.Resources.MergedDictionaries[1]["DirectPaymentError"];
			// Request id and CVC are reset for each new payment, so the first confirm request
			// always goes out with an empty CVC.
			_paymentRequestId = "";
			_cvc = "";

			OnPaymentProcessingStarted();

			_yandexMoneyClient.PerformRequest(
				new DirectPaymentCreateRequest<PaymentCreateResponse>(paymentParams)
				{
					CallBackHandler = PaymentCreateResponseHandler
				});
		}

		/// <summary>
		/// Выполнить перевод в пользу магазина
		/// </summary>
		/// <param name="paymentParams">Параметры перевода</param>
		public void PerformPaymentToShop(Dictionary<string, string> paymentParams)
		{
			if (_isBusy)
			{
				return;
			}
			_isBusy = true;
			_errorMessageHeader = (string)Application.Current.Resources.MergedDictionaries[1]["PaymentError"];
			_paymentRequestId = "";
			_cvc = "";

			OnPaymentProcessingStarted();

			_yandexMoneyClient.PerformRequest(
				new PaymentToShopCreateRequest<PaymentCreateResponse>(paymentParams) 
				{ 
					CallBackHandler = PaymentCreateResponseHandler
				});
		}

		#endregion Публичные методы

		#region Публичные события

		/// <summary>
		/// Распространяется в начале обработки платежа
		/// </summary>
		public event EventHandler PaymentProcessingStarted;

		/// <summary>
		/// Распространяется при завершении обработки платежа. 
		/// Вызывается ПОСЛЕ отображения сообщений об успешном платеже или ошибках.
		/// </summary>
		public event EventHandler PaymentProcessingStopped;

		#endregion Публичные события

		#region Защищенные методы

		private void OnPaymentProcessingStarted()
		{
			var h = PaymentProcessingStarted;
			if (h == null)
			{
				return;
			}
			h(this, new EventArgs());
		}

		private void OnPaymentProcessingStopped()
		{
			var h = PaymentProcessingStopped;
			if (h == null)
			{
				return;
			}
			h(this, new EventArgs());
		}

		/// <summary>
		/// The single exit point of a payment chain. It clears the busy flag before raising the
		/// event, so handlers of PaymentProcessingStopped can start a new payment.
		/// </summary>
		private void StopPaymentProcessing()
		{
			_isBusy = false;
			OnPaymentProcessingStopped();
		}

		#endregion Защищенные методы

		#region Защищенные обработчики ответов на запросы к API

		private void PaymentCreateResponseHandler(object sender, YmRequestCompletedEventArgs args)
		{
			// The flag starts true so that any early return or exception stops processing in
			// finally. It is cleared only right after the next request has been handed to the
			// client.
			var needDisableBusyState = true;
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
					_errorMessageHeader,
					typeof (PaymentCreateResponse),
					true))
				{
					return;
				}

				var paymentCreateResponse = (PaymentCreateResponse) args.Result;
				_paymentRequestId = paymentCreateResponse.RequestId;

				// The confirm request reuses the id from the create response. Its reply lands in
				// PaymentConfirmResponseHandler, which loops back to itself on Retry.
				_yandexMoneyClient.PerformRequest(
					new PaymentConfirmRequest<PaymentConfirmResponse>(_paymentRequestId, _cvc) 
					{ 
						CallBackHandler = PaymentConfirmResponseHandler
					});
				needDisableBusyState = false;
			}
			finally
			{
				if (needDisableBusyState)
				{
					StopPaymentProcessing();
				}
			}
		}

		private void PaymentConfirmResponseHandler(object sender, YmRequestCompletedEventArgs args)
		{
			var needDisableBusyState = true;
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
					_errorMessageHeader,
					typeof(PaymentConfirmResponse),
					false))
				{
					return;
				}

				var paymentConfirmResponse = (PaymentConfirmResponse)args.Result;

				// A failure does not always end the payment. For example, a failed response with
				// action ProceedToNextStep and one error shows that error, then falls through to
				// the money-source checks and normally opens the confirmation dialog. With any
				// other action besides Retry, the payment stops, and a generic technical error is
				// shown only when no specific error was given.
				if (paymentConfirmResponse.ResultCode != YmResultCode.Success) //Не удалось обработать договор
				{
					if (paymentConfirmResponse.ErrorList != null && paymentConfirmResponse.ErrorList.Count > 0)
					{
						SendDialogMessage(paymentConfirmResponse.ErrorList[0].ErrorMessage, _errorMessageHeader);
					}
					if (paymentConfirmResponse.Action != YmAction.Retry &&
						!ChallengePaymentConfirmActions.Contains(paymentConfirmResponse.Action))
					{
						if (paymentConfirmResponse.ErrorList == null || paymentConfirmResponse.ErrorList.Count == 0)
						{
							SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["TechnicalError"],
								_errorMessageHeader);
						}

						return;
					}
				}

				// Retry repeats the identical confirm request with the same id and CVC, keeping
				// the chain and the busy state alive.
				if (paymentConfirmResponse.Action == YmAction.Retry)
				{
					_yandexMoneyClient.PerformRequest(
						new PaymentConfirmRequest<PaymentConfirmResponse>(_paymentRequestId, _cvc) 
						{ 
							CallBackHandler = PaymentConfirmResponseHandler
						});
					needDisableBusyState = false;
					return;
				}

				// Without any money source there is nothing to pay from, so the user is told so
				// and processing stops.
				if (paymentConfirmResponse.MoneySourceList == null || paymentConfirmResponse.MoneySourceList.Count == 0)
				{
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["NoMoneySourcePaymentError"],
						_errorMessageHeader);
					return;
				}

				// The user must choose when several sources exist or when the action calls for a
				// challenge answer or CVC. The chain then pauses until the dialog result comes
				// back through Messenger.
				if (paymentConfirmResponse.MoneySourceList.Count > 1 ||
					ChallengePaymentConfirmActions.Contains(paymentConfirmResponse.Action))
				{
					var content = new ConfirmPaymentMessageContent
					{
						Challenge = paymentConfirmResponse.Challenge,
						MoneySources = paymentConfirmResponse.MoneySourceList
					};
					SendConfirmPaymentMessage(content, ConfirmPaymentMessageResultHandler);
					needDisableBusyState = false;
					return;
				}

				// With exactly one source and no challenge, the payment is processed directly with
				// no challenge answer and an empty CVC.
				_yandexMoneyClient.PerformRequest(
					new ProcessPaymentRequest<ProcessPaymentResponse>(
						_paymentRequestId,
						null,
						paymentConfirmResponse.MoneySourceList[0],
						"") 
					{ 
						CallBackHandler = ProcessPaymentResponseHandler
					});
				needDisableBusyState = false;
			}
			finally
			{
				if (needDisableBusyState)
				{
					StopPaymentProcessing();
				}
			}
		}

		private static void SendConfirmPaymentMessage(ConfirmPaymentMessageContent content,
			Action<ConfirmPaymentMessageResult> callback)
		{
			var message = new ConfirmPaymentMessage(content, callback);
			Messenger.Default.Send(message);
		}

		private void ConfirmPaymentMessageResultHandler(ConfirmPaymentMessageResult result)
		{
			var needDisableBusyState = true;
			try
			{
				// A missing result, money source or challenge answer is treated as the user
				// backing out, so processing stops here.
				if (result == null || result.MoneySource == null || result.ChallengeResult == null)
				{
					return;
				}

				// Cleared before the request is sent, unlike the other handlers, so only the
				// null-result path above stops processing in finally.
				needDisableBusyState = false;

				// The CVC is kept in the field, so a later Retry from the process step re-sends it
				// with the confirm request.
				_cvc = result.Cvc;

				_yandexMoneyClient.PerformRequest(
					new ProcessPaymentRequest<ProcessPaymentResponse>(
						_paymentRequestId,
						result.ChallengeResult,
						result.MoneySource,
						_cvc) 
					{ 
						CallBackHandler = ProcessPaymentResponseHandler
					});

			}
			finally
			{
				if (needDisableBusyState)
				{
					StopPaymentProcessing();
				}
			}
		}

		private void ProcessPaymentResponseHandler(object sender, YmRequestCompletedEventArgs args)
		{
			var needDisableBusyState = true;
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
					_errorMessageHeader,
					typeof(ProcessPaymentResponse),
					false))
				{
					return;
				}

				var processPaymentResponse = (ProcessPaymentResponse)args.Result;
				// Retry from the process step goes back to the confirm step, not to process again.
				// The confirm response may therefore reopen the dialog or choose a source anew.
				if (processPaymentResponse.Action == YmAction.Retry)
				{
					_yandexMoneyClient.PerformRequest(
						new PaymentConfirmRequest<PaymentConfirmResponse>(_paymentRequestId, _cvc) 
						{ 
							CallBackHandler = PaymentConfirmResponseHandler
						});
					needDisableBusyState = false;
					return;
				}

				// Only the first reported error is shown. Without any, the generic technical error
				// text is used instead.
				if (processPaymentResponse.ResultCode != YmResultCode.Success) //Не провести платеж.
				{
					if (processPaymentResponse.ErrorList != null && processPaymentResponse.ErrorList.Count > 0)
					{
						SendDialogMessage(processPaymentResponse.ErrorList[0].ErrorMessage, _errorMessageHeader);
						return;
					}
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["TechnicalError"],
						_errorMessageHeader);
					return;
				}

				_yandexMoneyClient.PerformRequest(
					new SuccessPaymentInfoRequest<SuccessPaymentInfoResponse>(_paymentRequestId) 
					{ 
						CallBackHandler = SuccessPaymentInfoResponseHandler
					});
				needDisableBusyState = false;
			}
			finally
			{
				if (needDisableBusyState)
				{
					StopPaymentProcessing();
				}
			}
		}

		private void SuccessPaymentInfoResponseHandler(object sender, YmRequestCompletedEventArgs args)
		{
			var needDisableBusyState = true;
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
					_errorMessageHeader,
					typeof(SuccessPaymentInfoResponse),
					true))
				{
					return;
				}

				var result = (SuccessPaymentInfoResponse)args.Result;

				// The lambda captures SuccessInfo from this response, so it is still available
				// alongside the operation details when the next request completes.
				_yandexMoneyClient.PerformRequest(
					new OperationDetailsRequest<OperationDetailsResponse>(result.SuccessInfo.PaymentId)
					{
						CallBackHandler = (s, a) => ProcessDetailsAndSuccess(result.SuccessInfo, a)
					});
				needDisableBusyState = false;
			}
			finally
			{
				if (needDisableBusyState)
				{
					StopPaymentProcessing();
				}
			}
		}

		#endregion Защищенные обработчики ответов на запросы к API

		/// <summary>
		/// The last link of the chain. On a valid details response it navigates to the success page
		/// with both the details and the success info.
		/// </summary>
		private void ProcessDetailsAndSuccess(SuccessInfo successInfo, YmRequestCompletedEventArgs args)
		{
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
					_errorMessageHeader,
					typeof (OperationDetailsResponse),
					true))
				{
					return;
				}

				var details = (OperationDetailsResponse) args.Result;
				NavigationManager.NavigateToSuccess(details.OperationDetails, successInfo);
			}
			finally
			{
				// Because nothing follows this step, processing is stopped on every path,
				// including failure and exception.
				StopPaymentProcessing();
			}
		}
	}
}
