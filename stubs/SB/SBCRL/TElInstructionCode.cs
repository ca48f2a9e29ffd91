// Stand-in for the crypto library's SBCRL unit: the hold-instruction codes of the CRL extension.
namespace SBCRL
{
	public enum TElInstructionCode
	{
		icNone, icCallIssuer, icReject
	}
}
