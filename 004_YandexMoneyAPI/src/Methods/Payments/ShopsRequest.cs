/*
 * Requests shops from a fixed operations-server path, optionally narrowed to one category and to
 * changes after a given time. The parameterless constructor leaves both filters null, so no
 * parameters are sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
	{
	public class ShopsRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : ShopsResponse, new()
	{
		private readonly int? _categorytId;

		private readonly DateTime? _lastUpdateTime;

		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/category-marts.xml");
		}

		public ShopsRequest(int? categorytId, DateTime? lastUpdateTime)
		{
			_categorytId = categorytId;
			_lastUpdateTime = lastUpdateTime;
		}

		public ShopsRequest()
		{
		}

		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			if (uiParams == null)
				return;

			if (_categorytId != null)
				uiParams.Add("category-id", _categorytId.Value.ToString(CultureInfo.InvariantCulture));

			// The time is written in invariant culture as year-month-day with 24-hour hours,
			// minutes and seconds, independent of local settings.
			if (_lastUpdateTime != null)
				uiParams.Add("last-update-time", _lastUpdateTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
		}
	}
	}
