// Stands in for the library's SBCryptoProvSupportClasses unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBCryptoProvSupportClasses
{
	public class __Global
	{
	}
}
