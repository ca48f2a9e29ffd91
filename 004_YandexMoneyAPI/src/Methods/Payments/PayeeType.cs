/*
 * Two payee identifier kinds: Email is 0 and Numb is 1.
 */
namespace Yandex.Money.API.Methods.Payments
{
	public enum PayeeType
	{
		Email,
		Numb
	}
}
