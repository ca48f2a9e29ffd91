/*
 * Handles actions on history operations (showing details, repeating, creating a new payment, and
 * adding or removing a favorite) by sending API requests whose callbacks continue the flow and
 * finally navigate or update storage. The _isBusy flag allows one action at a time. An action
 * raises OperationProcessingStarted, and the handlers that end a flow call
 * StopOperationProcessing, which clears the flag and raises OperationProcessingStopped. Showing
 * details and repeating need payment authorization: unless the client is already authenticated, an
 * authorization request is sent and any challenge is answered through a ChallengeMessage before
 * the deferred action runs. Response errors go through PerformCommonYmResponseProcessing with a
 * localized error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using JetBrains.Annotations;
using Yandex.Common;
using Yandex.Money.API;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API.Methods.PaymentAuthorization;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewMessages;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	public class HistoryOperationProcessor : YandexMoneyViewModelBase, IHistoryOperationProcessor
	{
		private readonly IYandexMoneyClient _yandexMoneyClient;
		private readonly IStorageManager _storageManager;
		/// <summary>
		/// Set when an action starts and cleared only in StopOperationProcessing. While it is set,
		/// the public actions return at once, so a second request is dropped rather than queued.
		/// </summary>
		private bool _isBusy;

		public HistoryOperationProcessor(IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager, 
			[NotNull] IYandexMoneyClient yandexMoneyClient, [NotNull] IStorageManager storageManager)
			: base(uiDispatcher, navigationManager)
		{
			_yandexMoneyClient = yandexMoneyClient;
			_storageManager = storageManager;
		}

		/// <summary>
		/// Fetches full details by operation id, then opens the protected-payment page for incoming
		/// operations or the payment-details page for other types. The request is wrapped in an
		/// action so it can run either immediately or after authorization succeeds.
		/// </summary>
		public void ShowOperationDetails(Operation operation, OperationType operationType)
		{
			if (_isBusy)
			{
				return;
			}

			_isBusy = true;
			OnOperationProcessingStarted();

			Action showDetailsAction = delegate
			{
				try
				{
					var detailsRequest = new OperationDetailsRequest<OperationDetailsResponse>(operation.Id.ToString());
					detailsRequest.CallBackHandler =
						(s, args) => ProcessOperationDetails(operationType, args);
					_yandexMoneyClient.PerformRequest(detailsRequest);
				}
				catch (Exception ex)
				{
					// Ending processing here keeps a failed send from leaving _isBusy set, which
					// would block every later action.
					Logger.TrackException(ex);
					StopOperationProcessing();
				}
			};

			if (_yandexMoneyClient.IsAuthenticatedForPayments)
			{
				showDetailsAction();
				return;
			}

			// The factory gives the challenge prompt a title specific to this action. It is passed
			// on so that repeated challenges keep the same title.
			ChallengeMessageFactory challengeMessageFactory = (challenge, callback) => new ChallengeMessage(challenge, callback)
			{
				Title =
					(string)Application.Current.Resources.MergedDictionaries[1]["OperationChallengeRequestName"]
			};
			// A null challenge result makes the first authorization request carry no credentials.
			DoPaymentAuthorizationRequest(null, challengeMessageFactory, showDetailsAction);			
		}

		public void RepeatOperation(Operation operation)
		{
			if (_isBusy)
			{
				return;
			}

			// Only operations marked IsRepeat that have a scid can be repeated; other operations
			// are ignored without entering the busy state.
			if (!operation.IsRepeat || !operation.Scid.HasValue)
			{
				return;
			}

			// The Skype scid shows a hint dialog instead of repeating, and the busy state is never
			// entered.
			if (operation.Scid == Scids.SkypeScid && operation.Scid.HasValue)
			{
				SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["SkypeHint"],
					(string)Application.Current.Resources.MergedDictionaries[1]["SingleShopError"]);
				return;
			}

			_isBusy = true;
			OnOperationProcessingStarted();

			Action repeatAction = delegate
			{
				try
				{
					// A scid listed in Scids.P2PScids takes the direct-payment path, where one
					// request is enough. Any other scid is treated as a shop payment, which needs
					// a second request for the showcase.
					if (Scids.P2PScids.Any(x => x == operation.Scid.Value))
					{
						var request = new RepeatPaymentParamsRequest<RepeatDirectPaymentParamsResponse>(operation.Id);
						request.CallBackHandler = DirectPaymentRepeatParamsHandler;
						_yandexMoneyClient.PerformRequest(request);
						return;
					}

					// The scid is captured so that ProcessShopPaymentRepeatParams can request that
					// shop's showcase next.
					var shopRequest = new RepeatPaymentParamsRequest<RepeatShopPaymentParamsResponse>(operation.Id);
					shopRequest.CallBackHandler =
						(s, args) => ProcessShopPaymentRepeatParams(operation.Scid.Value, args);
					_yandexMoneyClient.PerformRequest(shopRequest);
				}
				catch (Exception ex)
				{
					Logger.TrackException(ex);
					StopOperationProcessing();
				}
			};

			if (_yandexMoneyClient.IsAuthenticatedForPayments)
			{
				repeatAction();
				return;
			}

			ChallengeMessageFactory challengeMessageFactory = (challenge, callback) => new ChallengeMessage(challenge, callback)
			{
				Title =
					(string)Application.Current.Resources.MergedDictionaries[1][
						"RepeatPaymentChallengeRequestName"]
			};
			DoPaymentAuthorizationRequest(null, challengeMessageFactory, repeatAction);
		}

		/// <summary>
		/// Works only on an operation that is currently a favorite. The response handler updates
		/// the flag both in storage and on the object.
		/// </summary>
		public void RemoveFavoriteOperation(Operation operation)
		{
			if (_isBusy)
			{
				return;
			}

			if (!operation.IsFavorite)
			{
				return;
			}

			_isBusy = true;
			OnOperationProcessingStarted();

			_yandexMoneyClient.PerformRequest(new FavoritePaymentRequest<FavoritePaymentResponse>(operation.Id.ToString(), false)
				{
					CallBackHandler = 
						(s, args) => ProcessFavoriteOperationResponse(operation, FavoriteOperationAction.RemoveFavorite, args)
				});
		}

		/// <summary>
		/// Mirror of RemoveFavoriteOperation: works only on an operation that is not yet a favorite
		/// and asks the server to mark it.
		/// </summary>
		public void AddFavoriteOperation(Operation operation)
		{
			if (_isBusy)
			{
				return;
			}

			if (operation.IsFavorite)
			{
				return;
			}

			_isBusy = true;
			OnOperationProcessingStarted();

			_yandexMoneyClient.PerformRequest(new FavoritePaymentRequest<FavoritePaymentResponse>(operation.Id.ToString(), true)
			{
				CallBackHandler =
					(s, args) => ProcessFavoriteOperationResponse(operation, FavoriteOperationAction.AddFavorite, args)
			});
		}

		public event EventHandler OperationProcessingStarted;
		public event EventHandler OperationProcessingStopped;

		private void OnOperationProcessingStarted()
		{
			if (OperationProcessingStarted != null)
			{
				OperationProcessingStarted(this, new EventArgs());
			}
		}

		private void OnOperationProcessingStopped()
		{
			if (OperationProcessingStopped != null)
			{
				OperationProcessingStopped(this, new EventArgs());
			}
		}

		private void StopOperationProcessing()
		{
			_isBusy = false;
			OnOperationProcessingStopped();
		}

		/// <summary>
		/// The finally block ends processing on every outcome, including a failed response and a
		/// navigation that throws.
		/// </summary>
		private void ProcessOperationDetails(OperationType operationType, YmRequestCompletedEventArgs args)
		{
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
					(string)Application.Current.Resources.MergedDictionaries[1]["OperationDetailsError"],
					typeof(OperationDetailsResponse), true))
				{
					return;
				}

				var result = (OperationDetailsResponse)args.Result;

				if (operationType == OperationType.Incoming)
				{
					NavigationManager.NavigateToProtectedPayment(result.OperationDetails);
				}
				else
				{
					NavigationManager.NavigateToPaymentDetails(result.OperationDetails, operationType);
				}
			}
			finally
			{
				StopOperationProcessing();
			}
		}

		/// <summary>
		/// needStopProcessing starts as true, so an early return or an exception ends processing.
		/// It is cleared only after the showcase request is sent, because ProcessShowcaseParams
		/// then takes over stopping.
		/// </summary>
		private void ProcessShopPaymentRepeatParams(int scid, YmRequestCompletedEventArgs args)
		{
			bool needStopProcessing = true;

			try
			{
				if (!PerformCommonYmResponseProcessing(args,
				(string)Application.Current.Resources.MergedDictionaries[1]["RepeatParamsError"],
				typeof(RepeatShopPaymentParamsResponse), true))
				{
					return;
				}

				var result = (RepeatShopPaymentParamsResponse)args.Result;

				var request = new ShowcaseParametersRequest<ShowcaseParametersResponse>(scid);
				request.CallBackHandler =
					(s, a) => ProcessShowcaseParams(result.PaymentParams, a);
				_yandexMoneyClient.PerformRequest(request);

				needStopProcessing = false;
			}
			finally
			{
				if (needStopProcessing)
				{
					StopOperationProcessing();
				}
			}
		}

		/// <summary>
		/// repeatPaymentParams holds the values used to prefill the shop form; CreateOperation
		/// passes null here. The form opens only when the showcase needs no additional
		/// authorization and has an XForm; otherwise a dialog explains why it cannot open.
		/// </summary>
		private void ProcessShowcaseParams(Dictionary<string, string> repeatPaymentParams, YmRequestCompletedEventArgs args)
		{
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
				(string)Application.Current.Resources.MergedDictionaries[1]["SingleShopError"],
				typeof(ShowcaseParametersResponse), true))
				{
					return;
				}

				var response = (ShowcaseParametersResponse)args.Result;

				// Any additional-authorization type other than Unknown causes the shop to be
				// refused.
				if (response.Showcase.AdditionalAuthorization != ShowcaseAdditionalAuthorizationType.Unknown)
				{
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["AdditionalAuthSingleShopError"]
						, (string)Application.Current.Resources.MergedDictionaries[1]["SingleShopError"]);
					return;
				}

				if (response.Showcase.XForm == null)
				{
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["SingleShopXformEmpty"]
						, (string)Application.Current.Resources.MergedDictionaries[1]["SingleShopXformEmptyCaption"]);
					return;
				}

				response.Showcase.XForm.SetAllValues(repeatPaymentParams);

				// The page header falls back to a resource string when the showcase name is null
				// or empty.
				var showcaseHeader = !string.IsNullOrEmpty(response.Showcase.Name)
					? response.Showcase.Name
					: (string)Application.Current.Resources.MergedDictionaries[1]["RepeatShowcaseName"];
				NavigationManager.NavigateToShop(response.Showcase.XForm, showcaseHeader);
			}
			finally
			{
				StopOperationProcessing();
			}
		}

		private void DirectPaymentRepeatParamsHandler(object sender, YmRequestCompletedEventArgs args)
		{
			try
			{
				if (!PerformCommonYmResponseProcessing(args,
				(string)Application.Current.Resources.MergedDictionaries[1]["RepeatParamsError"],
				typeof(RepeatDirectPaymentParamsResponse), true))
				{
					return;
				}

				var result = (RepeatDirectPaymentParamsResponse)args.Result;

				NavigationManager.NavigateToDirectPayment(result.PaymentParams);
			}
			finally
			{
				StopOperationProcessing();
			}
		}

		/// <summary>
		/// Without a challenge result, the request is sent bare. With one, it carries the user's
		/// password, token response and the three codes taken from that result.
		/// </summary>
		private void DoPaymentAuthorizationRequest(ChallengeResult challengeResult, 
			ChallengeMessageFactory challengeMessageFactory, Action authorizedAction)
		{
			try
			{
				PaymentAuthorizationRequest<PaymentAuthorizationResponse> paymentAuthorizationRequest =
					challengeResult == null
						? new PaymentAuthorizationRequest<PaymentAuthorizationResponse>()
						: new PaymentAuthorizationRequest<PaymentAuthorizationResponse>(challengeResult.Password, 
							challengeResult.TokenResponse, challengeResult.Code0, challengeResult.Code1, challengeResult.Code2);

				paymentAuthorizationRequest.CallBackHandler =
					(s, args) => ProcessPaymentAuthorizationResponse(args, challengeMessageFactory, authorizedAction);
				_yandexMoneyClient.PerformRequest(paymentAuthorizationRequest);
			}
			catch (Exception ex)
			{
				Logger.TrackException(ex);
				StopOperationProcessing();
			}
		}

		/// <summary>
		/// If the response contains a challenge, the user is prompted. A null answer ends
		/// processing, and any other answer sends a new authorization request with the same factory
		/// and action, so this repeats until no challenge is returned. Once no challenge is
		/// returned, authorizedAction runs.
		/// </summary>
		private void ProcessPaymentAuthorizationResponse(YmRequestCompletedEventArgs args, 
			ChallengeMessageFactory challengeMessageFactory, [NotNull] Action authorizedAction)
		{
			bool needStopProcessing = true;

			try
			{
				if (!PerformCommonYmResponseProcessing(
					args, (string)Application.Current.Resources.MergedDictionaries[1]["AuthorizationError"],
					typeof(PaymentAuthorizationResponse), true))
				{
					return;
				}

				var result = (PaymentAuthorizationResponse)args.Result;

				if (result.Challenge != null)
				{
					// Cleared before prompting because the challenge callback now decides whether
					// processing stops.
					needStopProcessing = false;
					SendChallengeMessage(challengeMessageFactory(result.Challenge, 
						challengeResult =>
							{
								if (challengeResult == null)
								{
									StopOperationProcessing();
								}
								else
								{
									DoPaymentAuthorizationRequest(challengeResult, challengeMessageFactory, authorizedAction);
								}
							}));
					return;
				}

				// Cleared before the action runs because the action's own catch block or its
				// response handler ends processing.
				needStopProcessing = false;
				authorizedAction();
			}
			finally
			{
				if (needStopProcessing)
				{
					StopOperationProcessing();
				}
			}
		}

		/// <summary>
		/// On success, the favorite flag is written to storage on a thread-pool thread, and the
		/// operation object is then updated on the UI dispatcher. Processing is stopped in the
		/// finally block without waiting for that queued update.
		/// </summary>
		private void ProcessFavoriteOperationResponse(Operation operation, FavoriteOperationAction action, 
			YmRequestCompletedEventArgs args)
		{

			try
			{
				string errorText = action == FavoriteOperationAction.RemoveFavorite
					? (string)Application.Current.Resources.MergedDictionaries[1]["RemoveFavoriteError"]
					: (string)Application.Current.Resources.MergedDictionaries[1]["AddFavoriteError"];

				if (!PerformCommonYmResponseProcessing(args, errorText, typeof(FavoritePaymentResponse), true))
				{
					return;
				}

				ThreadPool.QueueUserWorkItem(o =>
					{
						// Locking on _storageManager makes these queued updates run one after
						// another.
						lock (_storageManager)
						{
							bool isFavorite = action == FavoriteOperationAction.AddFavorite;

							// When the write for the outgoing type returns false, the write is
							// tried again with the deposition type.
							if (!_storageManager.SetOperationFavoriteFlag(operation.Id, OperationType.Outgoing, isFavorite))
							{
								_storageManager.SetOperationFavoriteFlag(operation.Id, OperationType.Deposition, isFavorite);
							}

							// The object's flag is set through the UI dispatcher because this code
							// runs on a pool thread.
							_uiDispatcher.BeginInvoke(() => { operation.IsFavorite = isFavorite; });
						}
					});
			}
			finally
			{
				StopOperationProcessing();
			}
		}

		/// <summary>
		/// Starts a new payment for the operation's scid without prefilled values. Operations
		/// without a scid are ignored, and the Skype scid shows a hint dialog. P2P scids end
		/// processing and open an empty direct-payment form at once, while other scids fetch the
		/// showcase first.
		/// </summary>
		public void CreateOperation(Operation operation)
		{
			if (_isBusy)
			{
				return;
			}

			if (!operation.Scid.HasValue)
			{
				return;
			}

			if (operation.Scid == Scids.SkypeScid && operation.Scid.HasValue)
			{
				SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["SkypeHint"],
					(string)Application.Current.Resources.MergedDictionaries[1]["SingleShopError"]);
				return;
			}

			_isBusy = true;

			try
			{
				if (Scids.P2PScids.Any(x => x == operation.Scid))
				{
					StopOperationProcessing();
					NavigationManager.NavigateToDirectPayment(null);
					return;
				}

				// OperationProcessingStarted is raised only on the showcase path, which waits for
				// a server response.
				OnOperationProcessingStarted();

				var showcaseParamsRequest = new ShowcaseParametersRequest<ShowcaseParametersResponse>(operation.Scid.Value);
				showcaseParamsRequest.CallBackHandler =
					(s, a) => ProcessShowcaseParams(null, a);
				_yandexMoneyClient.PerformRequest(showcaseParamsRequest);
			}
			catch (Exception ex)
			{
				Logger.TrackException(ex);
				StopOperationProcessing();
			}
		}

		/// <summary>
		/// Builds the ChallengeMessage for a challenge and its answer callback, letting each action
		/// set its own prompt title.
		/// </summary>
		private delegate ChallengeMessage ChallengeMessageFactory(
			Challenge challenge, Action<ChallengeResult> callback);

		/// <summary>
		/// Chooses the error text and the flag value written by ProcessFavoriteOperationResponse.
		/// </summary>
		private enum FavoriteOperationAction
		{
			AddFavorite,
			RemoveFavorite
		}
	}
}
