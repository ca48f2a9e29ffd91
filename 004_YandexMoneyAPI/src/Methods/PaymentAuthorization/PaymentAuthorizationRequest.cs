/*
 * Builds the request for payment authorization parameters. The parameterless constructor makes a
 * first call that sends nothing. The other constructor carries the user's answer to a challenge,
 * and BuildRequestParameters sends at most one kind of answer: the password first, then the token
 * response, then the three grid cells.
 */
using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods.PaymentAuthorization;

namespace Yandex.Money.API.Methods.PaymentAuthorization
{
    public class PaymentAuthorizationRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse:PaymentAuthorizationResponse, new()
    {
        /// <summary>
        /// True only for the parameterless constructor. In that case every answer field is null, so
        /// no parameters are added.
        /// </summary>
        private readonly bool _isFirst;
        private readonly string _password;
        private readonly string _tokenResponse;
        private readonly string _gridCell0;
        private readonly string _gridCell1;
        private readonly string _gridCell2;

        public PaymentAuthorizationRequest()
        {
            _isFirst = true;
        }

        public PaymentAuthorizationRequest(string password, string tokenResponse, string gridCell0, string gridCell1, string gridCell2)
        {
            _isFirst = false;
            _password = password;
            _tokenResponse = tokenResponse;
            _gridCell0 = gridCell0;
            _gridCell1 = gridCell1;
            _gridCell2 = gridCell2;
        }

        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.SpOperationsServer + @"/internal/mobile-api/get-payment-auth-params.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            if (!_isFirst)
            {
                uiParams.Add("get-payment-auth-params", "true");
            }

            // The order of these checks sets precedence. If both a password and a token response
            // are given, only passwd is sent, and grid cells are considered only when both are
            // empty.
            if (!string.IsNullOrEmpty(_password))
            {
                uiParams.Add("passwd", _password);
                return;
            }

            if (!string.IsNullOrEmpty(_tokenResponse))
            {
                uiParams.Add("token-response", _tokenResponse);
                return;
            }

            // Grid cells are sent only as a complete set. If any of the three is null or empty,
            // none of them is added.
            if (!string.IsNullOrEmpty(_gridCell0) && !string.IsNullOrEmpty(_gridCell1) && !string.IsNullOrEmpty(_gridCell2))
            {
                uiParams.Add("grid-cell0", _gridCell0);
                uiParams.Add("grid-cell1", _gridCell1);
                uiParams.Add("grid-cell2", _gridCell2);
            }
        }

    }
}
