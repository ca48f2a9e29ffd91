// Stands in for the library's SBCompMax unit, which SBCustomCrypto imports and calls nothing from.
namespace SBCompMax
{
	public class __Global
	{
	}
}
