/*
 * Declares the shared constants for the socket layer: socket state and type codes, proxy version
 * and authentication selectors, error codes, and WinSock option numbers, plus an exception type
 * for socket failures. Unit inherits __Global so every constant is reachable through either name.
 * The only mutable member is the static LastNetError field.
 */
using System.Runtime.InteropServices;

namespace SBSocket
{
	using SBConstants;
	using SBUtils;

	public class __Global
	{
		/// <summary>
		/// Socket states in increasing order of setup, with issConnecting added after issListening
		/// rather than between bound and connected.
		/// </summary>
		public const int issNotASocket = 0; /* Not a socket yet */
		public const int issInitializing = 1; /* Creates underlying structures */
		public const int issInitialized = 2; /* Basic socket intialized */
		public const int issBound = 3; /* Local end bound */
		public const int issConnected = 4; /* Remote end connected */
		public const int issListening = 5; /* Accepting new connections */
		public const int issConnecting = 6;
		public const int istStream = 0; /* Stream-oriented socket */
		public const int istDatagram = 1; /* Datagram-oriented socket */
		public const int elSocks4 = 0;
		public const int elSocks5 = 1;
		public const int saNoAuthentication = 0;
		public const int saUsercode = 1;
		public const int wtaNoAuthentication = 0;
		public const int wtaBasic = 1;
		public const int wtaDigest = 2;
		public const int wtaNTLM = 3;
		public const int bpFlexible = 0;
		public const int bpStrict = 1;
		/// <summary>
		/// Base of this module's error codes; each SB_SOCKET_ERROR value is this base plus
		/// ERROR_SOCKET_PROTOCOL_ERROR_FLAG plus an index, e.g. 94208 + 2048 + 1 = 96257.
		/// </summary>
		public const int ERROR_FACILITY_SOCKET = 94208;
		
		// set this flag to the error code to mark the error as a protocol error
		public const int ERROR_SOCKET_PROTOCOL_ERROR_FLAG = 0x00000800;
		
		public const int SB_SOCKET_ERROR_WINSOCK_INIT_FAILED = 96257;
		public const int SB_SOCKET_ERROR_WRONG_SOCKET_STATE = 96258;
		public const int SB_SOCKET_ERROR_NOT_A_SOCKET = 96259;
		public const int SB_SOCKET_ERROR_INVALID_ADDRESS = 96260;
		public const int SB_SOCKET_ERROR_ACCEPT_FAILED = 96261;
		public const int SB_SOCKET_ERROR_ADDRESS_FAMILY_MISMATCH = 96262;
		public const int SB_SOCKET_ERROR_INVALID_SOCKET_TYPE = 96263;
		public const int SB_SOCKET_ERROR_SOCKS_NEGOTIATION_FAILED = 96264;
		public const int SB_SOCKET_ERROR_SOCKS_AUTH_FAILED = 96265;
		public const int SB_SOCKET_ERROR_SOCKS_FAILED_TO_RESOLVE_DESTINATION_ADDRESS = 96266;
		public const int SB_SOCKET_ERROR_DNS_SECURITY_FAILURE = 96267;
		public const int SB_SOCKET_ERROR_DNS_TIMEOUT = 96268;
		public const int SB_SOCKET_ERROR_WEBTUNNEL_NEGOTIATION_FAILED = 96269;
		
		#region Static Fields

		/// <summary>
		/// Static, so one value is shared by every socket and thread in the process.
		/// </summary>
		public static int LastNetError = 0;
		#endregion

		#region Static Constants

		public const int SOCKET_ERROR = -1;
		/// <summary>
		/// A const of type object can only hold null, so a null handle stands for an invalid
		/// socket.
		/// </summary>
		public const object INVALID_SOCKET = null;

    	public const int WSAETIMEDOUT = 10060;
    	public const int WSAEWOULDBLOCK = 10035;
    	public const int WSAECONNRESET = 10054;
    	public const int WSAEISCONN = 10056;
		public const int WSAEINPROGRESS = 10036;

		public const int WSAESHUTDOWN = 10058;

		/// <summary>
		/// 16384 bytes, i.e. 16 KiB.
		/// </summary>
		internal const int DEF_BUFFER_SIZE = 16384;


		// WinSock
		// =========================================================================

		// shutdown
		internal const int SD_RECEIVE = 0x00;
		/// <summary>
		/// Values for the WinSock shutdown how argument: stop receiving, stop sending, or both.
		/// </summary>
		internal const int SD_SEND = 0x01;
		internal const int SD_BOTH = 0x02;

		// setsockopt flags

		internal const int IP_MULTICAST_IF = 9;
		/// <summary>
		/// WinSock IPPROTO_IP option numbers for multicast sockets.
		/// </summary>
		internal const int IP_MULTICAST_TTL = 10;
		internal const int IP_MULTICAST_LOOP = 11;
		internal const int IP_ADD_MEMBERSHIP = 12;
		internal const int IP_DROP_MEMBERSHIP = 13;

		#endregion
	}

	public class Unit : __Global
	{
	}

	/// <summary>
	/// Socket exception type; every constructor forwards its arguments unchanged to EZalreNoError,
	/// so it adds no state of its own.
	/// </summary>
	public class EElSocketError : EZalreNoError
	{
		public EElSocketError(string Message)
			: base(Message)
		{
		}

		public EElSocketError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
			: base(Message, Code, Fake)
		{
		}

		public EElSocketError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
			: base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
