// Stands in for the library's SBPrivateKeyInfo unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBPrivateKeyInfo
{
	public class __Global
	{
	}
}
