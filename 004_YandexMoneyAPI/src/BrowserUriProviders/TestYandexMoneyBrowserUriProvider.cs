/*
 * Supplies fixed browser addresses for registration, login, password recovery, deposit,
 * identification and help. Each is built by appending a fixed path or query string to one of four
 * constant test hosts, so nothing is computed at run time. ForgottenPasswordHelpUri and HelpUri
 * return the same address.
 */
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.BrowserUriProviders
{
	public class TestYandexMoneyBrowserUriProvider : IYandexMoneyBrowserUriProvider
	{
		/// <summary>
		/// LoginUri uses the PDA passport host, while RestorePasswordUri uses the other passport
		/// host.
		/// </summary>
		private const string PdaPassportUri = "https://pda-passport-test.yandex.ru/passport";
		private const string PassportUri = "https://passport-test.yandex.ru/passport";
		private const string MobileYandexMoneyUri = "https://m.byakko.yandex.ru";
		private const string YandexMoneyUri = "https://byakko.yandex.ru";

		public string RegistrationUri
		{
			get { return MobileYandexMoneyUri + "/reg/?from=mwpreg"; }
		}

		public string LoginUri
		{
			get { return PdaPassportUri + "?mode=loginform"; }
		}

		public string RestorePasswordUri
		{
			get { return PassportUri + "?mode=restore"; }
		}

		public string DepositUri
		{
			get { return MobileYandexMoneyUri + "/in/"; }
		}

		public string IdentificationUri
		{
			get { return YandexMoneyUri + "/security/identification/"; }
		}

		public string ForgottenPasswordHelpUri
		{
			get
			{
				return MobileYandexMoneyUri + "/help";
			}
		}

		public string HelpUri
		{
			get { return MobileYandexMoneyUri + "/help"; }
		}
	}
}
