/*
 * Requests the showcase form for one scid from a fixed operations-server path, sending the scid as
 * its only parameter; ShowcaseParametersResponse parses the reply.
 */
using System;
using System.Collections.Generic;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
	{
	public class ShowcaseParametersRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : ShowcaseParametersResponse, new()
	{
		private readonly int _scid;

		public ShowcaseParametersRequest(int scid)
		{
			_scid = scid;
		}

		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/get-showcase.xml");
		}

		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			if (uiParams == null)
				return;
			uiParams.Add("scid", _scid.ToString());
		}
	}
	}
