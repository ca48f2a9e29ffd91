// Stands in for the library's SBDSACrypto unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBDSACrypto
{
	public class __Global
	{
	}
}
