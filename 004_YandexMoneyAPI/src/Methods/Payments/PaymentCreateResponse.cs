/*
 * Reads to-account and request-id from the response node, each becoming an empty string when
 * absent; a missing root or response node leaves both null.
 */
using System.Xml.Linq;

namespace Yandex.Money.API.Methods.Payments
	{
	public class PaymentCreateResponse : YmResponse
	{
		public string ToAccount{ get; set; }

		public string RequestId{ get; set; }

		protected override void ProcessRequestSpecificData(XDocument xml)
		{
			if (xml.Root == null)
				return;

			var response = xml.Root.Element(ResponseNode);
			if (response == null)
				return;

			var toaccount = response.Element("to-account");
			ToAccount = toaccount == null ? string.Empty : toaccount.Value;

			var requestId = response.Element("request-id");
			RequestId = requestId == null ? string.Empty : requestId.Value;
		}
	}
	}
