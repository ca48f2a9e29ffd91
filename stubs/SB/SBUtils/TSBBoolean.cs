// Stand-in for the crypto library's SBUtils unit: the named TSBBoolean values.
namespace SBUtils
{
	public partial class TSBBoolean
	{
		public static TSBBoolean bTrue { get { return new TSBBoolean(true); } }
	}
}
