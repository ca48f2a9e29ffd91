using System.Collections.Generic;

namespace Yandex.Money.API.Methods.Operations
{
	/// <summary>
	/// Запрос на получение списка операций для авторизованного пользователя
	/// </summary>
	/// <typeparam name="TYmResponse">Тип, хранящий результат операции</typeparam>
	public class OperationsHistoryRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : OperationsHistoryResponse, new()
	{
		/// <summary>
		/// Values of 0 or less mean the start-record parameter is not sent. The default is -1.
		/// </summary>
		private readonly int _startRecord;
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="startRecord">Порядковый номер первой записи истории, которая должна быть возвращена. Нумерация начинается с 0.</param>
		public OperationsHistoryRequest(int startRecord = -1)
		{
			_startRecord = startRecord;
		}

		/// <summary>
		/// Построить строку запроса
		/// </summary>
		/// <param name="hostsProvider">Провайдер URL серверов</param>
		public override System.Uri BuildRequestUrl(Interfaces.IYandexMoneyHostsProvider hostsProvider)
		{
			return new System.Uri(hostsProvider.OperationsServer + "/internal/mobile-api/account-history.xml");
		}

		/// <summary>
		/// Установить заполнитель параметров
		/// </summary>
		/// <param name="uiParams">Параметры запроса</param>
		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			// Because the check is > 0, passing 0 sends the same request as the default. For
			// example, 0 and -1 both omit start-record, while 20 sends "20". Unlike the payment
			// requests, a null dictionary throws here.
			if (_startRecord > 0)
			{
				uiParams.Add("start-record", _startRecord.ToString());
			}
		}
	}
	/// <summary>
	/// Запрос на получение списка пополнений для авторизованного пользователя
	/// </summary>
	public class DepositionsRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : OperationsHistoryResponse, new()
	{
		/// <summary>
		/// Follows the same start-record rule as OperationsHistoryRequest. Only the endpoint
		/// differs.
		/// </summary>
		private readonly int _startRecord;

		/// <summary>
		/// Построить строку запроса
		/// </summary>
		/// <param name="hostsProvider">Провайдер URL серверов</param>
		public override System.Uri BuildRequestUrl(Interfaces.IYandexMoneyHostsProvider hostsProvider)
		{
			return new System.Uri(hostsProvider.OperationsServer + "/internal/mobile-api/account-history-depositions.xml");
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="startRecord">Порядковый номер первой записи истории, которая должна быть возвращена. Нумерация начинается с 0.</param>
		public DepositionsRequest(int startRecord = -1)
		{
			_startRecord = startRecord;
		}

		/// <summary>
		/// Установить заполнитель параметров
		/// </summary>
		/// <param name="uiParams">Параметры запроса</param>
		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			// Sends start-record only for values above 0.
			if (_startRecord > 0)
			{
				uiParams.Add("start-record", _startRecord.ToString());
			}
		}
	}

	/// <summary>
	/// Запрос на получение списка оплат для авторизованного пользователя
	/// </summary>
	public class OutgoingsRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : OperationsHistoryResponse, new()
	{
		/// <summary>
		/// Follows the same start-record rule as OperationsHistoryRequest, for the payments
		/// endpoint.
		/// </summary>
		private readonly int _startRecord;

		/// <summary>
		/// Построить строку запроса
		/// </summary>
		/// <param name="hostsProvider">Провайдер URL серверов</param>
		public override System.Uri BuildRequestUrl(Interfaces.IYandexMoneyHostsProvider hostsProvider)
		{
			return new System.Uri(hostsProvider.OperationsServer + "/internal/mobile-api/account-history-payments.xml");
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="startRecord">Порядковый номер первой записи истории, которая должна быть возвращена. Нумерация начинается с 0.</param>
		public OutgoingsRequest(int startRecord = -1)
		{
			_startRecord = startRecord;
		}

		/// <summary>
		/// Установить заполнитель параметров
		/// </summary>
		/// <param name="uiParams">Параметры запроса</param>
		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			if (_startRecord > 0)
			{
				uiParams.Add("start-record", _startRecord.ToString());
			}
		}
	}

	/// <summary>
	/// Запрос на получение списка избранных операций для авторизованного пользователя
	/// </summary>
	public class FavoritesRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : OperationsHistoryResponse, new()
	{
		/// <summary>
		/// Follows the same start-record rule as OperationsHistoryRequest, for favorite payments.
		/// </summary>
		private readonly int _startRecord;

		/// <summary>
		/// Построить строку запроса
		/// </summary>
		/// <param name="hostsProvider">Провайдер URL серверов</param>
		public override System.Uri BuildRequestUrl(Interfaces.IYandexMoneyHostsProvider hostsProvider)
		{
			return new System.Uri(hostsProvider.OperationsServer + "/internal/mobile-api/account-history-favorite-payments.xml");
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="startRecord">Порядковый номер первой записи истории, которая должна быть возвращена. Нумерация начинается с 0.</param>
		public FavoritesRequest(int startRecord = -1)
		{
			_startRecord = startRecord;
		}

		/// <summary>
		/// Установить заполнитель параметров
		/// </summary>
		/// <param name="uiParams">Параметры запроса</param>
		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			if (_startRecord > 0)
			{
				uiParams.Add("start-record", _startRecord.ToString());
			}
		}
	}

	/// <summary>
	/// Запрос на получение списка защищенных платежей, полученных авторизованным пользователем
	/// </summary>
	public class IncomingsRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : OperationsHistoryResponse, new()
	{
		/// <summary>
		/// Each filter is sent only when it is set. An Unknown status, or a year or month of 0 or
		/// less, leaves that filter out.
		/// </summary>
		private readonly OperationStatus _status;
		private readonly int _year;
		private readonly int _month;
		

		/// <summary>
		/// Построить строку запроса
		/// </summary>
		/// <param name="hostsProvider">Провайдер URL серверов</param>
		public override System.Uri BuildRequestUrl(Interfaces.IYandexMoneyHostsProvider hostsProvider)
		{
			return new System.Uri(hostsProvider.OperationsServer + "/internal/mobile-api/account-history-in-protected-payments.xml");
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="status">Статус операции</param>
		/// <param name="year">Год операции</param>
		/// <param name="month">Месяц операции</param>
		public IncomingsRequest(OperationStatus status = OperationStatus.Unknown, int year = -1, int month = -1)
		{
			_status = status;
			_year = year;
			_month = month;
		}

		/// <summary>
		/// Установить заполнитель параметров
		/// </summary>
		/// <param name="uiParams">Параметры запроса</param>
		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			if (_status != OperationStatus.Unknown)
			{				
				// StatusName returns a name for every status except Unknown, which the check above
				// excludes.
				uiParams.Add("operation-status", StatusName(_status));
			}

			if(_year > 0)
			{
				uiParams.Add("year", _year.ToString());
			}

			if (_month > 0)
			{
				uiParams.Add("month", _month.ToString());
			}
		}

		/// <summary>
		/// Получить обозначение операции 
		/// </summary>
		/// <param name="status">Статус операции</param>
		public static string StatusName(OperationStatus status)
		{
			switch(status)
			{
				case OperationStatus.Incompleted:
					return "incompleted";
				case OperationStatus.Cancelled:
					return "cancelled";
				case OperationStatus.Success:
					return "success";
			}

			// Any status without a name, including Unknown, maps to null.
			return null;
		}
	}
}
