// Stands in for the library's SBClientServer unit, which SBCryptoProv imports and calls nothing from.
namespace SBClientServer
{
	public class __Global
	{
	}
}
