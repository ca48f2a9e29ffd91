// Stand-in for the crypto library's TSBKeySizeLookupOption: how TElCertificateLookup compares public key sizes.
namespace SBCustomCertStorage
{
	public enum TSBKeySizeLookupOption
	{
		ksloSmaller, ksloGreater, ksloBetween
	}
}
