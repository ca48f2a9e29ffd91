/*
 * Requests the parameters for repeating a payment identified by its id. It sends payment-id to a
 * fixed path on the operations server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
    public class RepeatPaymentParamsRequest<TYmResponse>: YmRequest<TYmResponse> where TYmResponse:RepeatPaymentParamsResponse, new()
    {
        private readonly long _paymentId;

        public RepeatPaymentParamsRequest(long paymentId)
        {
            _paymentId = paymentId;
        }

        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.OperationsServer + @"/internal/mobile-api/get-repeat-payment-params.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            if (uiParams == null)
            {
                return;
            }

            // Invariant culture keeps the id as plain digits on any device locale; for example,
            // 1234567 becomes "1234567". A null dictionary means nothing is added.
            uiParams.Add("payment-id", _paymentId.ToString(CultureInfo.InvariantCulture));
        }
    }
}
