/*
 * Wraps an elliptic-curve key object (FKey) from a crypto provider and exposes its curve domain
 * values, public point, secret scalar and hash setting as properties. Almost every getter and
 * setter reads or writes one named property on FKey, and integers and booleans are converted to
 * and from byte buffers on the way. LoadParameters and SaveParameters copy curve settings between
 * this object and an EC algorithm identifier. Equals compares two keys through the same property
 * reads. Every property setter that writes to FKey returns without doing anything while FBusy is
 * set.
 */
namespace SBPublicKeyCrypto
{
	using System;
	using System.Runtime.InteropServices;

	using SBUtils;
	using SBAlgorithmIdentifier;
	using SBCryptoProv;
	using SBCustomCrypto;

	/// <summary>
	/// TElECKeyMaterial class.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElECKeyMaterial : TElPublicKeyMaterial
	{
		/// <summary>
		/// Kept on this object only, never written into FKey. Set by LoadParameters, copied by
		/// Assign and read by SaveParameters to choose which curve-form flags to emit.
		/// </summary>
		protected internal bool FSpecifiedCurve =false; // bool
		/// <summary>
		/// Also stored outside FKey. LoadParameters and SaveParameters both give it priority over
		/// FSpecifiedCurve when both are set.
		/// </summary>
		protected internal bool FImplicitCurve =false; // bool

		protected internal override void InternalGenerate(int Bits)
		{
			// Bits is not forwarded; FKey.Generate receives 0 and null for all other arguments, so
			// generation depends only on what FKey already holds.
			FKey.Generate(0, null, null, null);
		}

		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}

		protected override bool GetValid()
		{
			return FKey.IsValid;
		}

		protected override int GetBits()
		{
			return FKey.Bits;
		}

