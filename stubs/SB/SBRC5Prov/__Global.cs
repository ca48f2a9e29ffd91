// Stands in for the library's SBRC5Prov unit, which SBSymmetricCrypto imports and calls nothing from.
namespace SBRC5Prov
{
	public class __Global
	{
	}
}
