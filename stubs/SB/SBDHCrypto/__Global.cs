// Stands in for the library's SBDHCrypto unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBDHCrypto
{
	public class __Global
	{
	}
}
