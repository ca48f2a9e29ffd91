// Stands in for the library's SBPKIBlackbox unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBPKIBlackbox
{
	public class __Global
	{
	}
}
