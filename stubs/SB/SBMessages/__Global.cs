// Stand-in for the crypto library's SBMessages unit globals: the processors' result codes, the RC2 key-length
// identifiers of RFC 2268 and the recipient/signer match of a certificate.
using SBX509;
using SBPKCS7;

namespace SBMessages
{
	public partial class __Global
	{
		public const int SB_MESSAGE_ERROR_OUTPUT_BUFFER_TOO_SHORT = 8196;
		public const int SB_MESSAGE_ERROR_UNKNOWN_OR_UNSUPPORTED_ALGORITHM = 8200;

		/// <summary>RFC 2268: the RC2 parameter version of each effective key length below 256 bits.</summary>
		static readonly byte[] RC2Table = System.Convert.FromHexString(
			"bd56eaf2a2f1ac2ab093d19c1b33fdd03004b6dc7ddf324bf7cb459b31bb215a" +
			"419fe1d94a4d9edaa0682cc3275f80363eeefb951afecea834a913f0a63fd80c" +
			"7824af2352c16717f56690e7e807b86048e61e53f392a4728c08156e860084fa" +
			"f47f8a4219f6dbcd148d5012ba3c064eecb33511a1888e2b9499b77174d3e4bf" +
			"3ade960ebc0aed77fc376b03798962c6d7c0d27c6a8b22a35b055d0275d561e3" +
			"188f5551ad1f0b5e85e5c25763ca3d6cb4c5cc70b291590d4720c84f58e001e2" +
			"1638c46f3b0f6546be7e2d7b82f940b51d73f8eb26c787972554b128aa989da5" +
			"646d7ad4108144ef49d6ae2edd765c2fa71cc909699a83cf2939b9e94cff43ab");

		/// <summary>The effective key length in bits of each parameter version byte.</summary>
		public static readonly uint[] RC2Identifiers2KeyLength = new uint[256];

		/// <summary>The parameter version of each effective key length in bits (lengths of 256 and up stand for themselves).</summary>
		public static readonly uint[] RC2KeyLength2Identifiers = new uint[1025];

		static __Global()
		{
			for (uint Bits = 0; Bits < RC2KeyLength2Identifiers.Length; Bits++)
				RC2KeyLength2Identifiers[Bits] = Bits < 256 ? RC2Table[Bits] : Bits;
			for (uint Bits = 0; Bits < 256; Bits++)
				RC2Identifiers2KeyLength[RC2Table[Bits]] = Bits;
		}

		/// <summary>Whether Cert is the one Issuer names: by subject key identifier, or by issuer name and serial number.</summary>
		public static bool CertCorrespondsToIssuer(TElX509Certificate Cert, TElPKCS7Issuer Issuer)
		{
			if (Issuer.IssuerType == TSBPKCS7IssuerType.itSubjectKeyIdentifier)
				return (Cert.Extensions.Included & 2) == 2 && SBUtils.__Global.CompareContent(Cert.Extensions.SubjectKeyIdentifier.KeyIdentifier, Issuer.SubjectKeyIdentifier);
			return SBRDN.__Global.CompareRDN(Cert.IssuerRDN, Issuer.Issuer) && SBX509.__Global.SerialNumberCorresponds(Cert, Issuer.SerialNumber);
		}
	}
}
