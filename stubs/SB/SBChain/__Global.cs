// Stands in for the library's SBChain unit, which SBCryptoProv imports and calls nothing from.
namespace SBChain
{
	public class __Global
	{
	}
}
