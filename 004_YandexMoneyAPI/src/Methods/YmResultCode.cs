/*
 * Result codes with explicit values 0 through 8, so reordering members does not change their
 * numbers.
 */
namespace Yandex.Money.API.Methods
{
	public enum YmResultCode
	{
		#region Перечень кодов приведен к соответствию с MS Account на 17.09.2012
		Success = 0,
		NotAuthorized = 1,
		TechnicalError = 2,
		OfferNotSigned = 3,
		NoAccount = 4,
		UserError = 5,
		NoPhone = 6,
		#endregion

		UnknownError = 7,
		AppInternalError = 8
	}
}
