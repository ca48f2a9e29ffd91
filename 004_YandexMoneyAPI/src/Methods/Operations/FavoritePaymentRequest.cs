using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Operations
{
    /// <summary>
    /// Sets or clears the favourite flag of one payment. The reply carries no data beyond the
    /// common response fields.
    /// </summary>
    public class FavoritePaymentRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : FavoritePaymentResponse, new()
    {
        private readonly string _paymentId;
        private readonly bool _isFavorite;

        /// <summary>
        /// Marks or unmarks the payment as favorite.
        /// </summary>
        /// <param name="paymentId">Payment identifier.</param>
        /// <param name="isFavorite">Marks the payment as favorite if true or unmarks it if false.</param>
        public FavoritePaymentRequest(string paymentId, bool isFavorite)
        {
            _paymentId = paymentId;
            _isFavorite = isFavorite;
        }

        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/favorite-payment.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            // With a null dictionary nothing is sent. A dictionary that already holds either key
            // makes Add throw.
            if (uiParams == null)
                return;

            uiParams.Add("payment-id", _paymentId);
            // The flag is sent as the lowercase words "true" or "false", not as 1 or 0.
            uiParams.Add("is-favorite", _isFavorite ? "true" : "false");
        }
    }
}
