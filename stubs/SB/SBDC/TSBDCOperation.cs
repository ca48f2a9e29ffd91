// Stand-in for the crypto library's SBDC.TSBDCOperation: the operation a distributed-cryptography message asks for.
namespace SBDC
{
	public enum TSBDCOperation
	{
		dcUnknown, dcRawSign
	}
}
