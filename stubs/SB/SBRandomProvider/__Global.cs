// Stands in for the library's SBRandomProvider unit, which SBCryptoProvBuiltInEx imports and calls nothing from.
namespace SBRandomProvider
{
	public class __Global
	{
	}
}
