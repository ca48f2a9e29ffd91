// Stands in for the library's SBX520Common unit, which SBPublicKeyCrypto imports and calls nothing from.
namespace SBX520Common
{
	public class __Global
	{
	}
}
