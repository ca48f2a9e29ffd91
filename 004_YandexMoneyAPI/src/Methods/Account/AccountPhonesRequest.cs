/*
 * Describes the request for the account's phone numbers. The URL is the operations server plus a
 * fixed path, no parameters are sent, and the reply must be parsed as an AccountPhonesResponse.
 */
using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Account
{
    public class AccountPhonesRequest<TYmResponse>:YmRequest<TYmResponse> where TYmResponse:AccountPhonesResponse, new()
    {
        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.OperationsServer + @"/internal/mobile-api/account-phones.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
        }
    }
}
