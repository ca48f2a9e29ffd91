/*
 * Declares two result enums for signature checks: a detailed one that starts with casvValid and a
 * simpler one with four members.
 */
using SBUtils;
using SBConstants;


namespace SBPKICommon
{
	public enum TSBCMSAdvancedSignatureValidity
	{
		casvValid, casvSignatureCorrupted, casvSignerNotFound, casvIncompleteChain, casvBadCountersignature, 
		casvBadTimestamp, casvCertificateExpired, casvCertificateRevoked, casvCertificateCorrupted, 
		casvUntrustedCA, casvRevInfoNotFound, casvTimestampInfoNotFound, casvFailure, casvCertificateMalformed,

		casvUnknown,

		/// <summary>
		/// Implicit values count up from casvValid at 0, so casvUnknown is 14 and this member is
		/// 15, and inserting a member earlier would shift every later value.
		/// </summary>
		casvChainValidationFailed

	}	
	
	
	public enum TSBCMSSignatureValidity
	{
		csvValid, csvInvalid, csvSignerNotFound, csvGeneralFailure
	}
  
		
	
}
