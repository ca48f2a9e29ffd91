// Stands in for the library's SBRandomKAT unit, which SBCryptoProvBuiltInEx imports and calls nothing from.
namespace SBRandomKAT
{
	public class __Global
	{
	}
}
