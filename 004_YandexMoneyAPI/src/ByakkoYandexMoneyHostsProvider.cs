/*
 * Supplies the passport, operations and payment host base URLs as fixed strings, so every getter
 * returns the same constant on every call.
 */
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API
{
	public class ByakkoYandexMoneyHostsProvider : IYandexMoneyHostsProvider
	{
		public string PassportServer
		{
			get { return "https://auth-test.example"; }
		}
		
		public string OperationsServer
		{
			get { return "https://ops-test.example"; }
		}

		public string SpOperationsServer
		{
			get { return "https://sp.ops-test.example"; }
		}
	}
}
