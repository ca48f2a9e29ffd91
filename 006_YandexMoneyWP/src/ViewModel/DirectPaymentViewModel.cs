/*
 * Backs the direct person-to-person payment form. It holds the payee, the sum, the texts and the
 * protection settings, keeps the sum and the sum with fee in step, and raises change notifications
 * for the view. Requesting a payment first fetches showcase parameters for the chosen mode and
 * caches them. It then hands the payment processor a DirectPaymentParams built from the form.
 * PaymentInProgress is shared by the command guard, the response handler and the processor's start
 * and stop events, and it blocks a second request while one is running. Init loads the form from a
 * DirectPaymentState, and leaving the page writes the form back into that state.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using JetBrains.Annotations;
using Yandex.Money.API;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Navigation.States;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.MVVM;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    public class DirectPaymentViewModel : YandexMoneyViewModelBase, IDirectPaymentViewModel
    {
        /// <summary>
        /// Showcase id queried for the extra parameters of an ordinary transfer.
        /// </summary>
        private const int P2PScid = 767;

        /// <summary>
        /// Showcase id queried when the transfer is protected by a code.
        /// </summary>
        private const int ProtectedP2PScid = 1431;


        private readonly INavigationManager _navigationManager;
        private readonly IYandexMoneyClient _yandexMoneyClient;
        private readonly IPaymentProcessor _paymentProcessor;

        /// <summary>
        /// The state passed to Init; it holds the form while the user is on other pages.
        /// </summary>
        private DirectPaymentState _state;

        /// <summary>
        /// Cached form values from each showcase. They are null until fetched, and they stay null
        /// if the showcase returned no form, so the next request fetches again.
        /// </summary>
        private Dictionary<string, string> _p2PAdditionalParams;
        private Dictionary<string, string> _protectedP2PAdditionalParams;

        private string _payee;
        private decimal _sum;
        private decimal _sumWithFee;
        private bool _isProtected;
        private TimeSpan _protectionPeriod = TimeSpan.FromDays(1);
        private string _protectionCode;
        private string _comment = string.Empty;
        private string _description = string.Empty;
        private bool _paymentInProgress;

        private RelayCommand _requestPaymentCommand;
        private RelayCommand _goBackCommand;
        private RelayCommand _getNewProtectionCodeCommand;


        public DirectPaymentViewModel(
            IUiDispatcher uiDispatcher,
            [NotNull] INavigationManager navigationManager,
            [NotNull] IYandexMoneyClient yandexMoneyClient,
            [NotNull] IPaymentProcessor paymentProcessor)
            : base(uiDispatcher, navigationManager)
        {
            _navigationManager = navigationManager;
            _yandexMoneyClient = yandexMoneyClient;
            _paymentProcessor = paymentProcessor;

            // These events keep PaymentInProgress in step with the processor's work, and that flag
            // is what re-enables the payment command.
            _paymentProcessor.PaymentProcessingStarted += (s, e) =>
            {
                PaymentInProgress = true;
            };

            _paymentProcessor.PaymentProcessingStopped += (s, e) =>
            {
                PaymentInProgress = false;
            };
        }


        protected override void NavigatedToHandler()
        {
            base.NavigatedToHandler();

            // A code restored by Init is kept; a new one is drawn only when none exists.
            if (string.IsNullOrEmpty(ProtectionCode))
            {
                GetNewProtectionCodeCommand.Execute(null);
            }
        }


        protected override void NavigatedFromHandler()
        {
            base.NavigatedFromHandler();

            if (_state != null)
            {
                // Saving the form here lets Init restore it when the page is shown again with this
                // state.
                _state.PaymentParams = GetDirectPaymentParams();
            }
        }


        #region Settings

        public string Payee
        {
            get { return _payee; }
            set
            {
                _payee = value;
                OnPropertyChanged("Payee");
                // Re-evaluates the payment command's guard, which requires a non-empty payee.
                RequestPaymentCommand.OnCanExecuteChanged(EventArgs.Empty);
            }
        }


        public decimal Sum
        {
            get { return _sum; }
            set
            {
                // Returning early on an equal value avoids a needless fee recalculation and
                // needless notifications.
                if (_sum == value)
                {
                    return;
                }

                _sum = value;
                // The amount including the fee is recomputed from the new sum, and both properties
                // are announced because both changed.
                _sumWithFee = SumUtils.CalcSumWithFee(_sum, true);

                OnPropertyChanged("Sum");
                OnPropertyChanged("SumWithFee");
                RequestPaymentCommand.OnCanExecuteChanged(EventArgs.Empty);
            }
        }


        public decimal SumWithFee
        {
            get { return _sumWithFee; }
            set
            {
                if (_sumWithFee == value)
                {
                    return;
                }

                _sumWithFee = value;
                // The same helper with false derives Sum back from the entered amount, so
                // whichever box the user edits, the other one follows.
                _sum = SumUtils.CalcSumWithFee(_sumWithFee, false);

                OnPropertyChanged("SumWithFee");
                OnPropertyChanged("Sum");
                RequestPaymentCommand.OnCanExecuteChanged(EventArgs.Empty);
            }
        }


        public bool IsProtected
        {
            get { return _isProtected; }
            set
            {
                _isProtected = value;

                OnPropertyChanged("IsProtected");
            }
        }


        public string ProtectionCode
        {
            get { return _protectionCode; }
            set
            {
                _protectionCode = value;

                OnPropertyChanged("ProtectionCode");
            }
        }


        public TimeSpan ProtectionPeriod
        {
            get { return _protectionPeriod; }
            set
            {
                _protectionPeriod = value;

                OnPropertyChanged("ProtectionPeriod");
            }
        }


        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;

                OnPropertyChanged("Comment");
            }
        }


        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;

                OnPropertyChanged("Description");
            }
        }


        public bool PaymentInProgress
        {
            get { return _paymentInProgress; }
            private set
            {
                _paymentInProgress = value;

                OnPropertyChanged("PaymentInProgress");
                // This flag is part of the command guard, so the payment button is disabled while
                // a payment runs.
                RequestPaymentCommand.OnCanExecuteChanged(EventArgs.Empty);
            }
        }

        #endregion


        #region Commands

        public RelayCommand RequestPaymentCommand
        {
            get
            {
                return _requestPaymentCommand ?? (_requestPaymentCommand = new RelayCommand(() =>
                {
                    // Guards against repeated taps that arrive before the view re-queries
                    // CanExecute.
                    if (PaymentInProgress)
                    {
                        return;
                    }
                    // The flag is set before any request so the form stays locked during the
                    // showcase lookup as well as during the payment.
                    PaymentInProgress = true;

                    // Extra parameters are fetched once per mode. The first request for a
                    // protected or plain transfer queries that mode's showcase, and the response
                    // handler then pays. Later requests go straight to the payment.
                    if (IsProtected && _protectedP2PAdditionalParams == null)
                    {
                        _yandexMoneyClient.PerformRequest(new ShowcaseParametersRequest<ShowcaseParametersResponse>(ProtectedP2PScid)
                        {
                            CallBackHandler = ShowcaseParametersResponseHandler
                        });
                    }
                    else if (!IsProtected && _p2PAdditionalParams == null)
                    {
                        _yandexMoneyClient.PerformRequest(new ShowcaseParametersRequest<ShowcaseParametersResponse>(P2PScid)
                        {
                            CallBackHandler = ShowcaseParametersResponseHandler
                        });
                    }
                    else
                    {
                        // Here PaymentInProgress stays set until the processor's stop event clears
                        // it.
                        _paymentProcessor.PerformDirectPayment(GetDirectPaymentParams());
                    }
                }, () => !PaymentInProgress && !string.IsNullOrEmpty(Payee) && Sum != 0 && SumWithFee != 0));
            }
        }


        public RelayCommand GoBackCommand
        {
            get
            {
                return _goBackCommand ?? (_goBackCommand = new RelayCommand(() => { _navigationManager.NavigateToMain(); }));
            }
        }


        public RelayCommand GetNewProtectionCodeCommand
        {
            get
            {
                return _getNewProtectionCodeCommand ?? (_getNewProtectionCodeCommand = new RelayCommand(() =>
                {
                    // Draws a random four-digit code from a cryptographic generator. For example,
                    // the uint 123456789 gives 123456789 % 10000 = 6789, and a remainder of 42 is
                    // padded by D4 to "0042".
                    var generator = new RNGCryptoServiceProvider();
                    var bytes = new byte[4];
                    generator.GetBytes(bytes);
                    ProtectionCode = (BitConverter.ToUInt32(bytes, 0) % 10000).ToString("D4");
                }));
            }
        }

        #endregion


        public void Init(DirectPaymentState state)
        {
            _state = state;

            // With no saved parameters, the form gets its defaults and a new protection code;
            // otherwise the saved form is restored field by field.
            if (_state.PaymentParams == null)
            {
                Payee = string.Empty;
                Sum = 0;
                Comment = string.Empty;
                Description = string.Empty;
                IsProtected = false;
                ProtectionPeriod = TimeSpan.FromDays(1);
                GetNewProtectionCodeCommand.Execute(null);
            }
            else
            {
                Payee = _state.PaymentParams.Payee;
                // The saved Sum already includes the fee, because GetDirectPaymentParams stores
                // SumWithFee there. It is therefore assigned to SumWithFee, and Sum is derived
                // from it.
                SumWithFee = _state.PaymentParams.Sum; // Пользователя это всегда "С комиссией!"
                // Comment maps to Destination and Description to Comment, mirroring
                // GetDirectPaymentParams so that a save followed by a restore gives back the same
                // form.
                Comment = _state.PaymentParams.Destination;
                Description = _state.PaymentParams.Comment;
                IsProtected = _state.PaymentParams.UseProtection;
                // The stored uint is padded back to four digits, so 42 shows as "0042".
                ProtectionCode = _state.PaymentParams.ProtectionCode.ToString("D4");
                ProtectionPeriod = TimeSpan.FromDays(_state.PaymentParams.ProtectionPeriod);
            }
        }


        /// <summary>
        /// Builds the payment request from the current form. ProtectionCode must hold digits
        /// because it is parsed as a uint, and only the whole days of ProtectionPeriod are sent.
        /// </summary>
        private DirectPaymentParams GetDirectPaymentParams()
        {
            return new DirectPaymentParams
            {
                Payee = Payee,
                ShortDescription = PaymentUIConsts.DefaultDescription,
                Comment = Description,
                Destination = Comment,
                Sum = SumWithFee,
                UseProtection = IsProtected,
                ProtectionPeriod = (uint)ProtectionPeriod.Days,
                ProtectionCode = uint.Parse(ProtectionCode),
                AdditionalParams = IsProtected ? _protectedP2PAdditionalParams : _p2PAdditionalParams
            };
        }


        /// <summary>
        /// Runs when the showcase parameter request completes. It caches the returned form values
        /// for the current mode and then starts the payment.
        /// </summary>
        private void ShowcaseParametersResponseHandler(object sender, YmRequestCompletedEventArgs args)
        {
            // Stays true on every early return or exception, so the finally block unlocks the
            // form. It is cleared only after the processor has been handed the payment.
            bool paymentSucceeded = true;
            try
            {
                // If the shared response processing returns false, the localized ShowcaseError
                // text is passed along and the handler stops; finally then unlocks the form.
                if (!PerformCommonYmResponseProcessing(args, (string)Application.Current.Resources.MergedDictionaries[1]["ShowcaseError"], typeof(ShowcaseParametersResponse), true))
                {
                    return;
                }

                // Параметры прочитаны успешно!
                var response = (ShowcaseParametersResponse)args.Result;
                // A showcase without an XForm yields null parameters, which leaves the cache empty
                // so the next attempt fetches again.
                var xformDictionary = response.Showcase.XForm == null ? null : response.Showcase.XForm.GetAllValues();
                // The cache is chosen by IsProtected when the response arrives, not when the
                // request was sent.
                if (IsProtected)
                {
                    _protectedP2PAdditionalParams = xformDictionary;
                }
                else
                {
                    _p2PAdditionalParams = xformDictionary;
                }
                _paymentProcessor.PerformDirectPayment(GetDirectPaymentParams());

                // From here on, the processor's stop event, not this handler, clears
                // PaymentInProgress.
                paymentSucceeded = false;
            }
            finally
            {
                if (paymentSucceeded)
                {
                    PaymentInProgress = false;
                }
            }
        }
    }
}
