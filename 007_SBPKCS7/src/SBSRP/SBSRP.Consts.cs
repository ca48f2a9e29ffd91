/*
 * Declares an enum of SRP prime lengths from sr1024 to sr8192.
 */
using SBUtils;
using SBConstants;


namespace SBSRP
{
	public enum TSSRPPrimeLen
	{
		sr1024, sr1536, sr2048, sr3072, sr4096, sr6144, sr8192
	}

}
