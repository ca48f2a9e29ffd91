/*
 * Declares enums for PKCS #7 content types, which end with ctUnknown, and for how a signer's
 * issuer is identified.
 */
using SBUtils;
using SBConstants;


namespace SBPKCS7
{
	public enum TSBPKCS7ContentType
	{
		ctData, ctSignedData, ctEnvelopedData, ctSignedAndEnvelopedData, ctDigestedData, ctEncryptedData, ctAuthenticatedData, ctCompressedData, ctUnknown
	}
	
	public enum TSBPKCS7IssuerType
	{
		itIssuerAndSerialNumber, itSubjectKeyIdentifier
	}
	
}
