/*
 * Sends API requests and passport logins through IPostWebClient instances that share one cookie
 * container. PerformRequest checks network and throttling, merges common and request fields and
 * posts; a request can then signal that passport login is needed. That signal parks the request
 * behind a running login, starts an automatic login from saved credentials, or hands back the
 * response. PerformPassportLoginCompleted follows redirects until one returns to the login return
 * path with a status, then saves the session and replays parked requests, or fails them.
 * _loginInProgress allows one login at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using JetBrains.Annotations;
using Microsoft.Phone.Controls;
using Yandex.Common;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Net;
using Yandex.Money.API.Net.Interfaces;

namespace Yandex.Money.API
{
    public class YandexMoneyClient : IYandexMoneyClient
    {
        /// <summary>
        /// IsAuthenticatedForPayments is true when this cookie is present and unexpired for the
        /// payment host.
        /// </summary>
        private const string PaymentSessionCookieName = "Secure_session_id";

		private readonly IYandexMoneyHostsProvider _hostsProvider;
		private readonly IPostWebClientFactory _passportPostWebClientFactory;
		private readonly IPostWebClientFactory _zenladorPostWebClientFactory;
		private readonly IPassportSessionManager _passportSessionManager;
        /// <summary>
        /// Shared by every web client created here, so cookies set during login are sent with later
        /// API calls. Logout replaces it, but clients created earlier keep the old instance.
        /// </summary>
        private CookieContainer _cookieContainer = new CookieContainer();
		/// <summary>
		/// Clients with a request in flight: each is added before its upload starts and removed
		/// when its completion is handled.
		/// </summary>
		private readonly List<IPostWebClient> _webClients = new List<IPostWebClient>();
		/// <summary>
		/// Earliest time PerformRequest will send; it only ever moves forward.
		/// </summary>
		private DateTime _nextPossibleRequestTime;
        private readonly string _loginRetpath;
        /// <summary>
        /// Requests parked until a login ends, keyed by request instance with the response type, so
        /// reflection can rebuild the generic call. Add is used, so parking the same instance twice
        /// at once throws.
        /// </summary>
        private readonly IDictionary<object, Type> _waitingForLoginRequests = new Dictionary<object, Type>();
        /// <summary>
        /// Set by each LoginAsync call; it also decides whether an automatic login saves the
        /// session.
        /// </summary>
        private bool _savePassportSession;
        /// <summary>
        /// Credentials of the latest login attempt, passed to SaveSession when the client cannot
        /// save cookies.
        /// </summary>
        private string _lastLogin;
        private string _lastPassword;
		/// <summary>
		/// True from the start of PerformPassportLogin until its completion cleanup. It blocks a
		/// second login and makes requests that need authorization wait.
		/// </summary>
		private bool _loginInProgress;

		public YandexMoneyClient([NotNull] IYandexMoneyHostsProvider hostsProvider,
								[NotNull] IPostWebClientFactory passportPostWebClientFactory,
                                [NotNull] IPostWebClientFactory zenladorPostWebClientFactory,
                                IPassportSessionManager passportSessionManager = null)
        {
            _hostsProvider = hostsProvider;
            // Also the login POST target. A redirect starting with this string and containing
            // "status=" ends a login, and local failures are built as this string plus
            // "&status=...".
            _loginRetpath = _hostsProvider.PassportServer + "/passport?mode=embeddedauth";
			_passportPostWebClientFactory = passportPostWebClientFactory;
            _zenladorPostWebClientFactory = zenladorPostWebClientFactory;
			_passportSessionManager = passportSessionManager;
        }

		/// <summary>
		/// Has three outcomes. If a login is running, the request waits for it. If there is no
		/// manager or no saved credentials, the callback gets the original response as Result.
		/// Otherwise the request waits and an automatic login starts with the saved credentials.
		/// </summary>
		private void PassportAuthorizationRequiredHandler<TYmResponse>(YmRequest<TYmResponse> request, TYmResponse response)
			where TYmResponse : YmResponse, new()
		{
			if (_loginInProgress)
			{
				_waitingForLoginRequests.Add(request, typeof(TYmResponse));
				return;
			}

			string login;
			string password;

			if (_passportSessionManager == null || !_passportSessionManager.TryRestoreSession(out login, out password))
			{
				if (request.CallBackHandler != null)
					request.CallBackHandler(request, new YmRequestCompletedEventArgs { Result = response });

				return;
			}

			_waitingForLoginRequests.Add(request, typeof (TYmResponse));

			try
			{
				// With autoMode true, LoginCompleted is not raised; the outcome reaches parked
				// requests through replay or FailWaitingRequests.
				PerformPassportLogin(login, password, null, "", true);
			}
			catch (Exception ex)
			{
				// Starting the login failed synchronously, for example with no network, so the
				// request is unparked and gets the exception instead of staying parked.
				_waitingForLoginRequests.Remove(request);

				if (request.CallBackHandler != null)
					request.CallBackHandler(request, new YmRequestCompletedEventArgs { Error = ex });
			}
		}

		/// <summary>
		/// Generic so the callback gets the request with its own response type; only
		/// FailWaitingRequests calls it, through reflection.
		/// </summary>
		private void FailWaitingRequest<TYmResponse>(YmRequest<TYmResponse> request, Exception error)
			where TYmResponse : YmResponse, new()
		{
			// Called off the UI thread (login completion), so the callback goes through the dispatcher like the others.
			if (request.CallBackHandler != null)
				Deployment.Current.Dispatcher.BeginInvoke(() => request.CallBackHandler(this, new YmRequestCompletedEventArgs { Error = error, Result = null }));
		}

		private void FailWaitingRequests(Exception error)
		{
			// Takes a snapshot and clears the dictionary first, so iteration runs over a copy and
			// the dictionary is empty afterwards.
			var waiting = _waitingForLoginRequests.ToList();
			_waitingForLoginRequests.Clear();
			// Found by name string: if FailWaitingRequest is renamed, GetMethod returns null and
			// this fails at run time.
			var failMethod = typeof(YandexMoneyClient).GetMethod("FailWaitingRequest", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (var keyValuePair in waiting)
				failMethod.MakeGenericMethod(keyValuePair.Value).Invoke(this, new[] {keyValuePair.Key, error});
		}

		/// <summary>
		/// forPassport picks the factory. Redirects are disabled so PerformPassportLoginCompleted
		/// sees 302/307 responses and their Location header itself.
		/// </summary>
		private IPostWebClient CreateWebClient(bool forPassport)
        {
            IPostWebClient postWebClient = forPassport ? _passportPostWebClientFactory.CreatePostWebClient() : _zenladorPostWebClientFactory.CreatePostWebClient();

            postWebClient.Accept = "application/xml";
            postWebClient.AllowAutoRedirect = false;
            postWebClient.CookieContainer = _cookieContainer;

            return postWebClient;
        }

        private static bool HaveInternet()
        {
            return Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable;
        }

        public event LoginCompletedHandler LoginCompleted;

        /// <summary>
        /// Marshals LoginCompleted onto the UI dispatcher; does nothing when there are no
        /// subscribers.
        /// </summary>
        private void OnLoginCompleted(object sender, PassportAuthorizationError error)
        {
            if (LoginCompleted != null)
            {
				Deployment.Current.Dispatcher.BeginInvoke(() => LoginCompleted(sender, error));
            }
        }

        /// <summary>
        /// Manual login. Only a PassportAuthorizationError thrown synchronously (login already
        /// running, no network) is reported here through LoginCompleted; other exceptions reach the
        /// caller. Later outcomes arrive from PerformPassportLoginCompleted.
        /// </summary>
        public void LoginAsync(string login, string password, PassportAuthorizationError previousError, string captchaAnswer, bool saveSession)
        {
            try
            {
                _savePassportSession = saveSession;
                PerformPassportLogin(login, password, previousError, captchaAnswer, false);
            }
            catch (PassportAuthorizationError error)
            {
                OnLoginCompleted(this, error);
            }
        }

		public void Logout()
		{
			if(_passportSessionManager != null)
			{
				_passportSessionManager.ClearSession();
			}
			// A fresh container holds no cookies for clients created from now on.
			_cookieContainer = new CookieContainer();
		}

	    /// <summary>
	    /// Tries the cookie restore before the credentials. Restored means the container now holds
	    /// the session, ReloginRequired returns the saved login and password for a new login, and
	    /// RestorationFailed covers the rest.
	    /// </summary>
	    public SessionRestorationResult TryRestoreSession(out string login, out string password)
	    {
			// out parameters must be assigned before the early return, so both start empty.
			login = "";
			password = "";

			if (_passportSessionManager == null)
				return SessionRestorationResult.RestorationFailed;

			if (_passportSessionManager.TryRestoreSession(_cookieContainer))
                return SessionRestorationResult.Restored;

            if (_passportSessionManager.TryRestoreSession(out login, out password))
                return SessionRestorationResult.ReloginRequired;

            return SessionRestorationResult.RestorationFailed;
	    }

		//Первая фаза логина
		private void PerformPassportLogin(string login, string password, PassportAuthorizationError previousError, string captchaAnswer, bool autoMode)
        {
			// A second login while one is running is rejected as internal-exception. The flag is
			// cleared only by the completion cleanup or by the catch below.
			if (_loginInProgress)
				throw new PassportAuthorizationError(_loginRetpath + "&status=internal-exception");

			_loginInProgress = true;

	        try
	        {
				if (!HaveInternet())
					throw new PassportAuthorizationError(_loginRetpath + "&status=no-network");

				_lastLogin = login;
				_lastPassword = password;

		        var postData = new Dictionary<string, string>
		        {
			        {"login", _lastLogin},
			        {"password", _lastPassword},
                    {"retpath", _loginRetpath},
                    {"twoweeks", "yes"}
		        };
				// idkey is forwarded only when the previous error carried one and its status is
				// not the locally built internal-exception. A captcha answer is sent only together
				// with a previous error.
				if (previousError != null)
				{
					if (!string.IsNullOrEmpty(previousError.IdKey) && !"internal-exception".Equals(previousError.Status, StringComparison.OrdinalIgnoreCase))
						postData.Add("idkey", previousError.IdKey);

					if (!string.IsNullOrEmpty(captchaAnswer))
						postData.Add("captcha_answer", captchaAnswer);
				}

				var webClient = CreateWebClient(true);
				_webClients.Add(webClient);
				webClient.PostData = postData;
		        webClient.UploadDataCompleted +=
			        (s, e) => PerformPassportLoginCompleted(s, e, autoMode);
				// Posts to the same URL as _loginRetpath; the reply goes to
				// PerformPassportLoginCompleted with the autoMode captured by the lambda.
				webClient.UploadDataAsync(new Uri(_hostsProvider.PassportServer + "/passport?mode=embeddedauth"));
	        }
			catch (Exception)
			{
				// Any synchronous failure clears the flag, so a failed start cannot block later
				// logins.
				_loginInProgress = false;
				throw;
			}
        }

		/// <summary>
		/// Handles each response of a login chain. closingConnection stays true for every outcome
		/// except following a redirect. The finally block uses it to clean up once per login:
		/// remove the client, report to LoginCompleted unless autoMode, clear the flag and fail
		/// requests still parked.
		/// </summary>
		private void PerformPassportLoginCompleted(object sender, UploadDataCompletedEventArgs e, bool autoMode)
        {
            var webClient = sender as IPostWebClient;

            if (webClient == null)
                return;

		    PassportAuthorizationError error = null;
			var closingConnection = true;

	        try
			{
				// For transport or worker failures, a PassportAuthorizationError is kept as it is
				// and anything else becomes internal-exception.
				if (e.Error != null)
				{
					if (e.Error is PassportAuthorizationError)
						error = (PassportAuthorizationError)e.Error;
					else
						error = new PassportAuthorizationError(_loginRetpath + "&status=internal-exception");

					return;
				}

				if (e.HttpStatusCode == 302 || e.HttpStatusCode == 307)
				{
					//Заголовки должны быть не null
					if (e.ResponseHeaders != null && !string.IsNullOrEmpty(e.ResponseHeaders["Location"]))
					{
						var redirectUrl = e.ResponseHeaders["Location"];
						// Final step of the chain. For example, a Location equal to _loginRetpath
						// + "&status=ok" builds an error whose Status is "ok", meaning success.
						if (redirectUrl.StartsWith(_loginRetpath) && redirectUrl.Contains("status="))
						{
							error = new PassportAuthorizationError(redirectUrl);

							// Saves the session only on success, when saving was requested and a
							// manager exists: cookies if the client supports it, otherwise the
							// last login and password.
							if (error.Status == "ok" && _savePassportSession && _passportSessionManager != null)
							{
								if (webClient.SessionCookieSavingSupported)
								{
									_passportSessionManager.SaveSession(_cookieContainer);
								}
								else
								{
									_passportSessionManager.SaveSession(_lastLogin, _lastPassword);
								}
							}

							if (error.Status != "ok")
								return;

							// Replays each parked request through PerformRequest with its stored
							// response type. The dictionary is then cleared, so
							// FailWaitingRequests in finally finds nothing.
							foreach (var keyValuePair in _waitingForLoginRequests)
							{
								// Found by name, so renaming PerformRequest breaks the replay.
								var performMethod = GetType().GetMethod("PerformRequest").MakeGenericMethod(keyValuePair.Value);
								performMethod.Invoke(this, new[] {keyValuePair.Key});
							}
							_waitingForLoginRequests.Clear();

							return;	//Не ошибок. Выход из логинизации
						}
						
						//Нет сигнала о белорусской таможне. Переходим по редиректу
						closingConnection = false;
						// Intermediate redirect: the same client follows it with cleared form
						// fields but still sends cookies. With closingConnection false the finally
						// block does not end the login, and this handler runs again for the next
						// response.
						webClient.PostData.Clear();
						webClient.UploadDataAsync(new Uri(redirectUrl));
						return;
					}
				}
				// Any other response, such as a 200 or a redirect without Location, ends the login
				// as internal-exception.
				error = new PassportAuthorizationError(_loginRetpath + "&status=internal-exception");
			}
			finally
			{
				if (closingConnection)
				{
					_webClients.Remove(webClient);
					// On success LoginCompleted still receives a PassportAuthorizationError, with
					// Status "ok", so subscribers must check Status rather than null.
					if (!autoMode)
						OnLoginCompleted(this, error);

					_loginInProgress = false;
					// The fallback covers an exception thrown before error was assigned.
					FailWaitingRequests(error ?? new PassportAuthorizationError(_loginRetpath + "&status=internal-exception"));
				}
			}
        }

        public bool IsAuthenticatedForPayments
        {
            get
            {
                // True only when the shared container holds an unexpired cookie with this name for
                // the SpOperationsServer URL.
                var cookies = _cookieContainer.GetCookies(new Uri(_hostsProvider.SpOperationsServer));

                if (cookies == null)
                    return false;

                var cookie = cookies[PaymentSessionCookieName];
                return (cookie != null) && !cookie.Expired;
            }
        }
        private void NextPossibleRequestTimeHandler(object sender, NextPossibleRequestTimeEventArgs args)
        {
            // Keeps the latest time any request reported. An earlier time never moves the value
            // back, and null args are ignored.
            if ((args != null) && (args.NextRequestTime > _nextPossibleRequestTime))
                _nextPossibleRequestTime = args.NextRequestTime;
        }

        /// <summary>
        /// Synchronous failures (no network, throttled, or an exception while building) are
        /// reported by calling CallBackHandler directly on the caller's thread, not through the
        /// dispatcher.
        /// </summary>
        public void PerformRequest<TYmResponse>(YmRequest<TYmResponse> request)
            where TYmResponse : YmResponse, new()
        {
            try
            {
				if (!HaveInternet())
				{
					if (request.CallBackHandler != null)
						request.CallBackHandler(this, new YmRequestCompletedEventArgs { Error = new WebException("Нет сети"), Result = null });

					return;
				}
                // Example: if a request reported 12:00:30, a call at 12:00:10 fails at once with a
                // retry-later error and sends nothing.
                if (DateTime.Now.CompareTo(_nextPossibleRequestTime) < 0)
                {
                    if (request.CallBackHandler != null)
                        request.CallBackHandler(this, new YmRequestCompletedEventArgs { Error = new Exception("Повторите запрос позже..."), Result = null });

                    return;
                }

                // Common fields sent with every API call; request.BuildRequestParameters then adds
                // its own to the same dictionary.
                var postData = new Dictionary<string, string>
                {
                    {"platform", "WP7"},
                    {"version", "1.0"},
                    {"deviceId", Convert.ToBase64String((Byte[])Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId"))}
                };
				request.BuildRequestParameters(postData);

				// Unsubscribes before subscribing, so a request that is replayed after login or
				// sent again is not wired twice and does not fire the handlers twice.
				request.NextPossibleRequestTime -= NextPossibleRequestTimeHandler;
				request.NextPossibleRequestTime += NextPossibleRequestTimeHandler;
				request.PassportAuthorizationRequired -= PassportAuthorizationRequiredHandler;
				request.PassportAuthorizationRequired += PassportAuthorizationRequiredHandler;

				// The API client shares the cookie container, so cookies set during login are sent
				// here too.
				var webClient = CreateWebClient(false);
				_webClients.Add(webClient);
				webClient.PostData = postData;
                webClient.UploadDataCompleted += (s, e) => PerformRequestCompleted(request, s, e);
				webClient.UploadDataAsync(request.BuildRequestUrl(_hostsProvider));
            }
            catch (Exception ex)
            {
                if (request.CallBackHandler != null)
                    request.CallBackHandler(this, new YmRequestCompletedEventArgs { Error = ex, Result = null });
            }
        }
        /// <summary>
        /// The request processes the response itself. The client is removed from _webClients on the
        /// dispatcher even if that processing throws.
        /// </summary>
        private void PerformRequestCompleted<TYmResponse>(YmRequest<TYmResponse> request, object sender, UploadDataCompletedEventArgs e)
            where TYmResponse : YmResponse, new()
        {
	        var webClient = sender as IPostWebClient;

            if (webClient == null)
                return;

	        try
	        {
		        request.PerformRequestCompleted(sender, e);
	        }
	        finally
	        {
		        Deployment.Current.Dispatcher.BeginInvoke(() =>
			        {
				        _webClients.Remove(webClient);
			        });
	        }
        }
    }
}
