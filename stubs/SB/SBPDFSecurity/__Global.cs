// Stands in for the library's SBPDFSecurity unit, which SBCustomCrypto imports and calls nothing from.
namespace SBPDFSecurity
{
	public class __Global
	{
	}
}
