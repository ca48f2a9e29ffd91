/*
 * Declares an internal enum of certificate security levels and the outcomes of certificate
 * validation.
 */
using SBUtils;
using SBConstants;


namespace SBX509
{
	internal enum TSBCertSecurityLevel
	{
		cslLow, cslMedium, cslHigh
	}
	
	public enum TSBCertificateValidity
	{
		cvOk, cvSelfSigned, cvInvalid, cvStorageError, cvChainUnvalidated
	}
	
}
