// Stands in for the library's SBProgress unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBProgress
{
	public class __Global
	{
	}
}
