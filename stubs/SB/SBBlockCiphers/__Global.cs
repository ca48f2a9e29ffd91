// Stands in for the library's SBBlockCiphers unit, which SBSymmetricCrypto imports and calls nothing from.
namespace SBBlockCiphers
{
	public class __Global
	{
	}
}
