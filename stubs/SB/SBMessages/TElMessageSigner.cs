// Stand-in for the crypto library's SBMessages.TElMessageSigner: signs data into a PKCS#7 SignedData message
// (RSA signers, the signature made by BouncyCastle), behind the library's licence check.
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBCustomCertStorage;
using SBPKCS7;
using SBPKCS7Utils;
using SBX509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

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
			FErrorInfo = "";
			string HashName = DigestName(FHashAlgorithm);
			if (HashName == null)
				return __Global.SB_MESSAGE_ERROR_UNKNOWN_OR_UNSUPPORTED_ALGORITHM;
			TElPKCS7Message Msg = new TElPKCS7Message();
			Msg.UseUndefSize = FUseUndefSize;
			Msg.ContentType = TSBPKCS7ContentType.ctSignedData;
			TElPKCS7SignedData Data = Msg.SignedData;
			Data.Version = 1;
			Data.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			if (!Detached)
				Data.Content = InBuffer;
			byte[] Digest = DigestUtilities.CalculateDigest(HashName, InBuffer ?? new byte[0]);
			for (int i = 0; FCertStorage != null && i < FCertStorage.Count; i++)
			{
				TElX509Certificate Cert = FCertStorage[i];
				byte[] Key;
				Cert.SaveKeyToBuffer(out Key);
				if (!Cert.PrivateKeyExists || Cert.PublicKeyAlgorithm != SBConstants.__Global.SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION)
					continue;
				TElPKCS7Signer Signer = Data[Data.AddSigner()];
				Signer.Version = 1;
				Signer.Issuer.Issuer.Assign(Cert.IssuerRDN);
				Signer.Issuer.SerialNumber = SBX509.__Global.GetOriginalSerialNumber(Cert);
				Signer.DigestAlgorithm = SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
				Signer.DigestEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION;
				FAuthenticatedAttributes.Copy(Signer.AuthenticatedAttributes);
				AddAttribute(Signer.AuthenticatedAttributes, SBConstants.__Global.SB_OID_CONTENT_TYPE, SBASN1.__Global.WritePrimitive(6, SBPKCS7.__Global.SB_OID_PKCS7_DATA));
				AddAttribute(Signer.AuthenticatedAttributes, SBConstants.__Global.SB_OID_MESSAGE_DIGEST, SBASN1.__Global.WritePrimitive(4, Digest));
				Signer.RecalculateAuthenticatedAttributes();
				ISigner Rsa = SignerUtilities.GetSigner(HashName + "withRSA");
				RsaPrivateKeyStructure K = RsaPrivateKeyStructure.GetInstance(Key);
				Rsa.Init(true, new RsaPrivateCrtKeyParameters(K.Modulus, K.PublicExponent, K.PrivateExponent, K.Prime1, K.Prime2, K.Exponent1, K.Exponent2, K.Coefficient));
				byte[] Plain = Signer.AuthenticatedAttributesPlain;
				Rsa.BlockUpdate(Plain, 0, Plain.Length);
				Signer.EncryptedDigest = Rsa.GenerateSignature();
				if (FIncludeCertificates)
					Data.Certificates.Add(Cert, false);
			}
			if (Data.SignerCount == 0)
				return SB_MESSAGE_ERROR_NO_SIGNER;
			return Msg.SaveToBuffer(ref OutBuffer, ref OutSize) ? 0 : __Global.SB_MESSAGE_ERROR_OUTPUT_BUFFER_TOO_SHORT;
		}

		private const int SB_MESSAGE_ERROR_NO_SIGNER = 8199;

		/// <summary>Adds the attribute unless the caller's attributes hold it already.</summary>
		private static void AddAttribute(TElPKCS7Attributes Attributes, byte[] OID, byte[] Value)
		{
			if (Attributes.FindAttribute(OID) >= 0)
				return;
			int i = Attributes.Count;
			Attributes.Count = i + 1;
			Attributes[i] = OID;
			Attributes.get_Values(i).Add(Value);
		}

		private static string DigestName(int Algorithm)
		{
			switch (Algorithm)
			{
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5: return "MD5";
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1: return "SHA-1";
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224: return "SHA-224";
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256: return "SHA-256";
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384: return "SHA-384";
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512: return "SHA-512";
				default: return null;
			}
		}
	}
}
