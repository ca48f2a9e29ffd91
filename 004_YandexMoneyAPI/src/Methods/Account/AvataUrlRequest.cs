/*
 * Requests the user's avatar URL from a fixed operations-server path; no parameters are added, and
 * the reply is parsed as AvatarUrlResponse.
 */
using System;

using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Account
	{
	public class AvataUrlRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : AvatarUrlResponse, new()
	{
		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/get-user-image.xml");
		}

		public override void BuildRequestParameters(System.Collections.Generic.Dictionary<string, string> uiParams)
		{
		}
	}
}
