using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Operations
{
    /// <summary>
    /// Get the details of an operation of the current user's account.
    /// </summary>
    public class OperationDetailsRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : OperationDetailsResponse, new()
    {
        private readonly string _paymentId;

        /// <summary>
        /// Get the details of an operation of the current user's account.
        /// </summary>
        /// <param name="paymentId">Payment identifier.</param>
        public OperationDetailsRequest(string paymentId)
        {
            _paymentId = paymentId;
        }

        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            // Posts a single payment id. The result is read from the result element of the reply.
            return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/account-operation.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            // A null dictionary means nothing is added. An existing "payment-id" key makes Add
            // throw.
            if (uiParams == null)
                return;

            uiParams.Add("payment-id", _paymentId);
        }
    }
}
