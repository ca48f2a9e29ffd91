// Stands in for the library's SBGOST unit, which SBSymmetricCrypto imports and calls nothing from.
namespace SBGOST
{
	public class __Global
	{
	}
}
