using System.Net;

namespace Yandex.Money.API.Interfaces
{
    /// <summary>
    /// Stores a session in one of two forms: cookies or login and password. YandexMoneyClient tries
    /// cookies first and falls back to credentials, which then need a fresh login.
    /// </summary>
    public interface IPassportSessionManager
    {
        /// <summary>
        /// Сохраняет необходимые куки, позволящие восстановить сессию с паспортом
        /// </summary>
        void SaveSession(CookieContainer sessionCookies);
        /// <summary>
        /// Сохраняет логин и пароль для последующей логинизации
        /// </summary>
        void SaveSession(string login, string password);
        /// <summary>
        /// Возвращает true, если удалось восстановить и залогиниться
        /// </summary>
        /// <param name="restoredSessionCookies">Восстанавливаемый набор Cookies</param>
        bool TryRestoreSession(CookieContainer restoredSessionCookies);
        /// <summary>
        /// Возвращает true, если удалось восстановить сохраненный логин и пароль
        /// </summary>
        bool TryRestoreSession(out string login, out string password);

	    /// <summary>
	    /// Удаляет сохраненную информацию о логине и пароле
	    /// </summary>
	    void ClearSession();
    }
}
