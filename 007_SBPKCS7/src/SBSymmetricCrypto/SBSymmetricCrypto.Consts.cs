/*
 * Declares enums for symmetric cipher padding (none or PKCS #5) and for the cipher mode.
 */
using SBUtils;
using SBConstants;


namespace SBSymmetricCrypto
{
	public enum TSBSymmetricCipherPadding
	{
		cpNone, cpPKCS5
	}
	
	public enum TSBSymmetricCryptoMode
	{
		cmDefault, cmECB, cmCBC, cmCTR, cmCFB8, cmGCM, cmCCM
	}
	
}
