/*
 * Sends the final payment step to the SP operations server. The request carries the request id,
 * answers to any security challenge, the chosen money source and the CVC. It then reads the
 * request id and reply resource from the reply.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
	public class ProcessPaymentRequest<TYmResponse> : YmRequest<TYmResponse>
		where TYmResponse : ProcessPaymentResponse, new()
	{
		private readonly string _requestId;
		private readonly string _cvc;
		private readonly ChallengeResult _challengeResult;
		private readonly MoneySource _moneySource;

		public ProcessPaymentRequest(string requestId, ChallengeResult challenge, MoneySource moneySource, string cvc)
		{
			_requestId = requestId;
			_challengeResult = challenge;
			_moneySource = moneySource;
			_cvc = cvc;
		}

		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new Uri(hostsProvider.SpOperationsServer + "/internal/mobile-api/process-payment.xml");
		}

		public override void BuildRequestParameters(Dictionary<string, string> uiParams)
		{
			if (null == uiParams)
			{
				return;
			}

			uiParams.Add("request-id", _requestId);

			if (null != _challengeResult)
			{
				uiParams.Add("passwd", _challengeResult.Password);
				// The password is sent for every challenge type. Token, grid and captcha types add
				// their own fields, and any other type sends only the password.
				switch (_challengeResult.Type)
				{
					case ChallengeType.Token:
						uiParams.Add("token-response", _challengeResult.TokenResponse);
						break;
					case ChallengeType.VirtualGrid:
					case ChallengeType.RealGrid:
						uiParams.Add("grid-cell0", _challengeResult.Code0);
						uiParams.Add("grid-cell1", _challengeResult.Code1);
						uiParams.Add("grid-cell2", _challengeResult.Code2);
						break;
					case ChallengeType.Captcha:
						uiParams.Add("captcha-response", _challengeResult.CaptchaAnswer);
						break;
				}
			}

			if (null != _moneySource)
			{
				uiParams.Add("pay-money-source", _moneySource.Code);
			}

			// The cvc key is always added when uiParams is not null, even if its value is null or
			// empty.
			uiParams.Add("cvc", _cvc);
		}
	}

	public class ProcessPaymentResponse : YmResponse
	{
		public String RequestId { get; set; }
		public String Resourse { get; set; }

		protected override void ProcessRequestSpecificData(XDocument xml)
		{
			if (null == xml.Root)
			{
				return;
			}

			// Both values sit directly under the response node, not under a result node; if either
			// element is missing, its property stays null.
			XElement node = xml.Root.Element(ResponseNode);
			if(null == node)
			{
				return;
			}

			XElement element;

			element = node.Element("request-id");
			if (null != element)
			{
				RequestId = element.Value;
			}

			element = node.Element("reply-resource");
			if(null != element)
			{
				Resourse = element.Value;
			}
		}
	}
}
