using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
	/// <summary>
	/// Запрос на получение (подготовку к получения) платежа, полученного с помощью защищенной отправки
	/// </summary>
	public class ReceiveProtectedPaymentRequest<TYmResponse> : YmRequest<TYmResponse>
		where TYmResponse : ReceiveProtectedPaymentResponse, new()
	{
		/// <summary>
		/// ID платежа
		/// </summary>
		private readonly string _paymentId;

		/// <summary>
		/// Код протекции
		/// </summary>
		private readonly string _protectionCode;
		
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="paymentId">ID платежа</param>
		/// <param name="protectionCode">Код протекции</param>
		public ReceiveProtectedPaymentRequest(string paymentId, string protectionCode)
		{
			_paymentId = paymentId;
			_protectionCode = protectionCode;
		}

		/// <summary>
		/// Построить строку запроса
		/// </summary>
		/// <param name="hostsProvider">Провайдер URL серверов</param>
		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/recover-incoming-payment.xml");
		}

		/// <summary>
		/// Установить заполнитель параметров
		/// </summary>
		/// <param name="uiParams">Параметры запроса</param>
		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			// A null dictionary is ignored.
			if (null == uiParams)
			{
				return;
			}

			uiParams.Add("payment-id", _paymentId);
			// The protection code is sent as given, including when it is null.
			uiParams.Add("protection-code", _protectionCode);
		}
	}

	/// <summary>
	/// Ответ на запрос на получение (подготовку к получения) платежа, полученного с помощью защищенной отправки
	/// </summary>
	public class ReceiveProtectedPaymentResponse : YmResponse
	{
	}
}
