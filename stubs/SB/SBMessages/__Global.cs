// Stand-in for the crypto library's SBMessages unit constants (the message processors' result codes).
namespace SBMessages
{
	public partial class __Global
	{
		public const int SB_MESSAGE_ERROR_OUTPUT_BUFFER_TOO_SHORT = 8196;
		public const int SB_MESSAGE_ERROR_UNKNOWN_OR_UNSUPPORTED_ALGORITHM = 8200;
	}
}
