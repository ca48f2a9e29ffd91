/*
 * Declares the options for public key operations, including key and output formats, padding
 * schemes, kinds of operation and verification results. It also declares a callback that reports
 * an async operation finished, with a success flag.
 */
using SBUtils;
using SBConstants;


namespace SBPublicKeyCrypto
{
	public delegate void TSBAsyncOperationFinishedEvent(object Sender, bool Success);
	
	public enum TSBDHKeyFormat
	{
		dhRaw, dhX509
	}

	public enum TSBDHPublicKeyCryptoType
	{
		dhpktPKCS1, dhpktRaw
	}
	
	public enum TSBDSAKeyFormat
	{
		dsaFIPS, dsaX509
	}

	public enum TSBKeyStoreFormat
	{
		ksfRaw, ksfPKCS8
	}
	
	public enum TSBPublicKeyCryptoEncoding
	{
		pkeBinary, pkeBase64
	}
	
	public enum TSBPublicKeyOperation
	{
		pkoEncrypt, pkoDecrypt, pkoSign, pkoSignDetached, pkoVerify,
    	/// <summary>
    	/// The list continues from pkoVerify, so the implicit values run from pkoEncrypt at 0 to
    	/// pkoDecryptKey at 6.
    	/// </summary>
    	pkoVerifyDetached, pkoDecryptKey
	}
	
	public enum TSBPublicKeyVerificationResult
	{
		pkvrSuccess, pkvrInvalidSignature, pkvrKeyNotFound, pkvrFailure
	}
	
	public enum TSBRSAKeyFormat
	{
		rsaPKCS1, rsaOAEP, rsaPSS, rsaX509
	}
	
	public enum TSBRSAPublicKeyCryptoType
	{
		rsapktPKCS1, rsapktOAEP, rsapktPSS, rsapktSSL3
	}
	
}
