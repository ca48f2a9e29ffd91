// Stand-in for the crypto library's SBX509Ext unit constants: the certificate extension OIDs (standard bytes) and
// the IP address form of a general name.
using System.Net;
using SBUtils;

namespace SBX509Ext
{
	public partial class __Global
	{
		static byte[] Ext(byte Id) { return new byte[] { 0x55, 0x1D, Id }; } // 2.5.29.Id
		static byte[] Pkix(byte Arc, byte Id) { return new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, Arc, Id }; } // 1.3.6.1.5.5.7.Arc.Id
		static byte[] Netscape(byte Id) { return new byte[] { 0x60, 0x86, 0x48, 0x01, 0x86, 0xF8, 0x42, 0x01, Id }; } // 2.16.840.1.113730.1.Id

		public static readonly TBufferTypeConst SB_CERT_OID_SUBJECT_DIRECTORY_ATTRIBUTES = Ext(9);
		public static readonly TBufferTypeConst SB_CERT_OID_SUBJECT_KEY_IDENTIFIER = Ext(14);
		public static readonly TBufferTypeConst SB_CERT_OID_KEY_USAGE = Ext(15);
		public static readonly TBufferTypeConst SB_CERT_OID_PRIVATE_KEY_USAGE_PERIOD = Ext(16);
		public static readonly TBufferTypeConst SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME = Ext(17);
		public static readonly TBufferTypeConst SB_CERT_OID_ISSUER_ALTERNATIVE_NAME = Ext(18);
		public static readonly TBufferTypeConst SB_CERT_OID_BASIC_CONSTRAINTS = Ext(19);
		public static readonly TBufferTypeConst SB_CERT_OID_NAME_CONSTRAINTS = Ext(30);
		public static readonly TBufferTypeConst SB_CERT_OID_CRL_DISTRIBUTION_POINTS = Ext(31);
		public static readonly TBufferTypeConst SB_CERT_OID_CERTIFICATE_POLICIES = Ext(32);
		public static readonly TBufferTypeConst SB_CERT_OID_POLICY_MAPPINGS = Ext(33);
		public static readonly TBufferTypeConst SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER = Ext(35);
		public static readonly TBufferTypeConst SB_CERT_OID_POLICY_CONSTRAINTS = Ext(36);
		public static readonly TBufferTypeConst SB_CERT_OID_EXTENDED_KEY_USAGE = Ext(37);
		public static readonly TBufferTypeConst SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS = Pkix(1, 1);
		public static readonly TBufferTypeConst SB_CERT_OID_CPS_QUALIFIER = Pkix(2, 1);
		public static readonly TBufferTypeConst SB_CERT_OID_USER_NOTICE_QUALIFIER = Pkix(2, 2);
		public static readonly TBufferTypeConst SB_CERT_OID_SERVER_AUTHENTICATION = Pkix(3, 1);
		public static readonly TBufferTypeConst SB_CERT_OID_CLIENT_AUTHENTICATION = Pkix(3, 2);
		public static readonly TBufferTypeConst SB_CERT_OID_CODE_SIGNING = Pkix(3, 3);
		public static readonly TBufferTypeConst SB_CERT_OID_EMAIL_PROTECTION = Pkix(3, 4);
		public static readonly TBufferTypeConst SB_CERT_OID_TIME_STAMPING = Pkix(3, 8);
		public static readonly TBufferTypeConst SB_CERT_OID_OCSP_SIGNING = Pkix(3, 9);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_CERT_TYPE = Netscape(1);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_BASE_URL = Netscape(2);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_REVOKE_URL = Netscape(3);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_CA_REVOKE_URL = Netscape(4);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_RENEWAL_URL = Netscape(7);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_CA_POLICY = Netscape(8);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_SERVER_NAME = Netscape(12);
		public static readonly TBufferTypeConst SB_CERT_OID_NETSCAPE_COMMENT = Netscape(13);

		/// <summary>The text form of a 4- or 16-byte address; other lengths give "".</summary>
		public static string OctetsToIPAddress(byte[] Octets)
		{
			return Octets != null && (Octets.Length == 4 || Octets.Length == 16) ? new IPAddress(Octets).ToString() : "";
		}

		/// <summary>The bytes of an IPv4 or IPv6 address text; an unreadable text gives no bytes.</summary>
		public static byte[] IPAddressToOctets(string S)
		{
			IPAddress A;
			return IPAddress.TryParse(S ?? "", out A) ? A.GetAddressBytes() : new byte[0];
		}
	}
}
