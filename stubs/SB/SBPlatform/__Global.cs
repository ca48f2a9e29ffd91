// Stands in for the library's SBPlatform unit, which SBZlib imports and calls nothing from.
namespace SBPlatform
{
	public class __Global
	{
	}
}
