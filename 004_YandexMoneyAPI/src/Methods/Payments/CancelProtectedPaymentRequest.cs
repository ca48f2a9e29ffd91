/*
 * Sends a protected-payment cancellation to the operations server with the payment id as its only
 * parameter; the matching response type adds nothing to YmResponse.
 */
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
	public class CancelProtectedPaymentRequest<TYmResponse> : YmRequest<TYmResponse>
		where TYmResponse : CancelProtectedPaymentResponse, new()
	{
		private readonly string _paymentId;

		public CancelProtectedPaymentRequest(string paymentId)
		{
			_paymentId = paymentId;
		}

		public override System.Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new System.Uri(hostsProvider.OperationsServer + "/internal/mobile-api/cancel-incoming-payment.xml");
		}

		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			// With a null dictionary nothing is added; otherwise the id is added even when it is
			// null.
			if (null == uiParams)
			{
				return;
			}

			uiParams.Add("payment-id", _paymentId);
		}
	}

	public class CancelProtectedPaymentResponse : YmResponse
	{
	}
}
