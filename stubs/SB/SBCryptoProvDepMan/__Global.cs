// Stands in for the library's SBCryptoProvDepMan unit, which SBSymmetricCrypto imports and calls nothing from.
namespace SBCryptoProvDepMan
{
	public class __Global
	{
	}
}