		protected internal int GetFieldBits()
		{
			// Read-only: the value comes from FKey's property buffer, decoded as an integer with 0
			// passed as the fallback argument, and there is no matching setter.
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_BITS, null), 0);
		}

		protected internal int GetHashAlgorithm()
		{
			// FKey stores the hash as an OID buffer, and this maps it back to the library's
			// integer algorithm constant, so the HashAlgorithm property round-trips through
			// GetOIDByHashAlgorithm and GetAlgorithmByOID.
			return SBUtils.__Global.GetAlgorithmByOID(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, null), false);
		}

		protected internal int GetRecommendedHashAlgorithm()
		{
			int mRetVal;
			int BitCount;

			TElECKeyMaterial __with1 = this;
			// The bit length of the order N alone picks the result; no other curve value is
			// consulted.
			byte[] NValue = __with1.N;
			if (((NValue)!=null?((System.Array)(NValue)).Length:0) > 0)
			{
				// BitCount comes from SBUtils.BufferBitCount over the whole N buffer, starting at
				// index 0.
				BitCount = SBUtils.__Global.BufferBitCount(NValue, 0, ((NValue)!=null)?((System.Array)(NValue)).Length:0);
			}
			else
			{
				// An empty or absent N skips the size bands and yields the constant 32767.
				mRetVal = 32767;
				return mRetVal;
			}
			// The bands are checked in increasing order, so the first upper bound that BitCount is
			// below wins. For example, a BitCount of 256 fails "< 224" and "< 256", then matches
			// "< 384" and returns 28932. A BitCount of 600 falls through every band to 28934.
			if (BitCount < 224)
			{
				mRetVal = 28929;
			}
			else if (BitCount < 256)
			{
				mRetVal = 28935;
			}
			else if (BitCount < 384)
			{
				mRetVal = 28932;
			}
			else if (BitCount < 512)
			{
				mRetVal = 28933;
			}
			else
			{
				mRetVal = 28934;
			}
			return mRetVal;
		}

		protected internal void SetHashAlgorithm(int Value)
		{
			if (FBusy)
			{
				return;
			}
			// The integer constant is turned into an OID buffer before storing, because FKey keeps
			// the hash as an OID (see GetHashAlgorithm).
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(Value));
		}

		protected internal byte[] GetA()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
		}

		protected internal void SetA(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, Value);
		}

		protected internal byte[] GetB()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
		}

		protected internal void SetB(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, Value);
		}

		protected internal byte[] GetP()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
		}

		protected internal void SetP(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			// Writing P first stores field-type constant 24577 in FKey, so assigning P also
			// changes FieldType to the value that LoadParameters, SaveParameters and Equals pair
			// with P.
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, SBCryptoProvUtils.__Global.GetBufferFromInteger(24577));
            
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, Value);
		}

		
		protected internal byte[] GetN()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
		}

		protected internal void SetN(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, Value);
		}

		protected internal int GetH()
		{	 
			// Integer-valued properties such as H are stored in FKey as byte buffers. This decodes
			// the buffer, passing 0 as the fallback argument.
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_H, null), 0);
		}

		protected internal void SetH(int Value)
		{
			if (FBusy)
			{
				return;
			}
			// The integer is encoded into a buffer with GetBufferFromInteger, the inverse of the
			// decoding used by GetH.
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_H, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal byte[] GetX()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
		}

		protected internal void SetX(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, Value);
		}

		protected internal byte[] GetY()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
		}

		protected internal void SetY(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, Value);
		}

		protected internal byte[] GetQX()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
		}

		protected internal void SetQX(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, Value);
		}

		protected internal byte[] GetQY()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
		}

		protected internal void SetQY(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, Value);
		}

		protected internal byte[] GetQ()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
		}

		protected internal void SetQ(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, Value);
		}

		/// <summary>
		/// D is read straight from FKey with no check on whether the key holds secret material.
		/// </summary>
		protected internal byte[] GetD()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
		}

		protected internal void SetD(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, Value);
		}

		protected internal byte[] GetBase()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_BP, null);
		}

		protected internal void SetBase(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_BP, Value);
		}

		/// <summary>
		/// Curve is an integer stored under its own key property, separate from the OID buffer
		/// behind CurveOID. LoadParameters, SaveParameters and Equals use only CurveOID.
		/// </summary>
		protected internal int GetCurve()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, null), 0);
		}

		protected internal void SetCurve(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal byte[] GetCurveOID()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE, null);
		}

		protected internal void SetCurveOID(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE, Value);
		}

		protected internal byte[] GetSeed()
		{
			return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_SEED, null);
		}

		protected internal void SetSeed(byte[] Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_SEED, Value);
		}

		protected internal int GetFieldType()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
		}

		protected internal void SetFieldType(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetM()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_M, null), 0);
		}

		protected internal void SetM(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_M, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetK1()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K1, null), 0);
		}

		protected internal void SetK1(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K1, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetK2()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K2, null), 0);
		}

		protected internal void SetK2(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K2, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal int GetK3()
		{
			return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K3, null), 0);
		}

		protected internal void SetK3(int Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_K3, SBCryptoProvUtils.__Global.GetBufferFromInteger(Value));
		}

		protected internal bool GetCompressPoints()
		{
			// Boolean properties are stored as buffers and decoded with GetBoolFromBuffer, with
			// false passed as the fallback argument.
			return SBCryptoProvUtils.__Global.GetBoolFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS, null), false);
		}

		protected internal void SetCompressPoints(bool Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}

		protected internal bool GetHybridPoints()
		{
			return SBCryptoProvUtils.__Global.GetBoolFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS, null), false);
		}

		protected internal void SetHybridPoints(bool Value)
		{
			if (FBusy)
			{
				return;
			}
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}

		public TElECKeyMaterial(TElCustomCryptoProvider Prov) : base (Prov)
		{
			// The key object is created by the provider given to the base constructor, using
			// constant 29701, and this instance owns it until Assign releases it.
			FKey = FProvider.CreateKey(29701,  0, null);
			// Both curve-form flags start cleared, so SaveParameters emits neither flag until
			// LoadParameters or a caller sets one.
			FSpecifiedCurve = false;
			FImplicitCurve = false;
		}

		public TElECKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base (Manager, Prov)
		{
			FKey = FProvider.CreateKey(29701,  0, null);
			FSpecifiedCurve = false;
			FImplicitCurve = false;
		}

		public override void Assign(TElKeyMaterial Source)
		{
			// The type is checked before anything is released, so a wrong source throws and leaves
			// the current key in place.
			if (!(Source is TElECKeyMaterial))
			{
				throw new EElPublicKeyCryptoError("Invalid key material type");
			}
			// The current key is released through this object's existing provider before FProvider
			// is replaced a few lines below.
			FProvider.ReleaseKey(ref FKey);
			// The copy is made by the source key's own CryptoProvider, not by FProvider, so the
			// clone comes from the provider that owns the source key.
			FKey = (Source as TElECKeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElECKeyMaterial).FKey);
			FSpecifiedCurve = (Source as TElECKeyMaterial).SpecifiedCurve;
			FImplicitCurve = (Source as TElECKeyMaterial).ImplicitCurve;
			// After the clone, this object adopts the source's provider and manager. Later
			// releases therefore go through the source's provider.
			FProvider = (Source as TElECKeyMaterial).FProvider;
			FProviderManager = (Source as TElECKeyMaterial).FProviderManager;
		}

		public virtual void Generate()
		{
			if (FBusy)
			{
				return;
			}
			// Generation goes through InternalGenerate, which ignores its bit count, so passing 0
			// here has no effect on the result.
			InternalGenerate(0);
		}

		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			TElECKeyMaterial __with1 = this;
			if (AlgorithmIdentifier is TElECAlgorithmIdentifier)
			{
				TElECAlgorithmIdentifier __with2 = (TElECAlgorithmIdentifier)AlgorithmIdentifier;
				// Both flags are reset first so that a previous load cannot leave a stale curve
				// form behind. The hash algorithm is copied in every EC case, including the
				// implicit one.
				__with1.ImplicitCurve = false;
				__with1.SpecifiedCurve = false;
				__with1.HashAlgorithm = __with2.HashAlgorithm;
				if (__with2.ImplicitCurve)
				{
					__with1.ImplicitCurve = true;
					// The implicit form copies no curve values, so any domain values already in
					// FKey are left unchanged.
					return;
				}
				if (__with2.SpecifiedCurve)
				{
					__with1.SpecifiedCurve = true;
					__with1.CompressPoints = __with2.CompressPoints;
					__with1.HybridPoints = __with2.HybridPoints;
					// FieldType is written before P because SetP also writes field type 24577; in
					// the 24577 branch both writes store the same value.
					__with1.FieldType = __with2.FieldType;
					if (__with2.FieldType == 24577)
					{
						__with1.P = __with2.P;
					}
					else if (__with2.FieldType == 24578)
					{
						__with1.M = __with2.M;
						__with1.K1 = __with2.K1;
						__with1.K2 = __with2.K2;
						__with1.K3 = __with2.K3;
					}
					else
					{
						// Any field-type value other than the two handled codes rejects the
						// identifier. By this point the point-format flags and FieldType have
						// already been written to FKey.
						throw new EElPublicKeyCryptoError("Invalid key parameters");
					}
					__with1.N = __with2.N;
					__with1.H = __with2.H;
					__with1.A = __with2.A;
					__with1.B = __with2.B;
					__with1.Base = __with2.Base;
					__with1.Seed = __with2.Seed;
				}
				else
				{
					// With neither flag set, the curve is identified only by the identifier's
					// Curve value, which is stored as this key's CurveOID.
					__with1.CurveOID = __with2.Curve;
				}
			}
			else
			{
				// Only TElECAlgorithmIdentifier and its subtypes are accepted; any other
				// identifier type throws.
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			}
		}

		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			TElECKeyMaterial __with1 = this;
			// The ECDSA check runs first, so an ECDSA identifier takes this branch. It only ever
			// has its hash algorithm set, and only when Algorithm equals 16; otherwise nothing is
			// written.
			if (AlgorithmIdentifier is TElECDSAAlgorithmIdentifier)
			{
				if (AlgorithmIdentifier.Algorithm == 16)
				{
					(AlgorithmIdentifier as TElECDSAAlgorithmIdentifier).HashAlgorithm = __with1.RecommendedHashAlgorithm;
				}
			}
			else if (AlgorithmIdentifier is TElECAlgorithmIdentifier)
			{
				TElECAlgorithmIdentifier __with2 = (TElECAlgorithmIdentifier)AlgorithmIdentifier;
				// Every curve value is copied whatever the curve form is. The flags set below tell
				// the identifier which form to use.
				__with2.CompressPoints = __with1.CompressPoints;
				__with2.HybridPoints = __with1.HybridPoints;
				__with2.FieldType = __with1.FieldType;
				if (__with1.FieldType == 24577)
				{
					__with2.P = __with1.P;
				}
				else if (__with1.FieldType == 24578)
				{
					__with2.M = __with1.M;
					__with2.K1 = __with1.K1;
					__with2.K2 = __with1.K2;
					__with2.K3 = __with1.K3;
				}
				else
				{
					// Throws after CompressPoints, HybridPoints and FieldType have already been
					// written to the identifier, so a failed save leaves it partly updated.
					throw new EElPublicKeyCryptoError("Invalid key parameters");
				}
				__with2.Curve = __with1.CurveOID;
				__with2.Base = __with1.Base;
				__with2.X = __with1.X;
				__with2.Y = __with1.Y;
				__with2.A = __with1.A;
				__with2.B = __with1.B;
				__with2.N = __with1.N;
				__with2.H = __with1.H;
				__with2.Seed = __with1.Seed;
				// Exactly one flag at most ends up true on the identifier. When both local flags
				// are set, the implicit form wins because it is tested first.
				if (__with1.ImplicitCurve)
				{
					__with2.ImplicitCurve = true;
					__with2.SpecifiedCurve = false;
				}
				else if (__with1.SpecifiedCurve)
				{
					__with2.SpecifiedCurve = true;
					__with2.ImplicitCurve = false;
				}
				else
				{
					__with2.ImplicitCurve = false;
					__with2.SpecifiedCurve = false;
				}
				__with2.HashAlgorithm = __with1.HashAlgorithm;
			}
			else
			{
				throw new EElPublicKeyCryptoError("Invalid key parameters");
			}
		}

		public override void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			// Secret import is delegated to FKey with no extra parameters, so the accepted buffer
			// format is whatever FKey.ImportSecret supports.
			FKey.ImportSecret(Buffer, Index, Size, null);
		}

		public override void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			FKey.ImportPublic(Buffer, Index, Size, null);
		}

		public void ImportPublicKey(byte[] QX, int QXIndex, int QXSize, byte[] QY, int QYIndex, int QYSize)
		{
			byte[] PBQX = null;
			byte[] PBQY = null;
			// Both coordinates are copied into new buffers sized from the given sizes, so the
			// stored values do not share the caller's arrays.
			SBUtils.__Global.SetLength(ref PBQX, QXSize);
			SBUtils.__Global.SetLength(ref PBQY, QYSize);
			SBUtils.__Global.Move(QX, QXIndex, PBQX, 0, QXSize);
			SBUtils.__Global.Move(QY, QYIndex, PBQY, 0, QYSize);
			// Only QX and QY are set here; the combined Q property and the curve values are left
			// as they were.
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, PBQX);
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, PBQY);
		}

		public void ExportPublicKey(ref byte[] QX, int QXIndex, ref int QXSize, ref byte[] QY, int QYIndex, ref int QYSize)
		{
			byte[] PBQX;
			byte[] PBQY;
			PBQX = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
			PBQY = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
			// If either destination is too small, both sizes are set to the required lengths and
			// nothing is copied. For example, with a 32-byte QX and QXSize 16, QXSize becomes 32
			// and the caller can retry with larger buffers.
			if ((((PBQX)!=null?((System.Array)(PBQX)).Length:0) > QXSize) || (((PBQY)!=null?((System.Array)(PBQY)).Length:0) > QYSize))
			{
				QXSize = ((PBQX)!=null)?((System.Array)(PBQX)).Length:0;
				QYSize = ((PBQY)!=null)?((System.Array)(PBQY)).Length:0;
				return;
			}
			
			// On success each size is set to the exact number of bytes copied. An absent
			// coordinate gives size 0 and copies nothing.
			QXSize = ((PBQX)!=null)?((System.Array)(PBQX)).Length:0;
			QYSize = ((PBQY)!=null)?((System.Array)(PBQY)).Length:0;
			SBUtils.__Global.Move(PBQX, 0, QX, QXIndex, QXSize);
			SBUtils.__Global.Move(PBQY, 0, QY, QYIndex, QYSize);
		}

		public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			// Buffer and Size are passed by reference, so FKey's export decides how it reports the
			// required size and fills the buffer.
			FKey.ExportPublic(ref Buffer, Index, ref Size, null);
		}

		public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			FKey.ExportSecret(ref Buffer, Index, ref Size, null);
		}

		public override TElKeyMaterial Clone() 
		{ 
			// The new instance is built with this object's provider only; Assign then replaces its
			// key with a clone and copies the flags, provider and manager.
			TElKeyMaterial result = new TElECKeyMaterial(FProvider);
			result.Assign(this);
			return result;
		}

		public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
		{
			TElECKeyMaterial __with1 = this;
			byte[] P = null;
			byte[] bufP = null;
			bool result = false;
			SBUtils.__Global.SetLength(ref P, 0);
			SBUtils.__Global.SetLength(ref bufP, 0);
			// A source of another material type is never equal, and no exception is thrown.
			if (!(Source is TElECKeyMaterial)) return result;
			// A public key and a non-public key never compare equal, even when PublicOnly is true.
			if (__with1.Key.IsPublic != Source.Key.IsPublic)
			{
				return result;
			}
			// When both keys are secret and a full comparison is wanted, the decision is left to
			// FKey.Equals and none of the property comparisons below run.
			if ((__with1.Key.IsSecret && Source.Key.IsSecret) && !PublicOnly)
			{
				result = __with1.Key.Equals(Source.Key, true, null);
				return result;
			}
			// Whether this key has a non-empty CurveOID decides the comparison path. If it does,
			// the curves match only when the OID buffers match, and the explicit domain values are
			// not compared.
			if (((__with1.CurveOID)!=null?((System.Array)(__with1.CurveOID)).Length:0) > 0)
			{
				result = SBUtils.__Global.CompareContent(__with1.CurveOID, (Source as TElECKeyMaterial).CurveOID);
			}
			else
			{
				// Without an OID the field type must match first, and each later check is ANDed
				// in, so one mismatch keeps the result false.
				result = __with1.FieldType == (Source as TElECKeyMaterial).FieldType;
				if (__with1.FieldType == 24577)
				{
					P = (Source as TElECKeyMaterial).P;
					bufP = __with1.P;
					// Byte values count as equal only when the lengths match and CompareMem finds
					// the same bytes over this key's length. A null value is treated as length 0.
					result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
				}
				else
				{
					result = result && (__with1.M == (Source as TElECKeyMaterial).M);
					result = result && ((__with1.K1 == (Source as TElECKeyMaterial).K1));
					// K2 and K3 are compared only when this key's K2 is above 0. With K2 equal to
					// 0, only M and K1 take part for this field type.
					if (__with1.K2 > 0)
					{
						result = result && (__with1.K2 == (Source as TElECKeyMaterial).K2);
						result = result && (__with1.K3 == (Source as TElECKeyMaterial).K3);
					}
				}
				P = (Source as TElECKeyMaterial).A;
				bufP = __with1.A;
				result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
				P = (Source as TElECKeyMaterial).B;
				bufP = __with1.B;
				result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
				P = (Source as TElECKeyMaterial).N;
				bufP = __with1.N;
				result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
				P = (Source as TElECKeyMaterial).X;
				bufP = __with1.X;
				result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
				P = (Source as TElECKeyMaterial).Y;
				bufP = __with1.Y;
				result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
				result = result && (__with1.H == (Source as TElECKeyMaterial).H);
			}
			// The public point coordinates are compared in every path, whichever way the curve was
			// matched.
			P = (Source as TElECKeyMaterial).QX;
			bufP = __with1.QX;
			result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
			P = (Source as TElECKeyMaterial).QY;
			bufP = __with1.QY;
			result = result && ((((P)!=null?((System.Array)(P)).Length:0) == ((bufP)!=null?((System.Array)(bufP)).Length:0)) && (SBUtils.__Global.CompareMem(bufP, 0, P, 0, ((bufP)!=null)?((System.Array)(bufP)).Length:0)));
			return result;
		}

		public override void ClearSecret()
		{
			// Clearing is delegated to FKey; the curve-form flags and the provider are kept.
			FKey.ClearSecret();
		}

		public override void ClearPublic()
		{
			FKey.ClearPublic();
		}

		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElECKeyMaterial.MetaClass.instance;
		}

		public bool CompressPoints // property CompressPoints: boolean read GetCompressPoints write SetCompressPoints;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetCompressPoints();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetCompressPoints(value);
			}
		}

		public bool HybridPoints // property HybridPoints: boolean read GetHybridPoints write SetHybridPoints;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetHybridPoints();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetHybridPoints(value);
			}
		}

		public int FieldType // property FieldType: integer read GetFieldType write SetFieldType;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetFieldType();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetFieldType(value);
			}
		}

		/// <summary>
		/// Read-only because GetFieldBits has no matching setter.
		/// </summary>
		public int FieldBits // property FieldBits: integer read GetFieldBits;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetFieldBits();
			}
		}

		public int M // property M: integer read GetM write SetM;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetM();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetM(value);
			}
		}

		public int K1 // property K1: integer read GetK1 write SetK1;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetK1();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetK1(value);
			}
		}

		public int K2 // property K2: integer read GetK2 write SetK2;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetK2();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetK2(value);
			}
		}

		public int K3 // property K3: integer read GetK3 write SetK3;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetK3();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetK3(value);
			}
		}

		public int HashAlgorithm // property HashAlgorithm: integer read GetHashAlgorithm write SetHashAlgorithm;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetHashAlgorithm();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetHashAlgorithm(value);
			}
		}

		/// <summary>
		/// Computed on every read from the current N; nothing is cached. SaveParameters writes this
		/// value into ECDSA identifiers.
		/// </summary>
		public int RecommendedHashAlgorithm // property RecommendedHashAlgorithm: integer read GetRecommendedHashAlgorithm;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetRecommendedHashAlgorithm();
			}
		}

		public byte[] D // property D: ByteArray read GetD write SetD;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetD();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetD(value);
			}
		}

		public byte[] N // property N: ByteArray read GetN write SetN;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetN();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetN(value);
			}
		}

		public int H // property H: integer read GetH write SetH;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetH();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetH(value);
			}
		}

		public byte[] A // property A: ByteArray read GetA write SetA;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetA();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetA(value);
			}
		}

		public byte[] B // property B: ByteArray read GetB write SetB;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetB();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetB(value);
			}
		}

		public byte[] X // property X: ByteArray read GetX write SetX;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetX();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetX(value);
			}
		}

		public byte[] Y // property Y: ByteArray read GetY write SetY;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetY();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetY(value);
			}
		}

		public byte[] Q // property Q: ByteArray read GetQ write SetQ;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetQ();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetQ(value);
			}
		}

		public byte[] QX // property QX: ByteArray read GetQX write SetQX;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetQX();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetQX(value);
			}
		}

		public byte[] QY // property QY: ByteArray read GetQY write SetQY;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetQY();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetQY(value);
			}
		}

		public byte[] Base // property Base: ByteArray read GetBase write SetBase;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetBase();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetBase(value);
			}
		}

		public byte[] P // property P: ByteArray read GetP write SetP;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetP();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetP(value);
			}
		}

		/// <summary>
		/// This integer curve value is independent of CurveOID, so setting one does not update the
		/// other.
		/// </summary>
		public int Curve // property Curve: integer read GetCurve write SetCurve;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetCurve();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetCurve(value);
			}
		}

		public byte[] CurveOID // property CurveOID: ByteArray read GetCurveOID write SetCurveOID;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetCurveOID();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetCurveOID(value);
			}
		}

		/// <summary>
		/// Backed by a plain field, so unlike the FKey-backed properties, writes are not skipped
		/// while FBusy is set.
		/// </summary>
		public bool SpecifiedCurve // property SpecifiedCurve: boolean read FSpecifiedCurve write FSpecifiedCurve;
		{
			get 
            { 
                return FSpecifiedCurve;
            }
			set
			{
                FSpecifiedCurve = value;
			}
		}

		public bool ImplicitCurve // property ImplicitCurve: boolean read FImplicitCurve write FImplicitCurve;
		{
			get 
            { 
                return FImplicitCurve;
            }
			set
			{
                FImplicitCurve  = value;
			}
		}

		public byte[] Seed // property Seed: ByteArray read GetSeed write SetSeed;
		{
			get 
			{
				TElECKeyMaterial __with1 = this;
				return __with1.GetSeed();
			}
			set 
			{
				TElECKeyMaterial __with1 = this;
				__with1.SetSeed(value);
			}
		}

        #region TElECKeyMaterial.MetaClass

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElPublicKeyMaterial.MetaClass
        {
            protected internal MetaClass() { }
            public static new TElECKeyMaterial.MetaClass Instance { get { return TElECKeyMaterial.MetaClass.instance; } }
            /// <summary>
            /// A single shared instance, returned by both Instance and GetMetaClass.
            /// </summary>
            internal static readonly TElECKeyMaterial.MetaClass instance = new TElECKeyMaterial.MetaClass();
            public override System.Type ActualType { get { return typeof(TElECKeyMaterial); } }

            /// <summary>
            /// Each overload passes its arguments to the matching TElECKeyMaterial constructor.
            /// </summary>
            public override object @new()
            {
                return new TElECKeyMaterial();
            }

            public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
            {
                return new TElECKeyMaterial(Manager, Prov);
            }

            public override object @new(TElCustomCryptoProvider Prov)
            {
                return new TElECKeyMaterial(Prov);
            }
        }
        #endregion TElECKeyMaterial.MetaClass
    }
}
