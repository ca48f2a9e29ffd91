using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.BrowserUriProviders
{
	/// <summary>
	/// Browser addresses on the production hosts that RealYandexMoneyHostsProvider names. Login and password
	/// restore go to the passport host, everything else to the wallet host.
	/// </summary>
	public class RealYandexMoneyBrowserUriProvider : IYandexMoneyBrowserUriProvider
	{
		private const string PassportUri = "https://passport.yandex.ru/passport";
		private const string YandexMoneyUri = "https://money.yandex.ru";

		public string RegistrationUri
		{
			get { return YandexMoneyUri + "/reg/?from=mwpreg"; }
		}

		public string LoginUri
		{
			get { return PassportUri + "?mode=loginform"; }
		}

		public string RestorePasswordUri
		{
			get { return PassportUri + "?mode=restore"; }
		}

		public string DepositUri
		{
			get { return YandexMoneyUri + "/in/"; }
		}

		public string IdentificationUri
		{
			get { return YandexMoneyUri + "/security/identification/"; }
		}

		public string ForgottenPasswordHelpUri
		{
			get { return YandexMoneyUri + "/help"; }
		}

		public string HelpUri
		{
			get { return YandexMoneyUri + "/help"; }
		}
	}
}
