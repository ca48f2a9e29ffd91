/*
 * Declares two TBufferTypeConst identifiers, one for a certificate and one for a signing
 * certificate.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;

namespace SBDCPKIConstants
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public sealed class __Global
	{
private __Global() { }
	public static readonly TBufferTypeConst SB_OID_DC_CERTIFICATE = "certificate@mivazo.com";
	public static readonly TBufferTypeConst	SB_OID_DC_SIGNING_CERTIFICATE = "signing-certificate@mivazo.com";

	}
}
