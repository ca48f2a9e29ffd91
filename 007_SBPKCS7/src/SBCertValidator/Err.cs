/*
 * Defines numeric certificate-validation error codes in two ranges, CRL codes 1001 to 1005 and
 * OCSP codes 2001 to 2005, plus an exception type whose constructors forward their arguments
 * unchanged to EZalreNoError.
 */
using SBUtils;

namespace SBCertValidator
{
	public sealed class __Global
	{
		/// <summary>
		/// Each CRL code below is this base plus 1 to 5, so a revoked certificate gives 1000 + 5 =
		/// 1005.
		/// </summary>
		public const int SB_VALIDATOR_CRL_ERROR_BASE = 1000;

		/// <summary>
		/// OCSP codes follow the same pattern from 2000, so they never overlap the CRL codes.
		/// </summary>
		public const int SB_VALIDATOR_OCSP_ERROR_BASE = 2000;

		public const int SB_VALIDATOR_CRL_ERROR_VALIDATION_FAILED = 1001;

		public const int SB_VALIDATOR_CRL_ERROR_NO_RETRIEVER = 1002;

		public const int SB_VALIDATOR_CRL_ERROR_RETRIEVER_FAILED = 1003;

		public const int SB_VALIDATOR_CRL_ERROR_NO_CRLS_RETRIEVED = 1004;

		public const int SB_VALIDATOR_CRL_ERROR_CERT_REVOKED = 1005;

		public const int SB_VALIDATOR_OCSP_ERROR_VALIDATION_FAILED = 2001;

		public const int SB_VALIDATOR_OCSP_ERROR_NO_CLIENT = 2002;

		public const int SB_VALIDATOR_OCSP_ERROR_CLIENT_FAILED = 2003;

		public const int SB_VALIDATOR_OCSP_ERROR_INVALID_RESPONSE = 2004;

		public const int SB_VALIDATOR_OCSP_ERROR_CERT_REVOKED = 2005;

		/// <summary>
		/// The private constructor and the sealed modifier keep this class a holder for constants
		/// only.
		/// </summary>
		private __Global()
		{
		}
	}
	public class EElValidationFailedInternalError : EZalreNoError
	{
		public EElValidationFailedInternalError(string Message) : base(Message)
		{
		}

		/// <summary>
		/// Fake defaults to 0 and is passed on as given.
		/// </summary>
		public EElValidationFailedInternalError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElValidationFailedInternalError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
