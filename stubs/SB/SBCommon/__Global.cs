// Stands in for the library's SBCommon unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBCommon
{
	public class __Global
	{
	}
}
