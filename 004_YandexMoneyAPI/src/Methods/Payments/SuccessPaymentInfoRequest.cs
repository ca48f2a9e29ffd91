using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
    /// <summary>
    /// Asks what to show for a processed payment, by the request id it was created with.
    /// </summary>
    public class SuccessPaymentInfoRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : SuccessPaymentInfoResponse, new()
    {
        private readonly string _requestId;

        public SuccessPaymentInfoRequest(string requestId)
        {
            _requestId = requestId;
        }

        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.SpOperationsServer + "/internal/mobile-api/success-payment-info.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            if (uiParams == null)
                return;

            uiParams.Add("request-id", _requestId);
        }
    }
}
