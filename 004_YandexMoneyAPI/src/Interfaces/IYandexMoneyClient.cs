using Yandex.Money.API.Methods;

namespace Yandex.Money.API.Interfaces
{
	public delegate void LoginCompletedHandler(object sender, PassportAuthorizationError error);

	/// <summary>
	/// Результат восстановления сессии авторизации, которой управляет объект типа IPassportSessionManager
	/// </summary>
	public enum SessionRestorationResult
	{
		/// <summary>
		/// RestorationFailed means nothing is stored. ReloginRequired means only credentials came
		/// back, so the caller must log in. Restored means cookies were reloaded and no login is
		/// needed.
		/// </summary>
		RestorationFailed,
        ReloginRequired,
		Restored
	}

	public interface IYandexMoneyClient
	{
		event LoginCompletedHandler LoginCompleted;

        void LoginAsync(string login, string password, PassportAuthorizationError previousError, string captchaAnswer, bool saveSession);
        void Logout();
		void PerformRequest<T>(YmRequest<T> request) where T : YmResponse, new();
        /// <summary>
        /// Возвращает true, если клиент авторизован для проведения платежей
        /// </summary>
        bool IsAuthenticatedForPayments { get; }
		SessionRestorationResult TryRestoreSession(out string login, out string password);
	}
}
