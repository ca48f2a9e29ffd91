// Stands in for the library's SBSHA1Core unit, which SBCryptoProvBuiltInEx imports and calls nothing from.
namespace SBSHA1Core
{
	public class __Global
	{
	}
}
