/*
 * Contract exposing seven read-only URI strings, one per page such as registration, login, deposit
 * and help.
 */
namespace Yandex.Money.API.Interfaces
{
	public interface IYandexMoneyBrowserUriProvider
	{
		string RegistrationUri { get; }
		string LoginUri { get; }
		string RestorePasswordUri { get; }
		string DepositUri { get; }
		string IdentificationUri { get; }
		string ForgottenPasswordHelpUri { get; }
		string HelpUri { get; }
	}
}
