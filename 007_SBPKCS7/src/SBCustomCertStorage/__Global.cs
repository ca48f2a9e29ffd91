/*
 * Declares bit-flag constants for certificate lookup criteria, matching options, date and
 * key-usage options and save options, plus two internal buffer constants.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;
namespace SBCustomCertStorage
{
	[StructLayout (LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// Each criterion is a distinct power of two from 1 to 4096, so several can be OR-ed into
		/// one short, for example issuer plus subject gives 3.
		/// </summary>
		public const short lcIssuer = 1;
		public const short lcSubject = 2;
		public const short lcValidity = 4;
		public const short lcPublicKeyAlgorithm = 8;
		public const short lcSignatureAlgorithm = 16;
		public const short lcPublicKeySize = 32;
		public const short lcAuthorityKeyIdentifier = 64;
		public const short lcSubjectKeyIdentifier = 128;
		public const short lcKeyUsage = 256;
		public const short lcEmail = 512;
		public const short lcSerialNumber = 1024;
		public const short lcPublicKeyHash = 2048;
		public const short lcCertificateHash = 4096;
		public const short loExactMatch = 1;
		public const short loMatchAll = 2;
		public const short loCompareRDNAsStrings = 4;
		/// <summary>
		/// The date options take separate bits 1, 2 and 4 rather than counting up.
		/// </summary>
		public const short dloBefore = 1;
		public const short dloAfter = 2;
		public const short dloBetween = 4;
		public const short kuloMatchAll = 1;
		public const short csoStrictChainBuilding = 1;
		/// <summary>
		/// The save options are typed int, unlike the short flags above, and their three bits can
		/// be combined.
		/// </summary>
		public const int fcsoSaveOnDestroy = 1;
		public const int fcsoSaveOnFilenameChange = 2;
		public const int fcsoSaveOnChange = 4;
		internal static SBUtils.TBufferTypeConst PKCS7OID = (SBUtils.TBufferTypeConst)"";
		internal static SBUtils.TBufferTypeConst PKCS7Data = (SBUtils.TBufferTypeConst)"";
	}
}
