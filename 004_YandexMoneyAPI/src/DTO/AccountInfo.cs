/*
 * Plain data holder for account details whose auto-properties store any value as given, including
 * null strings, with no validation.
 */
using System;

namespace Yandex.Money.API.DTO
{
	public class AccountInfo
	{
		public string AccountId { get; set; }

		public string SumWithCurrency { get; set; }

		public DateTime UpdateTime { get; set; }

		public bool Identified { get; set; }

		public int InProtectedNotifications { get; set; }

		public string IdentificationText { get; set; }

		public string FirstLoginSymbol { get; set; }

		public string LastLoginSymbols { get; set; }
	}
}
