/*
 * Carries the identifiers, titles, sum text and parameter list of a finished payment; every
 * property is settable and none is checked.
 */
using System.Collections.Generic;
using Yandex.Money.API.Methods.Payments;

namespace Yandex.Money.API.DTO
{
	public class SuccessInfo
	{
		public string RequestId { get; set; }

		public string PaymentId { get; set; }

		public string Title { get; set; }

		public string SubTitle { get; set; }

		public string Sum { get; set; }

		public List<SuccessPaymentParams> Params { get; set; }

	}
}
