/*
 * Wraps a provider-created RSA key (FKey) and moves it to and from several encodings: raw provider
 * blobs, PEM, PKCS#8 with PSS or OAEP parameters, and XML RSAKeyValue documents. Key-level
 * settings such as hash algorithm, salt size, MGF, trailer and label live as properties inside
 * FKey, while the PEM flag, passphrase, key format and store format are fields of this object. The
 * load methods reset those fields first and then set them from what the input turns out to be, so
 * a later SaveSecret writes back in the same store format and key format. Most export paths use a
 * two-pass pattern: call once to learn the required length, resize, then call again to fill the
 * buffer. The property setters ignore writes while the base object is busy.
 */
using System;
using System.Runtime.InteropServices;
using SBPKCS8;
using SBX509;
using SBMath;
using SBASN1;
using SBASN1Tree;
using SBUtils;
using SBCryptoProv;
using SBConstants;
using SBPKIBlackbox;
using SBX520Common;
using SBAlgorithmIdentifier;
using SBCustomCrypto;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBConstants.__Global;
using static SBMath.__Global;
using static SBASN1.__Global;

namespace SBPublicKeyCrypto
{
	public partial class TElRSAKeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// rsaPKCS1, rsaPSS or rsaOAEP; chooses the key algorithm OID and parameters that
		/// SaveSecret writes into PKCS#8.
		/// </summary>
		protected internal TSBRSAKeyFormat FKeyFormat;
		/// <summary>
		/// Used both for PEM encryption and decryption and for PKCS#8 encryption and decryption;
		/// Reset leaves it untouched, so it survives reloads.
		/// </summary>
		protected internal string FPassphrase;
		protected internal bool FPEMEncode;
		/// <summary>
		/// Restores the per-load defaults: no PEM, PKCS#1 format and raw store format. Called at
		/// the start of every load and in both constructors.
		/// </summary>
		protected internal void Reset()
		{
			FPEMEncode = false;
			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}
		/// <summary>
		/// Hands the working thread's progress handler to key generation when a background thread
		/// is running; a synchronous generate passes no callback.
		/// </summary>
		protected internal override void InternalGenerate(int Bits)
		{
			SBUtils.TSBProgressFunc ProgressFunc;
      if (FWorkingThread != null) 
        ProgressFunc = new SBUtils.TSBProgressFunc((FWorkingThread as TElPublicKeyMaterialWorkingThread).ProgressHandler);
      else
        ProgressFunc = null;
			FKey.Generate(Bits, null, ProgressFunc, null);
		}
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		/// <summary>
		/// GetM, GetE and GetD return the raw modulus, public exponent and private exponent bytes
		/// as key properties of FKey.
		/// </summary>
		protected internal byte[] GetM()
		{
			return FKey.GetKeyProp(SB_KEYPROP_RSA_M, null);
		}
		protected internal byte[] GetE()
		{
			return FKey.GetKeyProp(SB_KEYPROP_RSA_E, null);
		}
		protected internal byte[] GetD()
		{
			return FKey.GetKeyProp(SB_KEYPROP_RSA_D, null);
		}
		protected override bool GetValid()
		{
			return FKey.IsValid;
		}
		protected override int GetBits()
		{
			return FKey.Bits;
		}
		/// <summary>
		/// Each Set* below silently ignores the new value while FBusy is set, so a write during a
		/// background operation is lost without an error.
		/// </summary>
		protected internal void SetPassphrase(string Value)
		{
			if (FBusy)
				return;
			FPassphrase = Value;
		}
		protected internal void SetPEMEncode(bool Value)
		{
			if (FBusy)
				return;
			FPEMEncode = Value;
		}
		protected internal void SetStrLabel(string Value)
		{
			if (FBusy)
				return;
			FKey.SetKeyProp(SB_KEYPROP_STRLABEL, BytesOfString(Value));
		}
		protected internal void SetSaltSize(int Value)
		{
			if (FBusy)
				return;
			FKey.SetKeyProp(SB_KEYPROP_SALT_SIZE, GetBufferFromInteger(Value));
		}
		/// <summary>
		/// MGF and hash algorithm are stored as OIDs inside FKey, and the getters map them back to
		/// algorithm constants.
		/// </summary>
		protected internal void SetMGFAlgorithm(int Value)
		{
			if (FBusy)
				return;
			FKey.SetKeyProp(SB_KEYPROP_MGF_ALGORITHM, GetOIDByAlgorithm(Value));
		}
		protected internal void SetTrailerField(int Value)
		{
			if (FBusy)
				return;
			FKey.SetKeyProp(SB_KEYPROP_TRAILER_FIELD, GetBufferFromInteger(Value));
		}
		protected internal void SetHashAlgorithm(int Value)
		{
			if (FBusy)
				return;
			FKey.SetKeyProp(SB_KEYPROP_HASH_ALGORITHM, GetOIDByHashAlgorithm(Value));
		}
		protected internal void SetRawPublicKey(bool Value)
		{
			if (FBusy)
				return;
			FKey.SetKeyProp(SB_KEYPROP_RSA_RAWKEY, GetBufferFromBool(Value));
		}
		protected internal string GetStrLabel()
		{
			return StringOfBytes(FKey.GetKeyProp(SB_KEYPROP_STRLABEL, null));
		}
		/// <summary>
		/// Integer properties read back as 0 when the key property is missing.
		/// </summary>
		protected internal int GetSaltSize()
		{
			return GetIntegerPropFromBuffer(FKey.GetKeyProp(SB_KEYPROP_SALT_SIZE, null), 0);
		}
		protected internal int GetMGFAlgorithm()
		{
			return GetAlgorithmByOID(FKey.GetKeyProp(SB_KEYPROP_MGF_ALGORITHM, null), false);
		}
		protected internal int GetTrailerField()
		{
			return GetIntegerPropFromBuffer(FKey.GetKeyProp(SB_KEYPROP_TRAILER_FIELD, null), 0);
		}
		protected internal int GetHashAlgorithm()
		{
			return GetHashAlgorithmByOID(FKey.GetKeyProp(SB_KEYPROP_HASH_ALGORITHM, null));
		}
		protected internal bool GetRawPublicKey()
		{
			return GetBoolFromBuffer(FKey.GetKeyProp(SB_KEYPROP_RSA_RAWKEY, null), false);
		}
    /// <summary>
    /// Both constructors create the provider key with fixed creation arguments; they start with an
    /// empty passphrase, PKCS#1 format and raw store format.
    /// </summary>
    public TElRSAKeyMaterial(TElCustomCryptoProvider Prov) : base(Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29697, 0, null);
			FPassphrase = "";
			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}
		public TElRSAKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			Reset();
			FKey = FProvider.CreateKey(29697, 0, null);
			FPassphrase = "";
			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
		}

    /// <summary>
    /// Order matters: the current key is released through the current provider before FProvider is
    /// replaced by the source's provider. The new key is cloned by the provider that owns the
    /// source key. Any non-RSA source throws.
    /// </summary>
    public override void Assign(TElKeyMaterial Source)
		{
      if (! (Source is TElRSAKeyMaterial)) 
				throw new EElPublicKeyCryptoError("Invalid key material type");
			FPassphrase = (Source as TElRSAKeyMaterial).FPassphrase;
			FPEMEncode = (Source as TElRSAKeyMaterial).FPEMEncode;
			FKeyFormat = (Source as TElRSAKeyMaterial).FKeyFormat;
			FStoreFormat = (Source as TElRSAKeyMaterial).FStoreFormat;
			FProvider.ReleaseKey(ref FKey);
			FKey = (Source as TElRSAKeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElRSAKeyMaterial).FKey);
			FProvider = (Source as TElRSAKeyMaterial).FProvider;
			FProviderManager = (Source as TElRSAKeyMaterial).FProviderManager;
		}
    /// <summary>
    /// Maps the identifier's class to a key format and copies its parameters through the property
    /// setters, so those parameters are dropped while busy; KeyFormat itself has no busy guard.
    /// </summary>
    public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
    {
      if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
        KeyFormat = TSBRSAKeyFormat.rsaPKCS1;
      else if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
      {
        KeyFormat = TSBRSAKeyFormat.rsaPSS;
        HashAlgorithm = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).HashAlgorithm;
        MGFAlgorithm = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).MGF;
        SaltSize = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).SaltSize;
        TrailerField = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).TrailerField;
      }
      else if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
      {
        KeyFormat = TSBRSAKeyFormat.rsaOAEP;
        HashAlgorithm = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).HashAlgorithm;
        MGFAlgorithm = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).MGF;
        StrLabel = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).StrLabel;
      }
      else
        throw new EElPublicKeyCryptoError("Invalid key parameters");
    }

    /// <summary>
    /// A plain RSA identifier carries no parameters and is left unchanged; for PSS and OAEP the MGF
    /// hash is set equal to the message hash.
    /// </summary>
    public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
    {
      if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
        return;
      else if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
      {
        (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).HashAlgorithm = HashAlgorithm;
        (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).MGF = MGFAlgorithm;
        (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).MGFHashAlgorithm = HashAlgorithm;
        (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).SaltSize = SaltSize;
        (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).TrailerField = TrailerField;
      }
      else if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
      {
        (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).HashAlgorithm = HashAlgorithm;
        (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).MGF = MGFAlgorithm;
        (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).MGFHashAlgorithm = HashAlgorithm;
        (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).StrLabel = StrLabel;
      }
      else
        throw new EElPublicKeyCryptoError("Invalid key parameters");
    }

    /// <summary>
    /// PEM input is decoded twice, first to learn the payload size and then into a buffer of that
    /// size, with the passphrase applied; non-PEM input is imported as is after copying the slice.
    /// </summary>
    public override void LoadPublic(byte[] Buffer, int Start, int Size)
		{
			byte[] Blob = null;
			byte[] Blob2 = null;
			int BlobSize = 0;
			string Header = null;
			int v = 0;
			Reset();

			if (IsPEM(Buffer, Start, Size))
			{
				BlobSize = 0;
				SetLength(ref Blob2, Size);
				Move(Buffer, Start, Blob2, 0, Size);
				SBPEM.__Global.Decode(Blob2, ref Blob, FPassphrase, ref BlobSize, ref Header);
				SetLength(ref Blob, BlobSize);
				v = SBPEM.__Global.Decode(Blob2, ref Blob, FPassphrase, ref BlobSize, ref Header);
				if (v != 0)
					throw new EElPublicKeyCryptoError("Invalid PEM data");
			}
			else
			{
				SetLength(ref Blob, Size);
				Move(Buffer, Start, Blob, 0, Size);
				BlobSize = Size;
			}

			FKey.ImportPublic(Blob, 0, BlobSize, null);
		}
		/// <summary>
		/// Builds a public-key blob from the modulus and exponent slices in two passes (size, then
		/// fill) and feeds it through the buffer overload above.
		/// </summary>
		public void LoadPublic(byte[] Modulus, int ModulusStartIndex, int ModulusSize, byte[] Exponent, int ExponentStartIndex, int ExponentSize)
		{
			int v = 0;
			byte[] Blob = null;
			SBRSA.__Global.EncodePublicKey(CloneBuffer(Modulus, ModulusStartIndex, ModulusSize), CloneBuffer(Exponent, ExponentStartIndex, ExponentSize), SB_OID_RSAENCRYPTION, ref Blob, ref v, false);
			SetLength(ref Blob, v);

			SBRSA.__Global.EncodePublicKey(CloneBuffer(Modulus, ModulusStartIndex, ModulusSize), CloneBuffer(Exponent, ExponentStartIndex, ExponentSize), SB_OID_RSAENCRYPTION, ref Blob, ref v, false);
			LoadPublic(Blob, 0, v);
		}
		/// <summary>
		/// Accepts PEM or binary input. It tries PKCS#8 first: on success it imports the inner key,
		/// applies PSS or OAEP parameters and marks the store format PKCS#8. Otherwise the decoded
		/// bytes are imported directly as a raw secret key.
		/// </summary>
		public override void LoadSecret(byte[] Buffer, int Start, int Size)
		{
			int BlobSize = 0;
			byte[] Blob2 = null;
			byte[] Blob = null;
			string Header = null;
			int v = 0;
			TElPKCS8PrivateKey P8K = null;
			int AlgorithmType = 0;
			int HashAlgorithm = 0;
			int HashAlgorithm2 = 0;
			int MGFAlgorithm = 0;
			int MaskHashAlgorithm = 0;
			int SaltSize = 0;
			string StrLabel = null;

			Reset();

			FKeyFormat = TSBRSAKeyFormat.rsaPKCS1;
			FStoreFormat = TSBKeyStoreFormat.ksfRaw;
			if (IsPEM(Buffer, Start, Size))
			{
				BlobSize = 0;
				SetLength(ref Blob2, Size);
				Move(Buffer, Start, Blob2, 0, Size);
				SBPEM.__Global.Decode(Blob2, ref Blob, FPassphrase, ref BlobSize, ref Header);
        SetLength(ref Blob, BlobSize);
        v = SBPEM.__Global.Decode(Blob2, ref Blob, FPassphrase, ref BlobSize, ref Header);
				// One Decode status code is reported as a passphrase error and any other nonzero
				// status as bad PEM.
				if (v == 7426)
					throw new EElPublicKeyCryptoError("Invalid passphrase");
				else if (v != 0)
					throw new EElPublicKeyCryptoError("Invalid PEM data");
			}
			else
			{
				SetLength(ref Blob, Size);
				Move(Buffer, Start, Blob, 0, Size);
				BlobSize = Size;
			}
			P8K = new TElPKCS8PrivateKey();
			try
			{
				// A zero result means the buffer was valid PKCS#8; the wrapped key algorithm must
				// then be one of the three accepted algorithm types or the load throws.
				v = P8K.LoadFromBuffer(Blob, 0, BlobSize, FPassphrase);
				if (v == 0)
				{
          AlgorithmType = GetPKAlgorithmByOID(P8K.KeyAlgorithm);
          if ((AlgorithmType != 0) && (AlgorithmType != 11) && (AlgorithmType != 12))
						throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
					BlobSize = P8K.KeyMaterial==null ? 0 : P8K.KeyMaterial.Length;
					SetLength(ref Blob, BlobSize);
					Move(P8K.KeyMaterial, 0, Blob, 0, BlobSize);
					FKey.ImportSecret(Blob, 0, BlobSize, null);
					if (AlgorithmType == 11)
					{
						// Type 11 is treated as PSS. The read result is ignored, and only salt
						// size and hash algorithm are kept; the MGF, mask hash and trailer go into
						// locals that are discarded.
						TElRSAKeyMaterial.ReadPSSParams(P8K.KeyAlgorithmParams, 0, P8K.KeyAlgorithmParams==null ? 0 : P8K.KeyAlgorithmParams.Length, ref HashAlgorithm, ref SaltSize, ref MGFAlgorithm, ref MaskHashAlgorithm, ref HashAlgorithm2);
						this.SaltSize = SaltSize;
						this.HashAlgorithm = HashAlgorithm;
						FKeyFormat = TSBRSAKeyFormat.rsaPSS;
					}
					else if (AlgorithmType == 12)
					{
						// Type 12 is treated as OAEP; the label and hash are kept, and the mask
						// hash is discarded.
						TElRSAKeyMaterial.ReadOAEPParams(P8K.KeyAlgorithmParams, 0, P8K.KeyAlgorithmParams==null ? 0 : P8K.KeyAlgorithmParams.Length, ref HashAlgorithm, ref MaskHashAlgorithm, ref StrLabel);
						this.StrLabel = StrLabel;
						this.HashAlgorithm = HashAlgorithm;
						FKeyFormat = TSBRSAKeyFormat.rsaOAEP;
					}
					FStoreFormat = TSBKeyStoreFormat.ksfPKCS8;
					return;
				}
				else if (v == 8964)
					throw new EElPublicKeyCryptoError("Invalid passphrase");
			}
			finally
			{
				// The PKCS#8 object is freed on every path, including the early return and the
				// exceptions.
				object o = P8K;
        FreeAndNil(ref o);
				P8K = o as TElPKCS8PrivateKey;
			}

			FKey.ImportSecret(Blob, 0, BlobSize, null);
		}
		/// <summary>
		/// Size is in/out. With Size 0 only the required length is reported and nothing is written.
		/// A nonzero Size that is too small throws. Otherwise the key is copied at Start and Size
		/// becomes the written length. For example, a PEM form needing 450 bytes yields Size 450 on
		/// a 0 query, and succeeds when Size is 500.
		/// </summary>
		public override void SavePublic(ref byte[] Buffer, int Start, ref int Size)
		{
			TElRSAKeyMaterial o = this;
			byte[] Blob = null;
			byte[] b = null;
			int v = 0;
			// Two-pass export: the first call reports the blob length in v, the second fills the
			// resized buffer.
			FKey.ExportPublic(ref Blob, 0, ref v, null);
			SetLength(ref Blob, v);
			FKey.ExportPublic(ref Blob, 0, ref v, null);
			SetLength(ref Blob, v);
			if (o.PEMEncode)
			{
				v = 0;
				// This Encode call only measures the PEM output length into v; b is sized to the
				// caller's Size before the real encode.
				SBPEM.__Global.Encode(Blob, ref b, ref v, "PUBLIC KEY", false, "");
				if (v <= Size)
				{
					SetLength(ref b, Size);
					if (SBPEM.__Global.Encode(Blob, ref b, ref Size, "PUBLIC KEY", false, ""))
						Move(b, 0, Buffer, Start, Size);
					else
						throw new EElPublicKeyCryptoError("PEM write error");
				}
				else if (Size == 0)
					Size = v;
				else
					throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			else if (Size == 0)
				Size = Blob == null ? 0 : Blob.Length;
			else
			{
        if (Size < (Blob == null ? 0 : Blob.Length))
					throw new EElPublicKeyCryptoError("Output buffer is too small");
				Size = Blob == null ? 0 : Blob.Length;
				Move(Blob, 0, Buffer, Start, Size);
			}
		}
		/// <summary>
		/// Follows the same Size protocol as SavePublic. When the key was loaded as PKCS#8 (or the
		/// store format is set to PKCS#8) the raw secret is first wrapped in PKCS#8, with the
		/// algorithm OID and parameters taken from FKeyFormat and encrypted with the passphrase.
		/// </summary>
		public override void SaveSecret(ref byte[] Buffer, int Start, ref int Size)
		{
			TElRSAKeyMaterial o = this;
			byte[] Blob = null;
			byte[] b = null;
			TElPKCS8PrivateKey P8K = null;
      int v = 0;
			bool en = false;
			FKey.ExportSecret(ref Blob, 0, ref v, null);
			SetLength(ref Blob, v);
			FKey.ExportSecret(ref Blob, 0, ref v, null);
			SetLength(ref Blob, v);
			if (FStoreFormat == TSBKeyStoreFormat.ksfPKCS8)
			{
				P8K = new TElPKCS8PrivateKey();
				P8K.UseNewFeatures = true;
				P8K.SymmetricAlgorithm = 28675;
				P8K.KeyMaterial = Blob;
				if (FKeyFormat == TSBRSAKeyFormat.rsaOAEP)
				{
					P8K.KeyAlgorithm = SB_OID_RSAOAEP.Data;
					// OAEP parameters reuse the message hash as the MGF hash; PSS is always
					// written with MGF 513 and trailer 1.
					P8K.KeyAlgorithmParams = WriteOAEPParams(o.HashAlgorithm, o.HashAlgorithm, o.StrLabel);
				}
        else if (FKeyFormat == TSBRSAKeyFormat.rsaPSS)
				{
					P8K.KeyAlgorithm = SB_OID_RSAPSS.Data;
          P8K.KeyAlgorithmParams = WritePSSParams(o.HashAlgorithm, o.SaltSize, 513, 1);
				}
				else
				{
					P8K.KeyAlgorithm = SB_OID_RSAENCRYPTION.Data;
					P8K.KeyAlgorithmParams = WriteNULL();
				}
				v = 0;
				// Size query, resize, then the real PKCS#8 save, which overwrites Blob with the
				// wrapped form.
				P8K.SaveToBuffer(Blob, 0, ref v, FPassphrase, false);
				SetLength(ref Blob, v);
				P8K.SaveToBuffer(Blob, 0, ref v, FPassphrase, false);
        SetLength(ref Blob, v);
			}
			if (o.PEMEncode)
			{
				v = 0;
				// The PEM block is encrypted only when a non-empty passphrase is set; the same PEM
				// label is used whether Blob is raw or PKCS#8.
				en = FPassphrase != null && FPassphrase.Length > 0;
				SBPEM.__Global.Encode(Blob, ref b, ref v, "RSA PRIVATE KEY", en, FPassphrase);
				if (v <= Size)
				{
					SetLength(ref b, Size);
					if (SBPEM.__Global.Encode(Blob, ref b, ref Size, "RSA PRIVATE KEY", en, FPassphrase))
						Move(b, 0, Buffer, Start, Size);
					else
						throw new EElPublicKeyCryptoError("PEM write error");
				}
				else if (Size == 0)
					Size = v;
				else
					throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
			else if (Size == 0)
				Size = Blob == null ? 0 : Blob.Length;
			else
			{
				if (Size < (Blob == null ? 0 : Blob.Length))
					throw new EElPublicKeyCryptoError("Output buffer is too small");
				Size = Blob == null ? 0 : Blob.Length;
				Move(Blob, 0, Buffer, Start, Size);
			}
		}
		/// <summary>
		/// Clears the key and then chooses the richest encoding the present elements allow: all
		/// eight CRT values, a P/Q-based derivation, modulus, exponent and D only, or public only.
		/// Entries 0 and 1 are mandatory in every case.
		/// </summary>
		public override void LoadFromXML(string Str)
		{
			TElRSAKeyMaterial o = this;
			byte[][] Names = null;
			byte[] Blob = null;
			int v = 0;
			o.Clear();
			Names = __Global.ParseXmlString(Str, "RSAKeyValue", __Global.xmlRSAParamNames);
			if (Names == null || Names.Length != 8 || Names[0] == null || Names[0].Length == 0 || Names[1] == null || Names[1].Length == 0)
				throw new EElPublicKeyCryptoError("Invalid XML string");
			v = 0;
			// Any of entries 5–7 present selects the full eight-component encoder.
			if ((Names[5] != null && Names[5].Length > 0) || (Names[6] != null && Names[6].Length > 0) || (Names[7] != null && Names[7].Length > 0))
			{
				SBRSA.__Global.EncodePrivateKey(Names[0], Names[1], Names[2], Names[3], Names[4], Names[5], Names[6], Names[7], ref Blob, ref v);
				SetLength(ref Blob, v);
				if (SBRSA.__Global.EncodePrivateKey(Names[0], Names[1], Names[2], Names[3], Names[4], Names[5], Names[6], Names[7], ref Blob, ref v))
					FKey.ImportSecret(Blob, 0, v, null);
				else
					throw new EElPublicKeyCryptoError("Invalid secret key");
			}
			else if ((Names[3] != null && Names[3].Length > 0) || (Names[4] != null && Names[4].Length > 0))
			{
				// When only entries 3 or 4 are present, this class's own overload derives the
				// missing CRT values. The first call starts with v = 0 to learn the length, and
				// the second fills the resized Blob.
				o.EncodePrivateKey(Names[0], 0, Names[0].Length, Names[1], 0, Names[1].Length, Names[2], 0, Names[2] == null ? 0 : Names[2].Length, Names[3], 0, Names[3] == null ? 0 : Names[3].Length, Names[4], 0, Names[4] == null ? 0 : Names[4].Length, ref Blob, 0, ref v);
				SetLength(ref Blob, v);
				if (o.EncodePrivateKey(Names[0], 0, Names[0].Length, Names[1], 0, Names[1].Length, Names[2], 0, Names[2] == null ? 0 : Names[2].Length, Names[3], 0, Names[3] == null ? 0 : Names[3].Length, Names[4], 0, Names[4] == null ? 0 : Names[4].Length, ref Blob, 0, ref v))
					FKey.ImportSecret(Blob, 0, v, null);
				else
					throw new EElPublicKeyCryptoError("Invalid secret key");
			}
			else if (Names[2] != null && Names[2].Length > 0)
			{
				SBRSA.__Global.EncodePrivateKey(Names[0], Names[1], Names[2], ref Blob, ref v);
				SetLength(ref Blob, v);
				if (SBRSA.__Global.EncodePrivateKey(Names[0], Names[1], Names[2], ref Blob, ref v))
					FKey.ImportSecret(Blob, 0, v, null);
				else
					throw new EElPublicKeyCryptoError("Invalid secret key");
			}
			else
			{
				SBRSA.__Global.EncodePublicKey(Names[0], Names[1], SB_OID_RSAENCRYPTION, ref Blob, ref v, false);
				SetLength(ref Blob, v);
				if (SBRSA.__Global.EncodePublicKey(Names[0], Names[1], SB_OID_RSAENCRYPTION, ref Blob, ref v, false))
					FKey.ImportPublic(Blob, 0, v, null);
				else
					throw new EElPublicKeyCryptoError("Invalid public key");
			}
		}
    /// <summary>
    /// Writes base64 values into an RSAKeyValue XML string. The full private form is used when the
    /// secret blob decodes into all eight parts, a modulus/exponent/D form when decoding fails, and
    /// a modulus/exponent form when only public output is wanted. With no key present the result is
    /// an empty string.
    /// </summary>
    public override string SaveToXML([DefaultParameterValue(false)] bool IncludePrivateKey)
		{
			TElRSAKeyMaterial o = this;
			string Result = "";
			byte[] Modulus = null;
			byte[] Exponent = null;
			byte[] D = null;
			byte[] P = null;
			byte[] Q = null;
			byte[] DP = null;
			byte[] DQ = null;
			byte[] Inverse = null;
			byte[] Blob = null;
			int m = 0;
			int e = 0;
			int de = 0;
			int p = 0;
			int q = 0;
			int dp = 0;
			int dq = 0;
			int i = 0;

			if (IncludePrivateKey && o.SecretKey)
			{
				m = 0;
				FKey.ExportSecret(ref Blob, 0, ref m, null);
				SetLength(ref Blob, m);
				FKey.ExportSecret(ref Blob, 0, ref m, null);
				SetLength(ref Blob, m);
				
				// An empty exported secret is treated as an error rather than producing empty XML
				// elements.
				if (m <= 0)
					throw new EElPublicKeyCryptoError("Invalid secret key");
					
				m = 0;
				e = 0;
				de = 0;
				p = 0;
				q = 0;
				dp = 0;
				dq = 0;
				i = 0;
				// First decode only reports component lengths; every array is then sized and the
				// decode repeated to fill them.
				SBRSA.__Global.DecodePrivateKey(Blob, ref Modulus, ref m, ref Exponent, ref e, ref D, ref de, ref P, ref p, ref Q, ref q, ref DP, ref dp, ref DQ, ref dq, ref Inverse, ref i);
				SetLength(ref Modulus, m);
				SetLength(ref Exponent, e);
				SetLength(ref D, de);
				SetLength(ref P, p);
				SetLength(ref Q, q);
				SetLength(ref DP, dp);
				SetLength(ref DQ, dq);
				SetLength(ref Inverse, i);
				if (SBRSA.__Global.DecodePrivateKey(Blob, ref Modulus, ref m, ref Exponent, ref e, ref D, ref de, ref P, ref p, ref Q, ref q, ref DP, ref dp, ref DQ, ref dq, ref Inverse, ref i))
				{
					SetLength(ref Modulus, m);
					SetLength(ref Exponent, e);
					SetLength(ref D, de);
					SetLength(ref P, p);
					SetLength(ref Q, q);
					SetLength(ref DP, dp);
					SetLength(ref DQ, dq);
					SetLength(ref Inverse, i);
					Result = String.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><D>{2}</D><P>{3}</P><Q>{4}</Q><DP>{5}</DP><DQ>{6}</DQ><InverseQ>{7}</InverseQ></RSAKeyValue>", __Global.ConvertToBase64String(Modulus), __Global.ConvertToBase64String(Exponent), __Global.ConvertToBase64String(D), __Global.ConvertToBase64String(P), __Global.ConvertToBase64String(Q), __Global.ConvertToBase64String(DP), __Global.ConvertToBase64String(DQ), __Global.ConvertToBase64String(Inverse));
				}
				else
					Result = String.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><D>{2}</D></RSAKeyValue>", __Global.ConvertToBase64String(o.PublicModulus), __Global.ConvertToBase64String(o.PublicExponent), __Global.ConvertToBase64String(o.PrivateExponent));
			}
			else if (o.PublicKey)
				Result = String.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>", __Global.ConvertToBase64String(o.PublicModulus), __Global.ConvertToBase64String(o.PublicExponent));
			return Result;
		}
		/// <summary>
		/// Copies each slice into its own array, encodes into a local buffer sized from the
		/// caller's OutSize, and on success copies OutSize bytes into OutBuffer at OutIndex.
		/// LoadFromXML relies on calling it first with OutSize 0 to get the length.
		/// </summary>
		public bool EncodePrivateKey(byte[] N, int NIndex, int NSize, byte[] E, int EIndex, int ESize, byte[] D, int DIndex, int DSize, byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, byte[] DP, int DPIndex, int DPSize, byte[] DQ, int DQIndex, int DQSize, byte[] QInv, int QInvIndex, int QInvSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			byte[] LocalN = null;
			byte[] LocalE = null;
			byte[] LocalD = null;
			byte[] LocalP = null;
			byte[] LocalQ = null;
			byte[] LocalDP = null;
			byte[] LocalDQ = null;
			byte[] LocalQInv = null;
			byte[] LocalOutBuffer = null;
			bool RetVal = false;

			LocalN = Copy(N, NIndex, NSize);
			LocalE = Copy(E, EIndex, ESize);
			LocalD = Copy(D, DIndex, DSize);
			LocalP = Copy(P, PIndex, PSize);
			LocalQ = Copy(Q, QIndex, QSize);
			LocalDP = Copy(DP, DPIndex, DPSize);
			LocalDQ = Copy(DQ, DQIndex, DQSize);
			LocalQInv = Copy(QInv, QInvIndex, QInvSize);

			SetLength(ref LocalOutBuffer, OutSize);

			RetVal = SBRSA.__Global.EncodePrivateKey(LocalN, LocalE, LocalD, LocalP, LocalQ, LocalDP, LocalDQ, LocalQInv, ref LocalOutBuffer, ref OutSize);
			if (RetVal)
			{
				Move(LocalOutBuffer, 0, OutBuffer, OutIndex, OutSize);
				return true;
			}
			else
				return false;
		}
    /// <summary>
    /// Turns N, E, optional D, P and Q into the eight-component form. It computes D from E and
    /// (p−1)(q−1) when DSize is 0, derives dP = D mod (p−1), dQ = D mod (q−1) and the CRT
    /// coefficient, then forwards to the overload above.
    /// </summary>
    public bool EncodePrivateKey(byte[] N, int NIndex, int NSize, byte[] E, int EIndex, int ESize, byte[] D, int DIndex, int DSize, byte[] P, int PIndex, int PSize, byte[] Q, int QIndex, int QSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TElRSAKeyMaterial o = this;
			TLInt LocalD;
			LCreate(out LocalD);
			TLInt LocalP;
			LCreate(out LocalP);
			TLInt LocalQ;
			LCreate(out LocalQ);
			TLInt Pi;
			LCreate(out Pi);
			TLInt Qi;
			LCreate(out Qi);
			TLInt M2;
			LCreate(out M2);
			TLInt M3;
			LCreate(out M3);
			byte[] dp = null;
			byte[] dq = null;
			byte[] qinv = null;
			byte[] LocalOutBuffer = null;
      try
			{
				PointerToLInt(ref LocalP, P, PIndex, PSize);
				PointerToLInt(ref LocalQ, Q, QIndex, QSize);
				// For p = 11, q = 13, M3 becomes 10·12 = 120, and D is derived through LGCD from E
				// and that product.
				if (DSize == 0)
				{
					LCopy(ref Pi, LocalP);
					LCopy(ref Qi, LocalQ);
					LDec(ref Pi);
					LDec(ref Qi);
					LMult(Pi, Qi, ref M3);
					PointerToLInt(ref Pi, E, EIndex, ESize);
					LGCD(Pi, M3, ref Qi, ref LocalD);
				}
				else
					PointerToLInt(ref LocalD, D, DIndex, DSize);
				// The last LGCD output, M2, is used as the CRT coefficient; this runs before P and
				// Q are decremented, so it sees the original primes.
				LGCD(LocalQ, LocalP, ref M3, ref M2);
				LDec(ref LocalP);
				LDec(ref LocalQ);
				// With P and Q now reduced by one, Pi and Qi become dP and dQ; for D = 103 that
				// gives 103 mod 10 = 3 and 103 mod 12 = 7.
				LModEx(LocalD, LocalP, ref Pi);
				LModEx(LocalD, LocalQ, ref Qi);
				// Buffers are sized at four bytes per Length unit of each number, and
				// LIntToPointer updates every size to the bytes actually written.
				int dpSize = Pi.Length * 4;
				int dqSize = Qi.Length * 4;
				int qinvSize = M2.Length * 4;
				int dSize = LocalD.Length * 4;
				SetLength(ref dp, dpSize);
				SetLength(ref dq, dqSize);
				SetLength(ref qinv, qinvSize);
				SetLength(ref LocalOutBuffer, dSize);
				LIntToPointer(Pi, ref dp, ref dpSize);
				LIntToPointer(Qi, ref dq, ref dqSize);
				LIntToPointer(M2, ref qinv, ref qinvSize);
				LIntToPointer(LocalD, ref LocalOutBuffer, ref dSize);
				// The original P and Q slices are passed on, not the decremented copies.
				return o.EncodePrivateKey(N, NIndex, NSize, E, EIndex, ESize, LocalOutBuffer, 0, dSize, P, PIndex, PSize, Q, QIndex, QSize, dp, 0, dpSize, dq, 0, dqSize, qinv, 0, qinvSize, ref OutBuffer, OutIndex, ref OutSize);
			}
			finally
			{
				LDestroy(ref LocalD);
				LDestroy(ref LocalP);
				LDestroy(ref LocalQ);
				LDestroy(ref Pi);
				LDestroy(ref Qi);
				LDestroy(ref M2);
				LDestroy(ref M3);
			}
		}
		/// <summary>
		/// The caller's sizes are the capacities of the local buffers. On success the sizes are
		/// updated through ref and each component is copied into its array at the given index; on
		/// failure the output arrays are left unwritten.
		/// </summary>
		public bool DecodePrivateKey(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] N, int NIndex, ref int NSize, ref byte[] E, int EIndex, ref int ESize, ref byte[] D, int DIndex, ref int DSize, ref byte[] P, int PIndex, ref int PSize, ref byte[] Q, int QIndex, ref int QSize, ref byte[] DP, int DPIndex, ref int DPSize, ref byte[] DQ, int DQIndex, ref int DQSize, ref byte[] QInv, int QInvIndex, ref int QInvSize)
		{
			byte[] LocalN = null;
			byte[] LocalE = null;
			byte[] LocalD = null;
			byte[] LocalP = null;
			byte[] LocalQ = null;
			byte[] LocalDP = null;
			byte[] LocalDQ = null;
			byte[] LocalQInv = null;
			byte[] LocalBlob = Copy(Blob, BlobIndex, BlobSize);
			SetLength(ref LocalN, NSize);
			SetLength(ref LocalE, ESize);
			SetLength(ref LocalD, DSize);
			SetLength(ref LocalP, PSize);
			SetLength(ref LocalQ, QSize);
			SetLength(ref LocalDP, DPSize);
			SetLength(ref LocalDQ, DQSize);
			SetLength(ref LocalQInv, QInvSize);
			if (SBRSA.__Global.DecodePrivateKey(LocalBlob, ref LocalN, ref NSize, ref LocalE, ref ESize, ref LocalD, ref DSize, ref LocalP, ref PSize, ref LocalQ, ref QSize, ref LocalDP, ref DPSize, ref LocalDQ, ref DQSize, ref LocalQInv, ref QInvSize))
			{
				Move(LocalN, 0, N, NIndex, NSize);
				Move(LocalE, 0, E, EIndex, ESize);
				Move(LocalD, 0, D, DIndex, DSize);
				Move(LocalP, 0, P, PIndex, PSize);
				Move(LocalQ, 0, Q, QIndex, QSize);
				Move(LocalDP, 0, DP, DPIndex, DPSize);
				Move(LocalDQ, 0, DQ, DQIndex, DQSize);
				Move(LocalQInv, 0, QInv, QInvIndex, QInvSize);
				return true;
			} else return false;
		}
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			// The new instance shares this provider, and Assign then clones the key itself.
			SBCustomCrypto.TElKeyMaterial Result = new TElRSAKeyMaterial(FProvider);
			Result.Assign(this);
			return Result;
		}

    /// <summary>
    /// Non-RSA sources, and keys that differ in having a public part, compare unequal. When both
    /// hold secrets and PublicOnly is false, the provider keys decide. Otherwise the MGF algorithm,
    /// key format, modulus and exponent must all match byte for byte.
    /// </summary>
    public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			TElRSAKeyMaterial o = this;
			byte[] M1 = null;
			byte[] M2 = null;
			SetLength(ref M1, 0);
			SetLength(ref M2, 0);
			bool Result = false;
      if (!(Source is TElRSAKeyMaterial))
				return Result;
			if (o.Key.IsPublic != Source.Key.IsPublic)
				return Result;
			if ((o.Key.IsSecret && Source.Key.IsSecret) && !PublicOnly)
			{
				Result = o.Key.Equals(Source.Key, false, null);
				return Result;
			}
			Result = true;
			Result &= o.GetMGFAlgorithm() == (Source as TElRSAKeyMaterial).GetMGFAlgorithm() && o.KeyFormat == (Source as TElRSAKeyMaterial).KeyFormat;
			M1 = (Source as TElRSAKeyMaterial).GetM();
			M2 = o.GetM();
			// Lengths are compared first, so CompareMem only runs over equal-length arrays.
			Result = Result && (M1 == null ? 0 : M1.Length) == (M2 == null ? 0 : M2.Length) && CompareMem(M2, 0, M1, 0, M2 == null ? 0 : M2.Length);
			M1 = (Source as TElRSAKeyMaterial).GetE();
			M2 = o.GetE();
			Result = Result && (M1 == null ? 0 : M1.Length) == (M2 == null ? 0 : M2.Length) && CompareMem(M2, 0, M1, 0, M2 == null ? 0 : M2.Length);
			return Result;
		}
    public override void ClearSecret()
		{
			FKey.ClearSecret();
		}
		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}
		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
    /// <summary>
    /// Static entry points forwarding to the singleton MetaClass; LoadSecret and SaveSecret use
    /// them for PKCS#8 parameters.
    /// </summary>
    public static bool ReadOAEPParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int MGFHashAlgorithm, ref string StrLabel)
    {
      return MetaClass.instance.ReadOAEPParams(InBuffer, InBufferStart, InBufferSize, ref HashAlgorithm, ref MGFHashAlgorithm, ref StrLabel);
    }
    public static byte[] WriteOAEPParams(int HashAlgorithm, int MGFHashAlgorithm, string StrLabel)
    {
      return MetaClass.instance.WriteOAEPParams(HashAlgorithm, MGFHashAlgorithm, StrLabel);
    }
    public static bool ReadPSSParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int SaltSize, ref int MGF, ref int MGFHashAlgorithm, ref int TrailerField)
    {
      return MetaClass.instance.ReadPSSParams(InBuffer, InBufferStart, InBufferSize, ref HashAlgorithm, ref SaltSize, ref MGF, ref MGFHashAlgorithm, ref TrailerField);
    }
    public static byte[] WritePSSParams(int HashAlgorithm, int SaltSize, int MGFAlgorithm, int TrailerField)
    {
      return MetaClass.instance.WritePSSParams(HashAlgorithm, SaltSize, MGFAlgorithm, TrailerField);
    }

    /// <summary>
    /// KeyFormat writes directly, bypassing the busy guard the other setters apply.
    /// </summary>
    public TSBRSAKeyFormat KeyFormat { get { return FKeyFormat; } set { FKeyFormat = value; } }
		public string Passphrase { get { return FPassphrase; } set { TElRSAKeyMaterial o = this; o.SetPassphrase(value); } }
		public bool PEMEncode { get { return FPEMEncode; } set { TElRSAKeyMaterial o = this; o.SetPEMEncode(value); } }
		public string StrLabel { get { TElRSAKeyMaterial o = this; return o.GetStrLabel(); } set { TElRSAKeyMaterial o = this; o.SetStrLabel(value); } }
    public int SaltSize { get { TElRSAKeyMaterial o = this; return o.GetSaltSize(); } set { TElRSAKeyMaterial o = this; o.SetSaltSize(value); } }
		public int MGFAlgorithm { get { TElRSAKeyMaterial o = this; return o.GetMGFAlgorithm(); } set { TElRSAKeyMaterial o = this; o.SetMGFAlgorithm(value); } }
		public int TrailerField { get { TElRSAKeyMaterial o = this; return o.GetTrailerField(); } set { TElRSAKeyMaterial o = this; o.SetTrailerField(value); } }
		public int HashAlgorithm { get { TElRSAKeyMaterial o = this; return o.GetHashAlgorithm(); } set { TElRSAKeyMaterial o = this; o.SetHashAlgorithm(value); } }
		public bool RawPublicKey { get { TElRSAKeyMaterial o = this; return o.GetRawPublicKey(); } set { TElRSAKeyMaterial o = this; o.SetRawPublicKey(value); } }
		public byte[] PublicModulus { get { TElRSAKeyMaterial o = this; return o.GetM(); } }
		public byte[] PublicExponent { get { TElRSAKeyMaterial o = this; return o.GetE(); } }
    public byte[] PrivateExponent { get { TElRSAKeyMaterial o = this; return o.GetD(); } }
	}
}
