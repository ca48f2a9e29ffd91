// Stands in for the library's SBSUDES unit, which SBCryptoProvBuiltInEx imports and calls nothing from.
namespace SBSUDES
{
	public class __Global
	{
	}
}
