/*
 * Drives the sign-in page: it keeps the entered login and password, starts an asynchronous client
 * login and handles the result through the client's LoginCompleted event, which is subscribed only
 * while the page is shown. A failed result is kept and passed into the next attempt. A captcha
 * error raises a challenge whose answer retries the login; other errors show a dialog or open the
 * web login page. On success, a first-time login asks for account info before opening the main
 * page, and any other login goes back. LoginInProgress stays true from the start of an attempt
 * until one of these paths ends it.
 */
using System;
using System.Windows;
using JetBrains.Annotations;
using Yandex.Money.API;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Account;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewMessages;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.MVVM;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	public class LoginViewModel : YandexMoneyViewModelBase, ILoginViewModel
	{
		private readonly IYandexMoneyClient _yandexMoneyClient;
		private readonly IYandexMoneyBrowserUriProvider _browserUriProvider;
		private RelayCommand _addNewAccountCommand;
		private RelayCommand _restorePasswordCommand;
		private RelayCommand _showAboutCommand;
		private RelayCommand _loginCommand;
		private RelayCommand _handleGoBackCommand;
		private RelayCommand<string> _handlePasswordChanged;
		/// <summary>
		/// Last failed authorization result, null until a login fails; it is sent with every later
		/// LoginAsync call.
		/// </summary>
		private PassportAuthorizationError _lastLoginEror;
		private string _login;
		private string _password;
		private bool _loginInProgress;

		public LoginViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager,
			[NotNull] IYandexMoneyClient yandexMoneyClient, [NotNull] IYandexMoneyBrowserUriProvider browserUriProvider)
			: base(uiDispatcher, navigationManager)
		{
			_yandexMoneyClient = yandexMoneyClient;
			_browserUriProvider = browserUriProvider;
			RememberMe = true;
		}

		#region overrides

		protected override void NavigatedToHandler()
		{
			base.NavigatedToHandler();
			// Subscribed here and removed in NavigatedFromHandler, so login results that arrive
			// while another page is shown are not handled by this view model.
			_yandexMoneyClient.LoginCompleted += YandexMoneyClientLoginCompleted;
		}

		protected override void NavigatedFromHandler()
		{
			base.NavigatedFromHandler();
			_yandexMoneyClient.LoginCompleted -= YandexMoneyClientLoginCompleted;
		}

		#endregion overrides

		/// <summary>
		/// When true, a successful login is followed by an account info request instead of going
		/// back.
		/// </summary>
		public bool IsInitialLogin { get; set; }

		public string Login
		{
			get
			{
				return _login;
			}
			set
			{
				_login = value;
				// Refreshes LoginCommand's can-execute state, so the command turns on once both
				// login and password are non-empty.
				_loginCommand.OnCanExecuteChanged(new EventArgs());
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
				_loginCommand.OnCanExecuteChanged(new EventArgs());
			}
		}

		public bool RememberMe { get; set; }

		public bool LoginInProgress
		{
			get
			{
				return _loginInProgress;
			}
			private set
			{
				_loginInProgress = value;
				OnPropertyChanged("LoginInProgress");
			}
		}

		public RelayCommand LoginCommand
		{
			get
			{
				return _loginCommand ?? (_loginCommand = new RelayCommand(
					() =>
					{
						LoginInProgress = true;
						// Passes no captcha answer; the result comes back through
						// YandexMoneyClientLoginCompleted, which decides when LoginInProgress is
						// cleared.
						_yandexMoneyClient.LoginAsync(_login, _password, _lastLoginEror, null, RememberMe);
					},
					() =>
					{
						// Пароль и логин не должны быть пустыми, чтобы этот метод вернул true
						return !String.IsNullOrEmpty(_login) && !String.IsNullOrEmpty(_password);
					}));
			}
		}

		/// <summary>
		/// Выполняет переход на страницу создания нового аккаунта.
		/// </summary>
		public RelayCommand AddNewAccountCommand
		{
			get
			{
				return _addNewAccountCommand ?? (_addNewAccountCommand = new RelayCommand(
					() =>
					{
						NavigationManager.NavigateToExternalUrl(_browserUriProvider.RegistrationUri);
					}));
			}
		}

		/// <summary>
		/// Выполняет переход на страницу востановления пароля.
		/// </summary>
		public RelayCommand RestorePasswordCommand
		{
			get
			{
				return _restorePasswordCommand ?? (_restorePasswordCommand = new RelayCommand(
					() =>
					{
						NavigationManager.NavigateToExternalUrl(_browserUriProvider.RestorePasswordUri);
					}));
			}
		}

		/// <summary>
		/// Выполняет переход на страницу "О программе".
		/// </summary>
		public RelayCommand ShowAboutCommand
		{
			get
			{
				return _showAboutCommand ?? (_showAboutCommand = new RelayCommand(
					() =>
					{
						NavigationManager.NavigateToAbout();
					}));
			}
		}

		public RelayCommand HandleGoBack
		{
			get
			{
				return _handleGoBackCommand ?? (_handleGoBackCommand = new RelayCommand(
					() =>
					{
						NavigationManager.RemoveBackHistory(0);
					}));
			}
		}

		/// <summary>
		/// Routes each new password through the Password setter, so LoginCommand's can-execute
		/// state is refreshed as well.
		/// </summary>
		public RelayCommand<string> HandlePasswordChanged
		{
			get
			{
				return _handlePasswordChanged ?? (_handlePasswordChanged = new RelayCommand<string>(newPassword => Password = newPassword));
			}
		}

		private void YandexMoneyClientLoginCompleted(object sender, PassportAuthorizationError error)
		{
			// Any status other than "ok" is treated as an error.
			if (error.Status == "ok")
			{
				// LoginInProgress is left true here; AccountInfoResponseHandler clears it when the
				// account info request finishes.
				if (IsInitialLogin)
				{
					// При первом входе необходимо понять, есть ли счет у данного пользователя
					_yandexMoneyClient.PerformRequest(new AccountInfoRequest<AccountInfoResponse>
						{
							CallBackHandler = AccountInfoResponseHandler
						});
				}
				else
				{
					NavigationManager.GoBack();
					LoginInProgress = false;
				}
				return;
			}
			// сообщаем, что получили ошибку
			_lastLoginEror = error;
			// Because the error is stored first, both the captcha retry and any later manual login
			// send it with LoginAsync.
			if (error.IsCaptchaRequired())
			{
				// captcha required
				if(error.Status == "captcha-invalid")
				{
					// An invalid captcha first shows an error dialog, and a new captcha challenge
					// is still raised after it.
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["CaptchaInvalidAuthError"],
						(string)Application.Current.Resources.MergedDictionaries[1]["AuthorizationError"]);
				}

				var challenge = new Challenge
				{
					Type = ChallengeType.Captcha,
					Url = error.CaptchaUrl
				};
				var challengeMessage = new ChallengeMessage(challenge, challengeResult =>
				{
					// A null result means the challenge was dismissed: the login can be tried again.
					if(challengeResult == null)
					{
						LoginInProgress = false;
						return;
					}
					// The retry keeps LoginInProgress true and its result comes back to this same
					// handler, so a wrong answer can lead to another challenge.
					_yandexMoneyClient.LoginAsync(_login, _password, _lastLoginEror, challengeResult.CaptchaAnswer, RememberMe);
				})
				{
					Title = (string)Application.Current.Resources.MergedDictionaries[1]["LoginCaptchaRequestName"]
				};
				SendChallengeMessage(challengeMessage);
			}
			else
			{
				// Non-captcha errors end the attempt here. Known statuses map to strings in the
				// application's second merged resource dictionary; for example, "no-network" shows
				// NoNetworkAuthError under the AuthorizationError caption.
				LoginInProgress = false;
				string message;
				switch (error.Status)
				{
					case "login-empty":
						message = (string)Application.Current.Resources.MergedDictionaries[1]["LoginEmptyAuthError"];
						break;
					case "password-empty":
						message = (string)Application.Current.Resources.MergedDictionaries[1]["PasswordEmptyAuthError"];
						break;
					case "account-not-found":
						message = (string)Application.Current.Resources.MergedDictionaries[1]["AccountNotFoundAuthError"];
						break;
					case "password-invalid":
						message = (string)Application.Current.Resources.MergedDictionaries[1]["PasswordInvalidAuthError"];
						break;
					case "internal-exception":
						message = (string)Application.Current.Resources.MergedDictionaries[1]["InternalExceptionAuthError"];
						break;
					case "no-network":
						message = (string)Application.Current.Resources.MergedDictionaries[1]["NoNetworkAuthError"];
						break;
					default:
						// For an unknown status the message stays empty, so no dialog is shown and
						// the web login page opens instead.
						message = String.Empty;
						// show login web page
						NavigationManager.NavigateToExternalUrl(_browserUriProvider.LoginUri);
						break;
				}
				if (!String.IsNullOrEmpty(message))
				{
					SendDialogMessage(message, (string)Application.Current.Resources.MergedDictionaries[1]["AuthorizationError"]);
				}
			}
		}

		private void AccountInfoResponseHandler(object sender, YmRequestCompletedEventArgs args)
		{
			try
			{
				// If the shared response check returns false, the handler stops without
				// navigating; the finally block still clears LoginInProgress.
				if (!PerformCommonYmResponseProcessing(args, (string)Application.Current.Resources.MergedDictionaries[1]["AccountInfoError"],
					typeof(AccountInfoResponse)))
				{
					return;
				}
				var result = (AccountInfoResponse)args.Result;
				// A no-account result code shows the same no-account hint as a user with no account,
				// and the main page is not opened.
				if (result.UserState == YmUserState.NoAccount || result.ResultCode == YmResultCode.NoAccount)
				{
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["NoAccountHintMessage"],
						(string)Application.Current.Resources.MergedDictionaries[1]["NoAccountHintCaption"]);
				}
				else
				{
					// Only a user who has an account reaches the main page.
					NavigationManager.NavigateToMain();
				}
			}
			finally
			{
				LoginInProgress = false;
			}
		}
	}
}
