// Stand-in for the crypto library's revocation reasons: the CRLReason codes (RFC 5280 order) and the ReasonFlags
// bits, as the integer constants that the OCSP unit switches on.
namespace SBOCSPCommon
{
	public static class TSBCRLReason
	{
		public const int rsUnspecified = 0;
		public const int rsKeyCompromise = 1;
		public const int rsCACompromise = 2;
		public const int rsAffiliationChanged = 3;
		public const int rsSuperseded = 4;
		public const int rsCessationOfOperation = 5;
		public const int rsCertificateHold = 6;
		public const int rsRemoveFromCRL = 7;
		public const int rsPrivilegeWithdrawn = 8;
		public const int rsAACompromise = 9;
		public const int rsUnused = 10;
	}

	public static class TSBCRLReasonFlags
	{
		public const int rfUnused = 0x0001;
		public const int rfKeyCompromise = 0x0002;
		public const int rfCACompromise = 0x0004;
		public const int rfAffiliationChanged = 0x0008;
		public const int rfSuperseded = 0x0010;
		public const int rfCessationOfOperation = 0x0020;
		public const int rfCertificateHold = 0x0040;
		public const int rfPrivilegeWithdrawn = 0x0080;
		public const int rfAACompromise = 0x0100;
		public const int rfRemoveFromCRL = 0x0200;
		public const int rfWeakAlgorithmOrKey = 0x0400;
	}
}
