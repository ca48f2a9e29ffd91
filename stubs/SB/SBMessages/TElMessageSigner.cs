// Stand-in for the crypto library's SBMessages.TElMessageSigner: the members its callers use; signing ends at the
// library's licence check, which refuses every key.
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCustomCertStorage;
using SBPKCS7;
using SBPKCS7Utils;

namespace SBMessages
{
	public class TElMessageSigner : TElMessageProcessor
	{
		protected internal TElCustomCertStorage FCertStorage;
		protected internal int FHashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
		protected internal DateTime FSigningTime = DateTime.UtcNow;
		protected internal int FSigningOptions;
		protected internal TElPKCS7Attributes FAuthenticatedAttributes = new TElPKCS7Attributes();
		protected internal bool FIncludeCertificates = true;
		protected internal bool FUseUndefSize = true;

		public TElMessageSigner() : base()
		{
		}

		public TElMessageSigner(Component AOwner) : this()
		{
		}

		public TElCustomCertStorage CertStorage { get { return FCertStorage; } set { FCertStorage = value; } }

		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }

		public DateTime SigningTime { get { return FSigningTime; } set { FSigningTime = value; } }

		public int SigningOptions { get { return FSigningOptions; } set { FSigningOptions = value; } }

		public TElPKCS7Attributes AuthenticatedAttributes { get { return FAuthenticatedAttributes; } }

		public bool IncludeCertificates { get { return FIncludeCertificates; } set { FIncludeCertificates = value; } }

		public bool UseUndefSize { get { return FUseUndefSize; } set { FUseUndefSize = value; } }

		/// <summary>Signs InBuffer into a SignedData message once the licence check lets it; no key is valid.</summary>
		public virtual int Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, [Optional, DefaultParameterValue(false)] bool Detached)
		{
			SBUtils.__Global.CheckLicenseKey();
			return 0;
		}
	}
}
