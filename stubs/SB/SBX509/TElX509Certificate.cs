// Stand-in for the crypto library's SBX509.TElX509Certificate: an X.509 certificate loaded from DER or PEM; the
// structure is read by BouncyCastle, names, algorithm and extensions are handed to the library's own classes.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using SBUtils;
using SBRDN;
using SBASN1Tree;
using SBX509Ext;
using SBAlgorithmIdentifier;

namespace SBX509
{
	public partial class TElX509Certificate : TSBControlBase
	{
		private byte[] FParsed;
		private X509CertificateStructure FStructure;
		private TElRelativeDistinguishedName FIssuerRDN = new TElRelativeDistinguishedName();
		private TElRelativeDistinguishedName FSubjectRDN = new TElRelativeDistinguishedName();
		private TElCertificateExtensions FExtensions = new TElCertificateExtensions();
		private TElAlgorithmIdentifier FPublicKeyAlgorithmIdentifier;
		private byte[] FSerial;
		internal TElX509CertificateChain FChain;

		public TElX509Certificate() : base()
		{
		}

		/// <summary>Owner: the component that owns the certificate (Component or TSBComponentBase); not kept.</summary>
		public TElX509Certificate(object Owner) : this()
		{
		}

		/// <summary>Reads FDER (whichever load set it) once per new buffer.</summary>
		private void EnsureParsed()
		{
			if (FDER == null || FParsed == FDER)
				return;
			FParsed = FDER;
			try
			{
				FStructure = X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(FDER));
			}
			catch (Exception E)
			{
				FStructure = null;
				throw new EElCertificateError("Invalid certificate data: " + E.Message);
			}
			TbsCertificateStructure tbs = FStructure.TbsCertificate;
			LoadRDN(FIssuerRDN, tbs.Issuer.GetEncoded());
			LoadRDN(FSubjectRDN, tbs.Subject.GetEncoded());
			FSerial = tbs.SerialNumber.Value.ToByteArray();
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			Tag.LoadFromBuffer(tbs.SubjectPublicKeyInfo.Algorithm.GetEncoded());
			FPublicKeyAlgorithmIdentifier = TElAlgorithmIdentifier.CreateFromTag(Tag.GetField(0) as TElASN1ConstrainedTag);
			FExtensions.ClearExtensions();
			if (tbs.Extensions != null)
			{
				TElExtensionReader Reader = new TElExtensionReader(FExtensions, false);
				foreach (DerObjectIdentifier Oid in tbs.Extensions.ExtensionOids)
				{
					X509Extension Ext = tbs.Extensions.GetExtension(Oid);
					Reader.ParseExtension(OidBytes(Oid), Ext.IsCritical, Ext.Value.GetOctets());
				}
			}
		}

		private X509CertificateStructure Structure
		{
			get
			{
				EnsureParsed();
				if (FStructure == null)
					throw new EElCertificateError("No certificate loaded");
				return FStructure;
			}
		}

		/// <summary>The content bytes of an OID (its DER without tag and length).</summary>
		private static byte[] OidBytes(DerObjectIdentifier Oid)
		{
			byte[] Der = Oid.GetEncoded();
			return SBUtils.__Global.CloneBuffer(Der, 2, Der.Length - 2);
		}

