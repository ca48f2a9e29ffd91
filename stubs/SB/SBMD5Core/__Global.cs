// Stands in for the library's SBMD5Core unit, which SBCryptoProvBuiltInEx imports and calls nothing from.
namespace SBMD5Core
{
	public class __Global
	{
	}
}
