// Stand-in for the crypto library's SBMessages.TElMessageSigner: signs data into a PKCS#7 SignedData message.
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

		/// <summary>
		/// Signs InBuffer with every certificate of CertStorage that has its private key and writes the SignedData
		/// message to OutBuffer; when OutSize is too small, sets the size needed and answers BUFFER_TOO_SMALL.
		/// </summary>
		public virtual int Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, [Optional, DefaultParameterValue(false)] bool Detached)
		{
			SBUtils.__Global.CheckLicenseKey();
			throw new NotImplementedException();
		}
	}
}
