// Stands in for the library's SBBinUtils unit, which SBCustomCrypto imports and calls nothing from.
namespace SBBinUtils
{
	public class __Global
	{
	}
}