		private static void LoadRDN(TElRelativeDistinguishedName RDN, byte[] NameDER)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			if (!Tag.LoadFromBuffer(NameDER) || Tag.Count < 1 || !RDN.LoadFromTag(Tag.GetField(0) as TElASN1ConstrainedTag, false))
				throw new EElCertificateError("Invalid distinguished name");
		}

		public void LoadFromBuffer(byte[] Buffer)
		{
			LoadFromBuffer(Buffer, 0, Buffer == null ? 0 : Buffer.Length);
			EnsureParsed();
		}

		/// <summary>Loads a PEM-armoured certificate (decoded by the library's PEM unit); 0 on success, else its error code.</summary>
		public int LoadFromBufferPEM(byte[] Buffer, string PassPhrase)
		{
			byte[] Der = null;
			int Size = 0;
			string Header = "";
			SBPEM.__Global.Decode(Buffer, ref Der, PassPhrase, ref Size, ref Header);
			Der = new byte[Size];
			int Result = SBPEM.__Global.Decode(Buffer, ref Der, PassPhrase, ref Size, ref Header);
			if (Result != 0)
				return Result;
			LoadFromBuffer(SBUtils.__Global.CloneBuffer(Der, 0, Size));
			return 0;
		}

		public int LoadFromStreamPEM(Stream Stream, string PassPhrase, [Optional, DefaultParameterValue(0)] int Count)
		{
			return LoadFromBufferPEM(ReadStream(Stream, Count), PassPhrase);
		}

		private static byte[] ReadStream(Stream Stream, int Count)
		{
			MemoryStream Mem = new MemoryStream();
			if (Count == 0)
				Stream.CopyTo(Mem);
			else
			{
				byte[] Buf = new byte[Count];
				int Read = 0, N;
				while (Read < Count && (N = Stream.Read(Buf, Read, Count - Read)) > 0)
					Read += N;
				Mem.Write(Buf, 0, Read);
			}
			return Mem.ToArray();
		}

		/// <summary>Writes the DER form; when Size is too small, sets the size needed and answers false.</summary>
		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			int Len = FDER == null ? 0 : FDER.Length;
			if (Size < Len || Buffer == null || Buffer.Length < Len)
			{
				Size = Len;
				return false;
			}
			Array.Copy(FDER, 0, Buffer, 0, Len);
			Size = Len;
			return true;
		}

		/// <summary>Loads the same certificate into Dest (its private key too when CopyPrivateKey is set and it has one).</summary>
		public void Clone(TElX509Certificate Dest, [Optional, DefaultParameterValue(true)] bool CopyPrivateKey)
		{
			Dest.LoadFromBuffer(FDER);
			CloneKey(Dest, CopyPrivateKey);
		}

		partial void CloneKey(TElX509Certificate Dest, bool CopyPrivateKey);

		/// <summary>The chain the certificate was added to, if any.</summary>
		public TElX509CertificateChain Chain
		{
			get { return FChain; }
		}

		public byte[] CertificateBinary
		{
			get { return FDER; }
		}

		public int CertificateSize
		{
			get { return FDER == null ? 0 : FDER.Length; }
		}

		public byte Version
		{
			get { return (byte)Structure.Version; }
		}

		/// <summary>The serial as encoded; a negative one gets a leading zero byte while NegativeSerialWorkaround is on.</summary>
		public byte[] SerialNumber
		{
			get
			{
				EnsureParsed();
				if (FSerial == null)
					return new byte[0];
				return NegativeSerial && __Global.NegativeSerialWorkaround ? SBUtils.__Global.SBConcatBuffers(new byte[1], FSerial) : SBUtils.__Global.CloneBuffer(FSerial);
			}
		}

		public bool NegativeSerial
		{
			get { EnsureParsed(); return FSerial != null && FSerial.Length > 0 && (FSerial[0] & 0x80) != 0; }
		}

		/// <summary>The DER INTEGER of the serial as the certificate holds it.</summary>
		public byte[] WriteSerialNumber()
		{
			return SBASN1.__Global.WritePrimitive(2, __Global.GetOriginalSerialNumber(this));
		}

		public TElRelativeDistinguishedName IssuerRDN
		{
			get { EnsureParsed(); return FIssuerRDN; }
		}

		public TElRelativeDistinguishedName SubjectRDN
		{
			get { EnsureParsed(); return FSubjectRDN; }
		}

		public TName IssuerName
		{
			get { return NameOf(IssuerRDN); }
		}

		public TName SubjectName
		{
			get { return NameOf(SubjectRDN); }
		}

		private static TName NameOf(TElRelativeDistinguishedName RDN)
		{
			TName N = new TName();
			N.Country = Value(RDN, "2.5.4.6");
			N.StateOrProvince = Value(RDN, "2.5.4.8");
			N.Locality = Value(RDN, "2.5.4.7");
			N.Organization = Value(RDN, "2.5.4.10");
			N.OrganizationUnit = Value(RDN, "2.5.4.11");
			N.CommonName = Value(RDN, "2.5.4.3");
			N.EMailAddress = Value(RDN, "1.2.840.113549.1.9.1");
			return N;
		}

		private static string Value(TElRelativeDistinguishedName RDN, string Oid)
		{
			int i = RDN.IndexOf(OidBytes(new DerObjectIdentifier(Oid)));
			return i < 0 ? "" : SBRDN.__Global.GetRDNStringValue(RDN, i);
		}

		public DateTime ValidFrom
		{
			get { return Structure.StartDate.ToDateTime(); }
		}

		public DateTime ValidTo
		{
			get { return Structure.EndDate.ToDateTime(); }
		}

		public int SignatureAlgorithm
		{
			get { return SBUtils.__Global.GetSigAlgorithmByOID(OidBytes(Structure.SignatureAlgorithm.Algorithm)); }
		}

		public int PublicKeyAlgorithm
		{
			get { return SBUtils.__Global.GetPKAlgorithmByOID(OidBytes(Structure.SubjectPublicKeyInfo.Algorithm.Algorithm)); }
		}

		public TElAlgorithmIdentifier PublicKeyAlgorithmIdentifier
		{
			get { EnsureParsed(); return FPublicKeyAlgorithmIdentifier; }
		}

		public TElCertificateExtensions Extensions
		{
			get { EnsureParsed(); return FExtensions; }
		}

		/// <summary>The subjectPublicKey bits (the key itself, without its algorithm).</summary>
		public bool GetPublicKeyBlob(ref byte[] Buffer, ref int Size)
		{
			byte[] Blob;
			GetPublicKeyBlob(out Blob);
			if (Size < Blob.Length || Buffer == null || Buffer.Length < Blob.Length)
			{
				Size = Blob.Length;
				return false;
			}
			Array.Copy(Blob, 0, Buffer, 0, Blob.Length);
			Size = Blob.Length;
			return true;
		}

		public void GetPublicKeyBlob(out byte[] Buffer)
		{
			Buffer = Structure.SubjectPublicKeyInfo.PublicKey.GetOctets();
		}

		private AsymmetricKeyParameter PublicKey
		{
			get { return PublicKeyFactory.CreateKey(Structure.SubjectPublicKeyInfo); }
		}

		/// <summary>The key size in bits: the RSA modulus, the DSA prime, the EC field.</summary>
		public int GetPublicKeySize()
		{
			AsymmetricKeyParameter Key = PublicKey;
			if (Key is RsaKeyParameters)
				return ((RsaKeyParameters)Key).Modulus.BitLength;
			if (Key is DsaPublicKeyParameters)
				return ((DsaPublicKeyParameters)Key).Parameters.P.BitLength;
			if (Key is ECPublicKeyParameters)
				return ((ECPublicKeyParameters)Key).Parameters.Curve.FieldSize;
			if (Key is DHPublicKeyParameters)
				return ((DHPublicKeyParameters)Key).Parameters.P.BitLength;
			return 0;
		}

		/// <summary>The RSA modulus and public exponent; a too small buffer gets the sizes needed and false.</summary>
		public bool GetRSAParams(ref byte[] RSAModulus, ref int RSAModulusSize, ref byte[] RSAPublicKey, ref int RSAPublicKeySize)
		{
			RsaKeyParameters Key = PublicKey as RsaKeyParameters;
			if (Key == null)
			{
				RSAModulusSize = 0;
				RSAPublicKeySize = 0;
				return false;
			}
			bool Ok = Put(Key.Modulus.ToByteArrayUnsigned(), ref RSAModulus, ref RSAModulusSize);
			return Put(Key.Exponent.ToByteArrayUnsigned(), ref RSAPublicKey, ref RSAPublicKeySize) && Ok;
		}

		/// <summary>The DSA domain (P, Q, G) and public value Y, sized as GetRSAParams does.</summary>
		public bool GetDSSParams(ref byte[] DSSP, ref int DSSPSize, ref byte[] DSSQ, ref int DSSQSize, ref byte[] DSSG, ref int DSSGSize, ref byte[] DSSY, ref int DSSYSize)
		{
			DsaPublicKeyParameters Key = PublicKey as DsaPublicKeyParameters;
			if (Key == null)
			{
				DSSPSize = DSSQSize = DSSGSize = DSSYSize = 0;
				return false;
			}
			bool Ok = Put(Key.Parameters.P.ToByteArrayUnsigned(), ref DSSP, ref DSSPSize);
			Ok = Put(Key.Parameters.Q.ToByteArrayUnsigned(), ref DSSQ, ref DSSQSize) && Ok;
			Ok = Put(Key.Parameters.G.ToByteArrayUnsigned(), ref DSSG, ref DSSGSize) && Ok;
			return Put(Key.Y.ToByteArrayUnsigned(), ref DSSY, ref DSSYSize) && Ok;
		}

		private static bool Put(byte[] Value, ref byte[] Buffer, ref int Size)
		{
			bool Fits = Size >= Value.Length && Buffer != null && Buffer.Length >= Value.Length;
			if (Fits)
				Array.Copy(Value, 0, Buffer, 0, Value.Length);
			Size = Value.Length;
			return Fits;
		}

		/// <summary>Issuer and subject names are the same.</summary>
		public bool SelfSigned
		{
			get { return Structure.Issuer.Equivalent(Structure.Subject); }
		}

		/// <summary>Checks the certificate's signature with its own public key (a self-signed certificate).</summary>
		public bool Validate()
		{
			return ValidateWithCA(this);
		}

		/// <summary>Checks the certificate's signature with the public key of CACertificate.</summary>
		public bool ValidateWithCA(TElX509Certificate CACertificate)
		{
			try
			{
				Org.BouncyCastle.X509.X509Certificate Cert = new Org.BouncyCastle.X509.X509Certificate(Structure);
				Cert.Verify(CACertificate.PublicKey);
				return true;
			}
			catch (GeneralSecurityException)
			{
				return false;
			}
			catch (CryptoException)
			{
				return false;
			}
		}

		public TMessageDigest128 GetHashMD5()
		{
			return SBMD.__Global.HashMD5(FDER);
		}

		public TMessageDigest160 GetHashSHA1()
		{
			return SBSHA.__Global.HashSHA1(FDER);
		}
	}
}
