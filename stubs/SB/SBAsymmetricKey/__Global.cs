// Stands in for the library's SBAsymmetricKey unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBAsymmetricKey
{
	public class __Global
	{
	}
}
