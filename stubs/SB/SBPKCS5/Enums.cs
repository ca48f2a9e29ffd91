// Stand-in for the crypto library's PKCS#5 enumerations: schemes and functions as the library's algorithm ids.
using C = SBConstants.__Global;

namespace SBPKCS5
{
	public enum TSB_PKCS5_ENCRYPTION_SCHEME
	{
		esPBES1 = 29249, esPBES2 = 29250
	}

	public enum TSB_PKCS5_KEY_DERIVATION_FUNCTION
	{
		kdPBKDF1, kdPBKDF2
	}

	public enum TSB_PKCS5_PSEUDO_RANDOM_FUNCTION
	{
		prfHMAC_SHA1 = C.SB_ALGORITHM_MAC_HMACSHA1
	}

	public enum TSB_PKCS5_MSG_DIGEST_FUNCTION
	{
		dfSHA1 = C.SB_ALGORITHM_DGST_SHA1
	}

	public enum TSBHashFunctionID
	{
		hfidHMAC_SHA1 = C.SB_ALGORITHM_MAC_HMACSHA1
	}
}
