/*
 * Performs RSA signing, verification, encryption and decryption in three variants: PKCS#1 v1.5
 * (plus an SSL3 form without DigestInfo), PSS for signatures only and OAEP for encryption only. A
 * constructor or the CryptoType setter picks the variant, its OID and the allowed operations, and
 * SetKeyMaterial must supply an RSA key before any Init call. Each operation runs Init, Update,
 * Final: Update feeds a hash object or a spool buffer, and Final reads key properties, calls SBRSA
 * and writes one result through WriteToOutput. VerifyInit handles the signature before any data
 * arrives. The nested MetaClass singleton creates instances and reports supported algorithms.
 */
using System;
using SBCryptoProv;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBUtils;
using SBRSA;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// The rsapktSSL3 value is not covered by the doc comment below. Signing and verifying with it
	/// skip the DigestInfo prefix, so the bare input is signed or compared. SetCryptoType gives it
	/// the plain RSA encryption OID with both operations enabled.
	/// </summary>
	public enum TSBBuiltInRSAPublicKeyCryptoType { rsapktPKCS1, rsapktSSL3, rsapktPSS, rsapktOAEP };
	//$:TYPES:TSBBuiltInRSAPublicKeyCryptoType
	/// <summary>The algorithm type used in the RSA algorithm.</summary>
	/// <remarks>
	/// This enumeration defines the exact RSA algorithm type used. Possible values are:
	/// <br /><b>rsapktPKCS1</b> - this is the RSA (PKCS#1) algorithm type. Encryption and signing are both supported.<br />
	/// <b>rsapktPSS</b> - this is the RSA-PSS algorithm type. Only signing is supported, both on input in ASN.1-encoded
	/// format, and on output (with signing operation). Since ASN.1 encoding should be handled by the calling routine,
	/// only non-ASN.1-encoded output is supported with this algorithm type in the current implementation.<br />
	/// <b>rsapktOAEP</b> - this is the RSAES-OAEP algorithm type. Only encryption is supported, both on input in
	/// ASN.1-encoded format, and on output (with encrypting operation). Since ASN.1 encoding should be
	/// handled by the calling routine, only non-ASN.1-encoded output is supported with this algorithm type in the
	/// current implementation.
	/// </remarks>

    /////////////////////////////////////////////////////////////////////////////
    // TElBuiltInRSAPublicKeyCrypto
    /////////////////////////////////////////////////////////////////////////////

	[System.Runtime.InteropServices.StructLayout(
		System.Runtime.InteropServices.LayoutKind.Auto, 
		CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public partial class TElBuiltInRSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		/// <summary>
		/// These static members forward to the shared MetaClass singleton, so the name, description
		/// and supported-algorithm checks come from one place and need no instance.
		/// </summary>
		protected static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}
		
		protected static string GetName()
		{
			return MetaClass.instance.GetName();
		}

		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}

		#region Constructors and Destructors
		
		[System.Runtime.InteropServices.StructLayout(
			System.Runtime.InteropServices.LayoutKind.Auto, 
			CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			/// <summary>
			/// Created eagerly and returned by Instance and GetMetaClass; the outer class's static
			/// forwarders also use it.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();
			

			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInRSAPublicKeyCrypto);
				}
			}
			
			public override object @new()
			{
				return new TElBuiltInRSAPublicKeyCrypto();
			}
			
			/// <summary>
			/// An id outside the RSA set makes the constructor throw, so callers normally check
			/// IsAlgorithmSupported first.
			/// </summary>
			public override object @new(int Alg)
			{
				return new TElBuiltInRSAPublicKeyCrypto(Alg);
			}
			
			public override object @new(byte[] OID)
			{
				return new TElBuiltInRSAPublicKeyCrypto(OID);
			}
			
			protected internal override string GetDescription()
			{
				return "Implements base RSA encrypting and signing functionality";
			}
			
			protected internal override string GetName()
			{
				return "RSA";
			}

			/// <summary>
			/// Accepts the plain RSA OID, the hash-with-RSA signature OIDs, PSS and OAEP.
			/// Comparison is by content, so a copy of a constant matches too.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS) || 
					SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
			}
			
			/// <summary>
			/// The same ten ids the integer constructor accepts; anything else returns false,
			/// including the digest and key ids declared below.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				switch (Alg)
				{
					case AlgSigRSA :
					case AlgSigMD2RSA :
					case AlgSigMD5RSA :
					case AlgSigSHA1RSA :
					case AlgSigSHA224RSA :
					case AlgSigSHA256RSA :
					case AlgSigSHA384RSA :
					case AlgSigSHA512RSA :
					case AlgSigRSAPSS :
					case AlgCntRSAOAEP :
						return true;
					default:
						return false;
				}
			}
		}
		#endregion
		
		#region Auto-Properties
		/// <summary>
		/// Setting goes through SetCryptoType, which also rewrites the support flags and the OID
		/// that decides the default hash, so this is not a plain field write.
		/// </summary>
		public TSBBuiltInRSAPublicKeyCryptoType CryptoType
		{
			get { return FCryptoType; }
			set	 { SetCryptoType(value); }
		}

		/// <summary>
		/// When true, PKCS#1 signing wraps the hash in a DigestInfo and verification parses one
		/// out; rsapktSSL3 ignores it in both directions.
		/// </summary>
		public bool UseAlgorithmPrefix
		{
			get { return FUseAlgorithmPrefix; }
			set { FUseAlgorithmPrefix = value; }
		}

		/// <summary>
		/// A non-empty value overrides the OID that GetUsedHashFunctionOID would otherwise derive
		/// from the hash algorithm.
		/// </summary>
		public byte[] HashFuncOID
		{
			get { return FHashFuncOID; }
			set { FHashFuncOID = value; }
		}

		/// <summary>
		/// AlgUnknown means "derive it". Signing derives the hash from the OID or the key
		/// properties. The first PKCS#1 verification derives it from the DigestInfo, and later
		/// signatures must then use the same hash.
		/// </summary>
		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		/// <summary>
		/// Zero, the value Reset sets, means PSS operations read the salt length from the key's
		/// salt-size property.
		/// </summary>
		public int SaltSize
		{
			get { return FSaltSize; }
			set { FSaltSize = value; }
		}

		/// <summary>
		/// Zero means the key's MGF property is used. Any resolved value other than AlgMGF1 makes
		/// PSS signing and verification throw.
		/// </summary>
		public int MGFAlgorithm
		{
			get { return FMGFAlgorithm; }
			set { FMGFAlgorithm = value; }
		}

		/// <summary>
		/// Zero means the key's trailer property is used; PSS accepts only a resolved trailer of 1.
		/// </summary>
		public int TrailerField
		{
			get { return FTrailerField; }
			set { FTrailerField = value; }
		}

		#endregion

		#region Storage

		#region Private Fields
		/// <summary>
		/// Sentinel for "no hash chosen". GetUsedHashFunction and SignFinal compare FHashAlgorithm
		/// with the equal literal 0x7fff.
		/// </summary>
		private const int AlgUnknown = 0x7FFF;
		private const int AlgDigestSHA1 = 0x7101;
		private const int AlgDigestMD5 = 0x7102;
		private const int AlgDigestMD2 = 0x7103;
		private const int AlgDigestSHA256 = 0x7104;
		private const int AlgDigestSHA384 = 0x7105;
		private const int AlgDigestSHA512 = 0x7106;
		private const int AlgDigestSHA224 = 0x7107;
		/// <summary>
		/// The only mask generation function that PSS signing and verification accept here.
		/// </summary>
		private const int AlgMGF1 = 0x0201;
		private const int AlgPublicKeyRSA = 0x7401;
		/// <summary>
		/// Integer ids accepted by the int constructor and the metaclass; ids missing from this
		/// sequence are rejected by both.
		/// </summary>
		private const int AlgSigRSA = 0;
		private const int AlgSigMD2RSA = 1;
		private const int AlgSigMD5RSA = 2;
		private const int AlgSigSHA1RSA = 3;
		private const int AlgSigSHA224RSA = 7;
		private const int AlgSigSHA256RSA = 8;
		private const int AlgSigSHA384RSA = 9;
		private const int AlgSigSHA512RSA = 10;
		private const int AlgSigRSAPSS = 11;
		private const int AlgCntRSAOAEP = 12;

		/// <summary>
		/// Created in SignInit or VerifyInit when the input is raw data and fed by the Update
		/// calls. The Final call frees it after Finish.
		/// </summary>
		private SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
		/// <summary>
		/// For PKCS#1 and SSL3 verification this holds the digest recovered from the signature, not
		/// the signature itself. For PSS it holds the raw signature bytes.
		/// </summary>
		private byte[] FSignature;
		private TSBBuiltInRSAPublicKeyCryptoType FCryptoType;
		private bool FUseAlgorithmPrefix;
		/// <summary>
		/// Accumulates input because RSA runs once over the complete buffer at the Final step. It
		/// holds the whole message for encryption and decryption, or the caller-supplied hash when
		/// FInputIsHash is set.
		/// </summary>
		private byte[] FSpool;
		private byte[] FHashFuncOID;
		private int FHashAlgorithm;
		private int FMGFAlgorithm;
		private int FSaltSize;
		private int FTrailerField;
		/// <summary>
		/// Four-byte encoded integers passed as the fallback when the key has no salt-size
		/// property; GetIntegerPropFromBuffer decodes them at offset 0.
		/// </summary>
		private static readonly byte[] DefaultSignSaltSize = { 0x00, 0x00, 0x00, 0x14 };
		private static readonly byte[] DefaultVerifySaltSize = { 0x00, 0x00, 0x00, 0x14 };
		/// <summary>
		/// Algorithm OID set by the constructor or SetCryptoType. When no hash is set explicitly,
		/// GetUsedHashFunction maps this OID to a digest.
		/// </summary>
		private byte[] FOID;
		/// <summary>
		/// These flags are checked at the entry of the sign, verify, encrypt and decrypt methods.
		/// VerifyUpdate relies on VerifyInit having checked them.
		/// </summary>
		private bool FSupportsEncryption;
		private bool FSupportsSigning;
		#endregion

		#region Protected Methods

		/// <summary>
		/// Resolution order: an explicit HashAlgorithm wins. For non-PSS types the hash is read
		/// from FOID, and the plain RSA encryption OID defaults to SHA-1. For PSS with the PSS or
		/// OAEP OID, the key's hash-algorithm property is used, or SHA-1 if no key is set yet. Any
		/// other OID gives AlgUnknown. Example: built with the SHA-256-with-RSA OID and no
		/// HashAlgorithm, this returns AlgDigestSHA256.
		/// </summary>
		int GetUsedHashFunction()
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;

			if (FHashAlgorithm != 0x7fff)
				return FHashAlgorithm;

			if (__self.CryptoType != TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)
				if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_RSAENCRYPTION))
					return AlgDigestSHA1;
				else
					if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION))
						return AlgDigestMD2;
					else
						if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION))
							return AlgDigestMD5;
						else
							if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION))
								return AlgDigestSHA1;
							else
								if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION))
									return AlgDigestSHA224;
								else
									if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION))
										return AlgDigestSHA256;
									else
										if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION))
											return AlgDigestSHA384;
										else
											if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION))
												return AlgDigestSHA512;
											else
												return AlgUnknown;
			else
				if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_RSAPSS) || SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_RSAOAEP))
					if (FKeyMaterial != null)
						return SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
					else
						return AlgDigestSHA1;
				else
					return AlgUnknown;
		}

		/// <summary>
		/// An explicit HashFuncOID takes priority. Otherwise the OID is looked up from the hash
		/// that GetUsedHashFunction resolves, which is the hash SignInit uses.
		/// </summary>
		byte[] GetUsedHashFunctionOID()
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;
			if (SBUtils.__Global.BufferLength(FHashFuncOID) > 0) 
				return FHashFuncOID;
			else
				return SBUtils.__Global.GetOIDByHashAlgorithm(__self.GetUsedHashFunction());
		}

		/// <summary>
		/// Builds the DER DigestInfo that PKCS#1 signing encrypts: SEQUENCE { SEQUENCE { OID, NULL
		/// }, OCTET STRING hash }. Each length is one byte, so every part must stay under 128
		/// bytes. Example: a 5-byte OID and a 20-byte hash give 06 05 OID 05 00 (9 bytes), wrapped
		/// as 30 09 (11 bytes). Adding 04 14 hash (22 bytes) makes the outer header 30 21, for 35
		/// bytes in total.
		/// </summary>
		byte[] AddAlgorithmPrefix(byte[] Hash)
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;
			byte[] Result = __self.GetUsedHashFunctionOID();

			// Prepends the OBJECT IDENTIFIER tag and length to the OID content.
			Result = (byte[])(SBUtils.__Global.BytesOfString("\x06" + (char)SBUtils.__Global.BufferLength(Result)) + (SBUtils.TBufferTypeConst)Result);
			// Appends an ASN.1 NULL as the algorithm parameters.
			Result = (byte[])((SBUtils.TBufferTypeConst)Result + SBUtils.__Global.BytesOfString("\x05\x00"));
			// Wraps the OID and NULL into the AlgorithmIdentifier sequence.
			Result = (byte[])(SBUtils.__Global.BytesOfString("\x30" + (char)SBUtils.__Global.BufferLength(Result)) + (SBUtils.TBufferTypeConst)Result);
			// Appends the hash as an OCTET STRING after the AlgorithmIdentifier.
			Result = (byte[])((SBUtils.TBufferTypeConst)Result + SBUtils.__Global.BytesOfString("\x04" + (char)SBUtils.__Global.BufferLength(Hash)) + Hash);
			// Outer SEQUENCE around both parts; its length byte covers everything built so far.
			Result = (byte[])(SBUtils.__Global.BytesOfString("\x30" + (char)SBUtils.__Global.BufferLength(Result)) + (SBUtils.TBufferTypeConst)Result);
			return Result;
		}

		/// <summary>
		/// Reverse of AddAlgorithmPrefix for a recovered PKCS#1 block. The buffer must hold exactly
		/// one SEQUENCE containing an AlgorithmIdentifier SEQUENCE and an OCTET STRING. Returns the
		/// octet-string content, the digest. HashAlg receives the OID content, and HashPar receives
		/// the encoded parameters or is emptied. Any other shape throws "Bad signature formatting"
		/// after the parsed tree is freed.
		/// </summary>
		byte[] RemoveAlgorithmPrefix(byte[] Value, ref byte[] HashAlg, ref byte[] HashPar)
		{
			SBASN1Tree.TElASN1ConstrainedTag seq = null, ElementSeq;
			bool Res = false;
			int LTemp;
			byte[] Result = default(byte[]);

			seq = new SBASN1Tree.TElASN1ConstrainedTag();

			try
			{
				if (seq.LoadFromBuffer(Value, 0, SBUtils.__Global.BufferLength(Value)))
					if (seq.Count == 1 && seq.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
					{
						ElementSeq = (object)seq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
						if (ElementSeq.Count == 2 && ElementSeq.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true) && ElementSeq.GetField(1).CheckType(SBASN1Tree.__Global.SB_ASN1_OCTETSTRING, false))
						{
							Result = ((object)ElementSeq.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
							ElementSeq = (object)ElementSeq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
							// An AlgorithmIdentifier with one element has no parameters and one
							// with two has parameters; more than two elements is rejected.
							if (ElementSeq.Count <= 2 && ElementSeq.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_OBJECT, false))
							{
								HashAlg = ((object)ElementSeq.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
								if (ElementSeq.Count == 2)
								{
									// The first SaveToBuffer call starts from a zero length and
									// sets LTemp, which sizes HashPar before the second call
									// writes into it.
									LTemp = 0;
									ElementSeq.GetField(1).SaveToBuffer(ref HashPar, ref LTemp);
									SBUtils.__Global.SetLength(ref HashPar, LTemp);
									ElementSeq.GetField(1).SaveToBuffer(ref HashPar, ref LTemp);
									SBUtils.__Global.SetLength(ref HashPar, LTemp);
								}
								else
									SBUtils.__Global.SetLength(ref HashPar, 0);
								Res = true;
							}
						}
					}
			}
			finally
			{
				{
					// Releasing the tree in finally frees it whether parsing succeeds, fails or
					// throws.
					object __t1 = seq;
					SBUtils.__Global.FreeAndNil(ref __t1);
					seq = __t1 as SBASN1Tree.TElASN1ConstrainedTag;
				}
			}
			// Res is set only after every structural check passes, so a partly matching buffer
			// still fails here.
			if (!Res)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad signature formatting");
			return Result;
		}

		protected override bool GetSupportsEncryption()
		{
			return FSupportsEncryption;
		}

		protected override bool GetSupportsSigning()
		{
			return FSupportsSigning;
		}

		/// <summary>
		/// Only RSA public-key-algorithm material is accepted. It must be set before any Init call,
		/// since every operation reads FKeyMaterial directly.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			if (Material.Algorithm != AlgPublicKeyRSA)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			FKeyMaterial = Material;
		}

		/// <summary>
		/// Each call first re-enables both operations and then narrows them: PSS disables
		/// encryption and OAEP disables signing. It also replaces FOID, which drops any hash
		/// implied by the constructor's OID. Example: built with the SHA-256-with-RSA OID and then
		/// set to rsapktPKCS1, FOID becomes the plain RSA OID. The default hash then becomes SHA-1
		/// unless HashAlgorithm is set.
		/// </summary>
		protected void SetCryptoType(TSBBuiltInRSAPublicKeyCryptoType Value)
		{
			FCryptoType = Value;
			FSupportsEncryption = true;
			FSupportsSigning = true;
			if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)
			{
				FSupportsEncryption = false;
				FOID = (byte[])SBConstants.__Global.SB_OID_RSAPSS;
			}
			else
				if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP)
				{
					FSupportsSigning = false;
					FOID = (byte[])SBConstants.__Global.SB_OID_RSAOAEP;
				}
				else
					FOID = (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
		}

		/// <summary>
		/// Each Final method emits its single result through this override, which only forwards to
		/// the base implementation.
		/// </summary>
		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		/// <summary>
		/// Restores PKCS#1 defaults, with prefixing on and raw (non-hash) input. FCryptoType is
		/// assigned directly rather than through SetCryptoType, so FOID is left unchanged, and
		/// FHashAlgorithm is not touched. The constructors set both right after calling Reset.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			FSupportsEncryption = true;
			FSupportsSigning = true;
			FInputIsHash = false;
			FUseAlgorithmPrefix = true;
			FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
			FSaltSize = 0;
			FHashFuncOID = SBUtils.__Global.EmptyBuffer;
			FMGFAlgorithm = 0;
			FTrailerField = 0;
		}

		/// <summary>
		/// Always true, so in SignFinal only UseAlgorithmPrefix and the SSL3 type decide whether
		/// the DigestInfo is added.
		/// </summary>
		protected bool AlgorithmPrefixNeeded()
		{
			return true;
		}

		/// <summary>
		/// Clearing the fields is wrapped in try, so base.Dispose still runs if it throws. The byte
		/// arrays are dropped only on an explicit dispose.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!em)
			{
				try
				{
					if (Disposing)
					{
						FOID = null;
						FSpool = null;
						FSignature = null;
						FHashFuncOID = null;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Derives the type and support flags from the OID and keeps the OID as given in FOID. A
		/// hash-specific signature OID therefore later selects that hash in GetUsedHashFunction. An
		/// unknown OID throws, with the OID in text form in the message.
		/// </summary>
		public TElBuiltInRSAPublicKeyCrypto(byte[] OID) : base()
		{
			Reset();
			FHashAlgorithm = AlgUnknown;
			FOID = OID;
			if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSA) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION))
			{
				FSupportsSigning = true;
				FSupportsEncryption = true;
				FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
			} 
			else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS))
			{
				FSupportsSigning = true;
				FSupportsEncryption = false;
				FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS;
			} 
			else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP))
			{
				FSupportsSigning = false;
				FSupportsEncryption = true;
				FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP;
			} 
			else 
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
		}

		/// <summary>
		/// Leaves FOID empty and the type at PKCS#1. With an empty OID, GetUsedHashFunction returns
		/// AlgUnknown unless HashAlgorithm or CryptoType is set afterwards.
		/// </summary>
		public TElBuiltInRSAPublicKeyCrypto() : base()
		{
			Reset();
			FHashAlgorithm = AlgUnknown;
			FOID = SBUtils.__Global.EmptyBuffer;
		}

		/// <summary>
		/// Maps an integer id to an OID. PKCS#1 ids try the public-key OID table first and fall
		/// back to the signature OID table; PSS and OAEP use fixed OIDs. An id outside the switch
		/// leaves FOID empty, and the check after the switch turns that into an exception.
		/// </summary>
		public TElBuiltInRSAPublicKeyCrypto(int Alg) : base()
		{
			Reset();
			FHashAlgorithm = AlgUnknown;
			FOID = SBUtils.__Global.EmptyBuffer;
			switch (Alg)
			{
				case AlgSigRSA :
				case AlgSigMD2RSA :
				case AlgSigMD5RSA :
				case AlgSigSHA1RSA :
				case AlgSigSHA224RSA :
				case AlgSigSHA256RSA :
				case AlgSigSHA384RSA :
				case AlgSigSHA512RSA :
				{
					FSupportsSigning = true;
					FSupportsEncryption = true;
					FOID = SBUtils.__Global.GetOIDByPKAlgorithm(Alg);
					if (SBUtils.__Global.BufferLength(FOID) == 0)
						FOID = SBUtils.__Global.GetOIDBySigAlgorithm(Alg);
					FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
					break;
				}				
				case AlgSigRSAPSS :
				{
					FSupportsSigning = true;
					FSupportsEncryption = false;
					FOID = (byte[])SBConstants.__Global.SB_OID_RSAPSS;
					FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS;
					break;
				}				
				case AlgCntRSAOAEP :
				{
					FSupportsSigning = false;
					FSupportsEncryption = true;
					FOID = (byte[])SBConstants.__Global.SB_OID_RSAOAEP;
					FCryptoType = TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP;
					break;
				}				
			}
			if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", Alg));
		}

		/// <summary>
		/// Requires a private key. With FInputIsHash set, no hash object is created and SignUpdate
		/// collects the supplied digest instead. Otherwise a hash object for the resolved algorithm
		/// is created here, so HashAlgorithm and CryptoType take effect only if set before this
		/// call.
		/// </summary>
		public override void SignInit(bool Detached)
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;
			if (!FSupportsSigning)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			if (!FKeyMaterial.IsSecret)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			if (!FInputIsHash)
				FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(__self.GetUsedHashFunction(), (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
		}

		/// <summary>
		/// Must follow SignInit, which creates FHashFunction. Each call either appends to the spool
		/// or updates the running hash.
		/// </summary>
		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int L;
			if (!FSupportsSigning)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			if (FInputIsHash)
			{
				L = SBUtils.__Global.BufferLength(FSpool);
				SBUtils.__Global.SetLength(ref FSpool, L + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, L, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		/// <summary>
		/// Computes the signature once, guarded by FFinished, then copies FOutput to the caller. A
		/// null Buffer only reports the needed Size, and a second call with a large enough buffer
		/// copies the same result without signing again. Example: with a 256-byte result, Size 200
		/// throws "Buffer too small" and Size 300 is lowered to 256.
		/// </summary>
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;
			
			byte[] Input = default(byte[]);
			byte[] Sig = default(byte[]), KeyFormat;
			int KeyLen, HashAlg, Salt, Trailer, MGF, RetSig;
			byte[] Key = default(byte[]);
			if (!FSupportsSigning)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			try
			{
				if (!FFinished)
				{
					if (FInputIsHash)
					{
						// With a caller-supplied hash, the spooled bytes are signed exactly as
						// given.
						SBUtils.__Global.SetLength(ref Input, SBUtils.__Global.BufferLength(FSpool));
						SBUtils.__Global.Move(FSpool, 0, Input, 0, SBUtils.__Global.BufferLength(FSpool));
					}
					else
					{
						// The hash object is freed right after Finish; only the next SignInit
						// creates a new one.
						Input = FHashFunction.Finish();
						{
							object __t1 = FHashFunction;
							SBUtils.__Global.FreeAndNil(ref __t1);
							FHashFunction = __t1 as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
						}
					}
					// ExportSecret is called twice: the first call, starting from zero, sets
					// KeyLen, and the second fills the sized buffer. If KeyLen stays 0, the
					// branches below throw "Secret key not found".
					KeyLen = 0;
					FKeyMaterial.ExportSecret(ref Key, 0, ref KeyLen, null);
					SBUtils.__Global.SetLength(ref Key, KeyLen);
					FKeyMaterial.ExportSecret(ref Key, 0, ref KeyLen, null);
					if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)
					{
						// PSS signing accepts a key whose format property is PKCS#1 or PSS, with
						// PKCS#1 passed as the default.
						KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
						if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && 
							!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PSS))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
						RetSig = 0;
						if (KeyLen > 0)
						{
							// Each PSS parameter comes from its property when set and otherwise
							// from the key. The hash comes from the key's hash-algorithm property.
							// The salt comes from the key's salt size, with DefaultSignSaltSize as
							// fallback. Trailer and MGF come from their key properties.
							if (FHashAlgorithm != 0x7fff)
								HashAlg = FHashAlgorithm;
							else
								HashAlg = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
							if (FSaltSize == 0)
								Salt = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, DefaultSignSaltSize), 0);
							else
								Salt = FSaltSize;
							if (FTrailerField == 0)
								Trailer = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, null), 0);
							else
								Trailer = FTrailerField;
							if (FMGFAlgorithm == 0)
								MGF = SBUtils.__Global.GetAlgorithmByOID(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, SBUtils.__Global.EmptyBuffer), false);
							else
								MGF = FMGFAlgorithm;
							// Only trailer 1 with MGF1 is supported. Anything else throws with
							// both values in the message; for example, a trailer of 2 gives a
							// message starting "2/".
							if (Trailer != 1 || (MGF != AlgMGF1))
								throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported property value ({0})", Trailer + "/" + MGF));
							// The first call sizes the signature in RetSig, Sig is allocated, and
							// the second call produces it. Only the second call's result is
							// checked.
							SBRSA.__Global.SignPSS(Input, 0, SBUtils.__Global.BufferLength(Input), HashAlg, Salt, Key, 0, KeyLen, ref Sig, 0, ref RetSig);
							SBUtils.__Global.SetLength(ref Sig, RetSig);
							if (!SBRSA.__Global.SignPSS(Input, 0, SBUtils.__Global.BufferLength(Input), HashAlg, Salt, Key, 0, KeyLen, ref Sig, 0, ref RetSig))
								throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
						}
						else
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
						WriteToOutput(Sig, 0, RetSig);
					}
					else
					{
						KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
						// PKCS#1 and SSL3 signing need a key whose format compares equal to
						// PKCS#1.
						if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
						// SSL3 signs the input bytes unchanged. The other types prepend the
						// DigestInfo when UseAlgorithmPrefix is true, which a verifier with
						// prefixing on requires.
						if (__self.CryptoType != TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3)
							if (FUseAlgorithmPrefix && __self.AlgorithmPrefixNeeded())
								Input = __self.AddAlgorithmPrefix(Input);
						RetSig = 0;
						if (KeyLen > 0)
						{
							SBRSA.__Global.Sign(Input, Key, ref Sig, ref RetSig);
							SBUtils.__Global.SetLength(ref Sig, RetSig);
							if (!SBRSA.__Global.Sign(Input, Key, ref Sig, ref RetSig))
								throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
						}
						else
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
						WriteToOutput(Sig, 0, RetSig);
					}
					// Later calls skip the signing block and go straight to the copy-out below.
					FFinished = true;
				}
				// With stream output nothing is copied here, and Buffer and Size are left
				// untouched.
				if (!FOutputIsStream)
					if (Buffer == null)
						Size = SBUtils.__Global.BufferLength(FOutput);
					else
						if (Size >= SBUtils.__Global.BufferLength(FOutput))
						{
							Size = SBUtils.__Global.BufferLength(FOutput);
							SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
						}
						else
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
			}
			finally
			{
				// The local buffers, including the exported private key, are released in finally
				// on every path.
				Input = null;
				Sig = null;
				KeyFormat = null;
				Key = null;
			}
		}

		/// <summary>
		/// Encryption needs only the public key, so unlike DecryptInit no secret check is made. The
		/// spool is cleared so data from an earlier operation is not included.
		/// </summary>
		public override void EncryptInit()
		{
			if (!FSupportsEncryption)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		/// <summary>
		/// Input is only collected; nothing is encrypted until EncryptFinal. The total must
		/// therefore fit a single RSA block, as EstimateOutputSize checks.
		/// </summary>
		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int L;
			if (!FSupportsEncryption)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			L = SBUtils.__Global.BufferLength(FSpool);
			SBUtils.__Global.SetLength(ref FSpool, L + Size);
			SBUtils.__Global.Move(Buffer, Index, FSpool, L, Size);
		}

		/// <summary>
		/// Encrypts the whole spool in one RSA operation, using the public modulus and exponent
		/// read from the key. OAEP also reads the key's label and hash-algorithm properties; the
		/// hash id is held in MGF and passed to EncryptOAEP. PKCS#1 and SSL3 use plain RSA
		/// encryption. Both paths throw "Encryption failed" if the second call fails.
		/// </summary>
		public override void EncryptFinal()
		{
			byte[] Encrypted = default(byte[]), KeyFormat, OutEncrypted = default(byte[]);
			int OutEncryptedLen;
			byte[] Label, Modulus, Exponent;
			int MGF;
			if (!FSupportsEncryption)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			try
			{
				SBUtils.__Global.SetLength(ref OutEncrypted, 0);
				if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP)
				{
					KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
					if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && 
						!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_OAEP))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
					OutEncryptedLen = 0;
					OutEncrypted = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, SBUtils.__Global.EmptyBuffer);
					Label = OutEncrypted;
					MGF = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
					Modulus = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
					Exponent = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
					// Encrypted is still null on this first call, which only reports the output
					// length in OutEncryptedLen.
					SBRSA.__Global.EncryptOAEP(FSpool, 0, SBUtils.__Global.BufferLength(FSpool), Modulus, 0, SBUtils.__Global.BufferLength(Modulus), Exponent, 0, SBUtils.__Global.BufferLength(Exponent), Label, 0, SBUtils.__Global.BufferLength(Label), MGF, Encrypted, 0, ref OutEncryptedLen);
					SBUtils.__Global.SetLength(ref Encrypted, OutEncryptedLen);
					if (!SBRSA.__Global.EncryptOAEP(FSpool, 0, SBUtils.__Global.BufferLength(FSpool), Modulus, 0, SBUtils.__Global.BufferLength(Modulus), Exponent, 0, SBUtils.__Global.BufferLength(Exponent), Label, 0, SBUtils.__Global.BufferLength(Label), MGF, Encrypted, 0, ref OutEncryptedLen))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Encryption failed");
					WriteToOutput(Encrypted, 0, OutEncryptedLen);
				}
				else
				{
					KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
					if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
					Modulus = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
					Exponent = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
					OutEncryptedLen = 0;
					SBRSA.__Global.Encrypt(FSpool, Modulus, Exponent, ref Encrypted, ref OutEncryptedLen);
					SBUtils.__Global.SetLength(ref Encrypted, OutEncryptedLen);
					if (!SBRSA.__Global.Encrypt(FSpool, Modulus, Exponent, ref Encrypted, ref OutEncryptedLen))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Encryption failed");
					WriteToOutput(Encrypted, 0, OutEncryptedLen);
				}
			}
			finally
			{
				OutEncrypted = null;
				Encrypted = null;
				KeyFormat = null;
				Label = null;
				Modulus = null;
				Exponent = null;
			}
		}

		/// <summary>
		/// Decryption requires a private key, and the spool is reset for the new ciphertext.
		/// </summary>
		public override void DecryptInit()
		{
			if (!FSupportsEncryption)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			if (!FKeyMaterial.IsSecret)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
		}

		/// <summary>
		/// Ciphertext is only buffered here; decryption happens in DecryptFinal.
		/// </summary>
		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int L;
			if (!FSupportsEncryption)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			L = SBUtils.__Global.BufferLength(FSpool);
			SBUtils.__Global.SetLength(ref FSpool, L + Size);
			SBUtils.__Global.Move(Buffer, Index, FSpool, L, Size);
		}

		/// <summary>
		/// Decrypts the complete spooled ciphertext with the exported private key. OAEP takes the
		/// label and hash algorithm from the key properties; PKCS#1 and SSL3 use plain RSA
		/// decryption. Each path sizes the output with a first call, allocates it and throws
		/// "Decryption failed" if the second call fails. An empty private key throws "Secret key
		/// not found" before any RSA call.
		/// </summary>
		public override void DecryptFinal()
		{
			byte[] Encrypted = default(byte[]), TmpEncrypted = default(byte[]), KeyFormat, Out = default(byte[]);
			int OutLen, EncryptedLen, KeyLen;
			byte[] Key = default(byte[]), Label;
			int MGF;

			if (!FSupportsEncryption)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			try
			{
				SBUtils.__Global.SetLength(ref TmpEncrypted, SBUtils.__Global.BufferLength(FSpool));
				SBUtils.__Global.Move(FSpool, 0, TmpEncrypted, 0, SBUtils.__Global.BufferLength(FSpool));
				EncryptedLen = SBUtils.__Global.BufferLength(FSpool);
				KeyLen = 0;
				FKeyMaterial.ExportSecret(ref Key, 0, ref KeyLen, null);
				SBUtils.__Global.SetLength(ref Key, KeyLen);
				FKeyMaterial.ExportSecret(ref Key, 0, ref KeyLen, null);
				if (FCryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP)
				{
					KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
					if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && 
						!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_OAEP))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
					OutLen = 0;
					Label = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_STRLABEL, null);
					Encrypted = Label;
					if (KeyLen > 0)
					{
						MGF = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
						SBRSA.__Global.DecryptOAEP(TmpEncrypted, 0, EncryptedLen, Key, 0, KeyLen, Label, 0, SBUtils.__Global.BufferLength(Label), MGF, ref Out, 0, ref OutLen);
						SBUtils.__Global.SetLength(ref Out, OutLen);
						if (!SBRSA.__Global.DecryptOAEP(TmpEncrypted, 0, EncryptedLen, Key, 0, KeyLen, Label, 0, SBUtils.__Global.BufferLength(Label), MGF, ref Out, 0, ref OutLen))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Decryption failed");
					}
					else
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
					WriteToOutput(Out, 0, OutLen);
				}
				else
				{
					KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
					if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
					OutLen = 0;
					if (KeyLen > 0)
					{
						SBRSA.__Global.Decrypt(TmpEncrypted, Key, ref Out, ref OutLen);
						SBUtils.__Global.SetLength(ref Out, OutLen);
						if (!SBRSA.__Global.Decrypt(TmpEncrypted, Key, ref Out, ref OutLen))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Decryption failed");
					}
					else
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Secret key not found");
					WriteToOutput(Out, 0, OutLen);
				}
			}
			finally
			{
				Out = null;
				TmpEncrypted = null;
				Encrypted = null;
				KeyFormat = null;
				Key = null;
				Label = null;
			}
		}

		/// <summary>
		/// Processes the signature before any data arrives. For PKCS#1 and SSL3, the public-key
		/// operation recovers the signed block. With prefixing on, its DigestInfo is parsed to find
		/// the hash, which is stored in FHashAlgorithm if unset and must match it otherwise;
		/// FSignature then holds the recovered digest. For PSS the raw signature is kept and the
		/// hash comes from GetUsedHashFunctionOID.
		/// </summary>
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;
			int Alg;
			byte[] Decrypted = default(byte[]), OID = default(byte[]), TmpSign = default(byte[]), KeyFormat;
			byte[] HashPar = default(byte[]);
			int DecryptedLen;
			byte[] Modulus = default(byte[]), Exponent = default(byte[]);

			if (!FSupportsSigning)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			if (!FKeyMaterial.IsPublic)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			try
			{
				SBUtils.__Global.SetLength(ref TmpSign, SigSize);
				SBUtils.__Global.Move(Signature, Index, TmpSign, 0, SigSize);
				SBUtils.__Global.SetLength(ref FSpool, 0);
				KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
				switch (__self.CryptoType)
				{
					case TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1 :
					case TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3 :
					{
						if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
						SBUtils.__Global.SetLength(ref Decrypted, SigSize);
						SBUtils.__Global.Move(TmpSign, 0, Decrypted, 0, SigSize);
						DecryptedLen = 0;
						// The signature is copied into a fresh buffer, and Decrypted is reset to
						// null so the first Decrypt call only measures the output length.
						TmpSign = Decrypted;
						Decrypted = null;
						Modulus = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
						Exponent = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
						// Size query, allocation, then the real call, whose result decides between
						// a valid recovery and an invalid-signature error.
						SBRSA.__Global.Decrypt(TmpSign, Modulus, Exponent, ref Decrypted, ref DecryptedLen);
						SBUtils.__Global.SetLength(ref Decrypted, DecryptedLen);
						if (SBRSA.__Global.Decrypt(TmpSign, Modulus, Exponent, ref Decrypted, ref DecryptedLen))
						{
							SBUtils.__Global.SetLength(ref Decrypted, DecryptedLen);
							if (__self.CryptoType != TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3)
								if (__self.UseAlgorithmPrefix)
								{
									Decrypted = __self.RemoveAlgorithmPrefix(Decrypted, ref OID, ref HashPar);
									// The OID may be a plain hash OID or a hash-with-RSA signature
									// OID; the second lookup maps the latter to its hash. Example:
									// if FHashAlgorithm was set to SHA-256 and the DigestInfo
									// names SHA-1, the mismatch exception is thrown before any
									// data is hashed.
									Alg = SBUtils.__Global.GetHashAlgorithmByOID(OID);
									if (Alg == AlgUnknown)
									{
										Alg = SBUtils.__Global.GetSigAlgorithmByOID(OID);
										if (Alg != AlgUnknown)
											Alg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(Alg);
									}
									if (FHashAlgorithm == AlgUnknown)
										FHashAlgorithm = Alg;
									else
										if (FHashAlgorithm != Alg)
											throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Hash algorithm mismatch ({0})", Alg));
								}
								else
									OID = __self.GetUsedHashFunctionOID();
							// Stores the digest, or the whole recovered block when no prefix was
							// stripped, for VerifyFinal to compare.
							SBUtils.__Global.SetLength(ref FSignature, SBUtils.__Global.BufferLength(Decrypted));
							SBUtils.__Global.Move(Decrypted, 0, FSignature, 0, SBUtils.__Global.BufferLength(Decrypted));
						}
						else
						{
							// FSignature is emptied before throwing, so a VerifyFinal after this
							// failure returns 1.
							SBUtils.__Global.SetLength(ref FSignature, 0);
							throw new SBCryptoProv.EElCryptoProviderInvalidSignatureError("Invalid signature");
						}
						break;
					}
					case TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS :
					{
						if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && 
							!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PSS))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
						SBUtils.__Global.SetLength(ref FSignature, SigSize);
						SBUtils.__Global.Move(TmpSign, 0, FSignature, 0, SigSize);
						// PSS cannot be checked until the message hash is known, so the signature
						// is stored unchanged for VerifyPSS.
						OID = __self.GetUsedHashFunctionOID();
						break;
					}
					default :
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Encryption type");
				}
				// The hash object uses the OID found above, so data passed to VerifyUpdate is
				// hashed with the algorithm the signature names.
				if (!FInputIsHash)
					FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(OID, (SBCryptoProv.TElCPParameters)null, (SBCryptoProv.TElCustomCryptoKey)null);
			}
			finally
			{
				Decrypted = null;
				OID = null;
				TmpSign = null;
				KeyFormat = null;
				HashPar = null;
				Modulus = null;
				Exponent = null;
			}
		}

		/// <summary>
		/// Must follow VerifyInit. Data is appended to the spool when the caller supplies the hash;
		/// otherwise it is fed to the hash object VerifyInit created.
		/// </summary>
		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int L;
			if (FInputIsHash)
			{
				L = SBUtils.__Global.BufferLength(FSpool);
				SBUtils.__Global.SetLength(ref FSpool, L + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, L, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		/// <summary>
		/// Returns 0 when the signature is valid and 1 when it is not; configuration problems throw
		/// instead. PKCS#1 and SSL3 compare the computed digest byte for byte with the one
		/// recovered in VerifyInit. PSS runs VerifyPSS with the public key over the digest and the
		/// stored raw signature.
		/// </summary>
		public override int VerifyFinal()
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;
			
			byte[] Input = default(byte[]), KeyFormat;
			int HashAlg, Salt;
			byte[] Modulus, Exponent;
			int MGF, Trailer;
			byte[] Dummy;
			if (!FSupportsSigning)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
			try
			{
				if (FInputIsHash)
				{
					SBUtils.__Global.SetLength(ref Input, SBUtils.__Global.BufferLength(FSpool));
					SBUtils.__Global.Move(FSpool, 0, Input, 0, SBUtils.__Global.BufferLength(FSpool));
				}
				else
				{
					Input = FHashFunction.Finish();
					{
						object __t1 = FHashFunction;
						SBUtils.__Global.FreeAndNil(ref __t1);
						FHashFunction = __t1 as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
					}
				}
				KeyFormat = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1);
				switch (__self.CryptoType)
				{
					case TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1 :
					case TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3 :
					{
						if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
						// An empty FSignature never matches, and digests of different lengths are
						// rejected before their bytes are compared.
						if (SBUtils.__Global.BufferLength(FSignature) > 0 && (SBUtils.__Global.BufferLength(Input) == SBUtils.__Global.BufferLength(FSignature)) && 
							SBUtils.__Global.CompareMem(Input, 0, FSignature, 0, SBUtils.__Global.BufferLength(Input)))
							return 0;
						else
							return 1;
					}
					case TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS :
					{
						if (!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1) && 
							!SBUtils.__Global.CompareContent(KeyFormat, __Global.SB_KEYPROP_RSA_KEYFORMAT_PSS))
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid key material type");
						// The hash comes from HashAlgorithm when set, otherwise from the key's
						// hash-algorithm property. The salt comes from SaltSize or the key, with
						// DefaultVerifySaltSize when the key has none.
						if (__self.HashAlgorithm == AlgUnknown)
							HashAlg = SBUtils.__Global.GetHashAlgorithmByOID(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer));
						else
							HashAlg = __self.HashAlgorithm;
						if (FSaltSize == 0)
							Salt = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_SALT_SIZE, DefaultVerifySaltSize), 0);
						else
							Salt = FSaltSize;
						// An absent MGF property defaults to MGF1 here, and an absent trailer
						// below defaults to 1. Signing instead passes the key's values straight to
						// the check.
						if (FMGFAlgorithm == 0)
						{
							Dummy = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_MGF_ALGORITHM, SBUtils.__Global.EmptyBuffer);
							if (SBUtils.__Global.BufferLength(Dummy) > 0)
								MGF = SBUtils.__Global.GetAlgorithmByOID(Dummy, false);
							else
								MGF = AlgMGF1;
						}
						else
							MGF = FMGFAlgorithm;
						if (FTrailerField == 0)
						{
							Dummy = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_TRAILER_FIELD, null);
							if (SBUtils.__Global.BufferLength(Dummy) > 0)
								Trailer = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Dummy, 0);
							else
								Trailer = 1;
						}
						else
							Trailer = FTrailerField;
						if (Trailer != 1 || (MGF != AlgMGF1))
						{
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported property value ({0})", Trailer + "/" + MGF));
						}
						Modulus = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
						Exponent = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, SBUtils.__Global.EmptyBuffer);
						// VerifyPSS receives the digest computed from the data, together with the
						// modulus and exponent read from the key.
						if (SBRSA.__Global.VerifyPSS(Input, 0, SBUtils.__Global.BufferLength(Input), HashAlg, Salt, Modulus, 0, SBUtils.__Global.BufferLength(Modulus), Exponent, 0, SBUtils.__Global.BufferLength(Exponent), FSignature, 0, SBUtils.__Global.BufferLength(FSignature)))
							return 0;
						else
							return 1;
					}
					default :
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", ""));
				}
			}
			finally
			{
				Input = null;
				KeyFormat = null;
				Modulus = null;
				Exponent = null;
				Dummy = null;
			}
		}

		/// <summary>
		/// Checks that the operation fits one RSA block and returns the modulus length in bytes as
		/// the estimate for every allowed operation. Signing and verifying with PKCS#1 or PSS throw
		/// "Only detached signing supported". Encrypt or decrypt input longer than the modulus
		/// throws. Signing a supplied hash allows at most the modulus length minus 11, the PKCS#1
		/// v1.5 padding overhead. Example: a 256-byte modulus allows a 245-byte hash and returns
		/// 256.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			TElBuiltInRSAPublicKeyCrypto __self = this;
			int Len;
			byte[] Modulus;
			if ((Operation == TSBBuiltInPublicKeyOperation.pkoSign || Operation == TSBBuiltInPublicKeyOperation.pkoVerify) && 
				((__self.CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1) || (__self.CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Only detached signing supported");
			// InSize is narrowed to int before the length checks.
			Len = (int)InSize;
			Modulus = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, SBUtils.__Global.EmptyBuffer);
			if ((Operation == TSBBuiltInPublicKeyOperation.pkoEncrypt || Operation == TSBBuiltInPublicKeyOperation.pkoDecrypt) && 
				(Len > SBUtils.__Global.BufferLength(Modulus)))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Input too long");
			if ((Operation == TSBBuiltInPublicKeyOperation.pkoSign) && __self.InputIsHash && 
				(Len > (SBUtils.__Global.BufferLength(Modulus) - 11)))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Input too long");
			return (int)SBUtils.__Global.BufferLength(Modulus);
		}

		/// <summary>
		/// Returns the shared singleton, through which callers can create or query this class.
		/// </summary>
		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		#endregion
		#endregion
	}
}
