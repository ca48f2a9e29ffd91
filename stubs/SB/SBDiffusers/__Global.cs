// Stands in for the library's SBDiffusers unit, which SBSymmetricCrypto imports and calls nothing from.
namespace SBDiffusers
{
	public class __Global
	{
	}
}
