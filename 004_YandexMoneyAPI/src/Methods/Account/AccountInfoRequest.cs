/*
 * Builds a request that sends no parameters, to a URL made from the hosts provider's operations
 * server and a fixed account-info path; its response type must be AccountInfoResponse or a
 * subclass.
 */
using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Account
{
    public class AccountInfoRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : AccountInfoResponse, new()
    {
        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/account-info.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            // this request has no parameters
        }
    }
}
