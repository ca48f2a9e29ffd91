/*
 * Supplies fixed base addresses for the passport, operations and sp-operations servers, which
 * request classes combine with method paths to build request URLs.
 */
namespace Yandex.Money.API
{
	using System.Windows;

	using Yandex.Money.API.Interfaces;

	public class KogaYandexMoneyHostsProvider : IYandexMoneyHostsProvider
	{
		public string PassportServer
		{
			get
			{
				return "https://passport.yandex.ru";
			}
		}

		public string OperationsServer
		{
			get
			{
				return "https://test-operations.example";
			}
		}

		public string SpOperationsServer
		{
			get
			{
				return "https://test-sp-operations.example";
			}
		}
	}
}
