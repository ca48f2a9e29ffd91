/*
 * Holds the numeric result codes and failure-info values shared by the time-stamp clients, plus
 * two encoded object identifiers, while the SBSocketTSPClient __Global and Unit classes are empty.
 */
using System.Runtime.InteropServices;
using SBUtils;

namespace SBSocketTSPClient
{
    [StructLayoutAttribute(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{

	}

    [StructLayoutAttribute(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{
	}
}

namespace SBTSPCommon
{
    [StructLayoutAttribute(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// The codes below are built from this base: 81921 to 81924 are the base plus 1 to 4, and
		/// 83969 to 83976 also add the protocol flag 2048, so 83969 is 81920 + 2048 + 1.
		/// </summary>
		public const int ERROR_FACILITY_TSP = 81920;

		public const int ERROR_TSP_PROTOCOL_ERROR_FLAG = 2048;

		public const int SB_TSP_ERROR_ABORTED = 83969;

		/// <summary>
		/// Returned when a socket receive yields zero bytes or the file client's handler reports
		/// failure.
		/// </summary>
		public const int SB_TSP_ERROR_NO_REPLY = 83970;

		public const int SB_TSP_ERROR_NO_PARAMETERS = 83971;

		public const int SB_TSP_ERROR_NO_CERTIFICATES = 83972;

		public const int SB_TSP_ERROR_WRONG_DATA = 83973;

		public const int SB_TSP_ERROR_WRONG_IMPRINT = 83974;

		public const int SB_TSP_ERROR_WRONG_NONCE = 83975;

		public const int SB_TSP_ERROR_UNEXPECTED_CERTIFICATES = 83976;

		public const int SB_TSP_ERROR_UNRECOGNIZED_FORMAT = 81921;

		public const int SB_TSP_ERROR_DATA_TOO_LONG = 81922;

		public const int SB_TSP_ERROR_UNSUPPORTED_REPLY = 81923;

		public const int SB_TSP_ERROR_GENERAL_ERROR = 81924;

		/// <summary>
		/// These are values the FailureInfo output can carry; ProcessReply also sets
		/// tfiSystemFailure itself when parsing a reply throws.
		/// </summary>
		public const short tfiBadAlg = 0;
		// Unrecognized or unsupported algorithm identifier 
		public const short tfiBadRequest = 2;
		// Transaction not permitted for this API
		public const short tfiBadDataFormat = 5;
		// Message imprint is badly formatted
		public const short tfiTimeNotAvailable = 14;
		// Time source not available
		public const short tfiUnacceptedPolicy = 15;
		// Requested TSA policy not supported
		public const short tfiUnacceptedExtension = 16;
		// Requested extension not supported 
		public const short tfiAddInfoNotAvailable = 17;
		// Additional information not available
		public const short tfiSystemFailure = 25;
		// System failure

		public static readonly TBufferTypeConst SB_TSP_OID_AUTHENTICODE_TIMESTAMP =
			(TBufferTypeConst)"\u002B\u0006\u0001\u0004\u0001\u0082\u0037\u0002\u0001\u0001";

		public static readonly TBufferTypeConst SB_TSP_OID_PKCS7_DATA =
			(TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0001";
	}

    [StructLayoutAttribute(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
