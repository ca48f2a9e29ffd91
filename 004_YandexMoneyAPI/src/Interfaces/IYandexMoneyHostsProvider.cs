namespace Yandex.Money.API.Interfaces
{
	/// <summary>
	/// Интерфейс для работы с конечными точками сервера приложения
	/// </summary>
	public interface IYandexMoneyHostsProvider
	{
		/// <summary>
		/// Конечная точка для аутентификации пользователя
		/// </summary>
		string PassportServer { get; }

		/// <summary>
		/// Конечная точка для запросов о состоянии счета
		/// </summary>
		string OperationsServer { get; }

		/// <summary>
		/// Конечная точка для платежей
		/// </summary>
		string SpOperationsServer { get; }
	}
}
