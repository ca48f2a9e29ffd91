// Stands in for the library's SBChaCha20 unit, which SBSymmetricCrypto imports and calls nothing from.
namespace SBChaCha20
{
	public class __Global
	{
	}
}
