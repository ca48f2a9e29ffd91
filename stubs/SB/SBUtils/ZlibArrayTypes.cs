// Stands in for SBUtils' array types that SBZlib names (only in using aliases it does not use further).
namespace SBUtils
{
	public class TCLongArray
	{
	}

	public class TCIntArray
	{
	}

	public class TIntegerSet
	{
	}
}
