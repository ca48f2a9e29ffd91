/*
 * Builds a shop-payment request by pointing at the operations server and copying a caller-supplied
 * parameter map into the outgoing parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
    /// <summary>
    /// Запрос на платеж в магазин
    /// </summary>
    public class PaymentToShopCreateRequest<TYmResponse> : YmRequest<TYmResponse>
        where TYmResponse : PaymentCreateResponse, new()
    {
        private readonly Dictionary<string, string> _paymentParams;

        /// <summary>
        /// Построить строку запроса
        /// </summary>
        /// <param name="hostsProvider">Провайдер URL серверов</param>
        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/request-payment.xml");
        }

        /// <summary>
        /// The map is kept by reference, so changes the caller makes before BuildRequestParameters
        /// runs are sent.
        /// </summary>
        public PaymentToShopCreateRequest(Dictionary<string, string> paymentParams)
        {
            _paymentParams = paymentParams;
        }

        /// <summary>
        /// Установить заполнитель параметров
        /// </summary>
        /// <param name="uiParams">Параметры запроса</param>
        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            if (null == uiParams)
            {
                return;
            }
            // A null map adds nothing. Keys already in uiParams are skipped, so existing values
            // win and Add never throws on duplicates. For example, uiParams {sum=10} and map
            // {sum=20, scid=5} give {sum=10, scid=5}.
            if (_paymentParams != null)
            {
            	foreach (var param in _paymentParams.Where(param => !uiParams.ContainsKey(param.Key)))
            	{
            		uiParams.Add(param.Key, param.Value);
            	}
            }
        }
    }
}
