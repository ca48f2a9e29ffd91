// Stands in for the library's SBPMEncoding unit, which SBCryptoProv imports and calls nothing from.
namespace SBPMEncoding
{
	public class __Global
	{
	}
}
