/*
 * Supplies fixed base addresses for the passport, operations and sp-operations servers, which
 * request classes use to build their URLs.
 */
namespace Yandex.Money.API
{
	using System.Windows;

	using Yandex.Money.API.Interfaces;

	public class RealYandexMoneyHostsProvider : IYandexMoneyHostsProvider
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
				return "https://money.yandex.ru";
			}
		}

		public string SpOperationsServer
		{
			get
			{
				return "https://sp-money.yandex.ru";
			}
		}
	}
}
