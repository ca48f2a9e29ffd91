// Stands in for the library's SBRC6Prov unit, which SBSymmetricCrypto imports and calls nothing from.
namespace SBRC6Prov
{
	public class __Global
	{
	}
}
