// Stands in for the library's SBEncryptedPKCS8 unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBEncryptedPKCS8
{
	public class __Global
	{
	}
}
