using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
	/// <summary>
	/// Запрос на подтверждение платежа
	/// </summary>
	public class PaymentConfirmRequest<TYmResponse> : YmRequest<TYmResponse>
		where TYmResponse : PaymentConfirmResponse, new()
	{
		private readonly string _requestId;
		private readonly string _cvc;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="requestId">ID запроса</param>
		public PaymentConfirmRequest(string requestId)
		{
			_requestId = requestId;
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="requestId">ID запроса</param>
		public PaymentConfirmRequest(string requestId, string cvc)
		{
			_requestId = requestId;
			_cvc = cvc;
		}

		/// <summary>
		/// Построить строку запроса
		/// </summary>
		/// <param name="hostsProvider">Провайдер URL серверов</param>
		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			// Sent to SpOperationsServer, the same host as process-payment, while the shop payment
			// request goes to OperationsServer.
			return new Uri(hostsProvider.SpOperationsServer + "/internal/mobile-api/check-offer.xml");
		}

		/// <summary>
		/// Установить заполнитель параметров
		/// </summary>
		/// <param name="uiParams">Параметры запроса</param>
		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			// The request id is always added. The CVC is added only when it is non-empty, so the
			// one-argument constructor sends no cvc key.
			uiParams.Add("request-id", _requestId);
			if (!string.IsNullOrEmpty(_cvc))
			{
				uiParams.Add("cvc",_cvc);
			}
		}
	}
}
