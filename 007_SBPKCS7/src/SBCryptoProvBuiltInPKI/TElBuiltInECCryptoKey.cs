/*
 * Implements an elliptic-curve key for the built-in crypto provider, holding curve domain
 * parameters, the public point as X/Y coordinates and the secret scalar. Almost all state passes
 * through SetKeyProp and GetKeyProp, keyed by property identifiers: Generate and both Import
 * methods first apply caller parameters through SetKeyProp, then fill the key fields, and Export,
 * Clone and Equals read values back through GetKeyProp. FPublicKey and FSecretKey record which
 * halves are present, and every validity check also needs the domain parameters to pass their own
 * Check. An encoded public point is cached in FQ and rebuilt on demand from the coordinates and
 * the point-format flags.
 */
using System;
using System.Runtime.InteropServices;
using SBCryptoProvBuiltIn;
using SBCryptoProv;
using SBConstants;
using SBECDSA;
using SBECCommon;
using SBUtils;
using SBCryptoProvUtils;
using SBASN1Tree;
using SBTypes;

	
namespace SBCryptoProvBuiltInPKI
{
    /// <summary>
    /// The public and secret parts can exist independently. A key with only domain parameters set
    /// still reports itself valid but neither public nor secret.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElBuiltInECCryptoKey : TElBuiltInCryptoKey
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElBuiltInCryptoKey.MetaClass
		{
			protected internal MetaClass()
			{
			}

			/// <summary>
			/// Returns the static instance created once at type initialisation. GetMetaClass on any
			/// key returns the same object.
			/// </summary>
			public static TElBuiltInECCryptoKey.MetaClass Instance
			{
				get
				{
					return TElBuiltInECCryptoKey.MetaClass.instance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInECCryptoKey);
				}
			}

			/// <summary>
			/// The result is typed as object, so callers cast it back to the key type.
			/// </summary>
			public override object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInECCryptoKey(CryptoProvider);
			}
			internal static readonly TElBuiltInECCryptoKey.MetaClass instance = new TElBuiltInECCryptoKey.MetaClass();
		}

		/// <summary>
		/// True once both public coordinates are non-empty or after a successful Generate or
		/// ImportSecret. Gates GetIsPublic, ExportPublic and the QX, QY and Q reads in GetKeyProp.
		/// </summary>
		internal bool FPublicKey;

		/// <summary>
		/// True when a non-empty secret scalar is held. Gates GetIsSecret, ExportSecret and the D
		/// read in GetKeyProp.
		/// </summary>
		internal bool FSecretKey;

		/// <summary>
		/// Public point coordinates as byte buffers, filled by Generate, by decoding an encoded
		/// point, or set directly through the QX and QY properties.
		/// </summary>
		internal byte[] FQX;

		internal byte[] FQY;

		/// <summary>
		/// Cached encoded form of the public point. GetKeyProp(Q) returns it as-is when non-empty.
		/// Setting QX or QY and running Generate empty it, so the next read re-encodes from the
		/// coordinates.
		/// </summary>
		internal byte[] FQ;

		/// <summary>
		/// Secret scalar bytes, non-empty only when FSecretKey is meant to be true.
		/// </summary>
		internal byte[] FD;

		/// <summary>
		/// Owned by this key. It is created in the constructor and freed in Dispose, so other keys
		/// never share it, and Clone copies its values field by field.
		/// </summary>
		internal TElECDomainParameters FDomainParameters;

		/// <summary>
		/// Point-format flags passed to PointToBuffer when the base point or public point is
		/// encoded. SetKeyProp(Q) also sets them from the first byte of an incoming encoding.
		/// </summary>
		internal bool FCompressPoints;

		internal bool FHybridPoints;

		/// <summary>
		/// When true, GetIsValid also runs a full ValidateKey over the domain parameters and key
		/// values after the emptiness checks.
		/// </summary>
		internal bool FStrictKeyValidation;

		/// <summary>
		/// Hash algorithm identifier, stored and read through the hash-algorithm property as an OID
		/// mapped to and from this integer.
		/// </summary>
		internal int FHashAlgorithm;

		/// <summary>
		/// Every validity, public and secret query depends on this, so a key with unusable domain
		/// parameters reports itself as neither public nor secret.
		/// </summary>
		internal bool CheckDomainParameters()
		{
			return this.FDomainParameters.Check();
		}

		/// <summary>
		/// Both the flag and the curve must hold. A key with a point but broken domain parameters
		/// is not reported as public.
		/// </summary>
		protected override bool GetIsPublic()
		{
			return this.FPublicKey && this.CheckDomainParameters();
		}

		protected override bool GetIsSecret()
		{
			return this.FSecretKey && this.CheckDomainParameters();
		}

		protected override bool GetIsExportable()
		{
			return true;
		}

		protected override bool GetIsPersistent()
		{
			return false;
		}

		/// <summary>
		/// Builds the result in stages, and once it is false every later step keeps it false. For
		/// example, a secret-only key with an empty FD fails at the D check, and ValidateKey is
		/// never called.
		/// </summary>
		protected override bool GetIsValid()
		{
			bool result = this.CheckDomainParameters();
			if (result)
			{
				if (this.FPublicKey)
				{
					// A public key needs both coordinates non-empty. A missing Y alone makes the
					// key invalid.
					result = (result ? ((this.FQX != null ? this.FQX.Length : 0) > 0) : false);
					result = (result ? ((this.FQY != null ? this.FQY.Length : 0) > 0) : false);
				}
				// The secret part is checked separately, so a key holding both parts must pass
				// both length checks.
				if (this.FSecretKey)
				{
					result = (result ? ((this.FD != null ? this.FD.Length : 0) > 0) : false);
				}
				// Strict validation is reached only when every cheaper check has passed.
				if ((result ? this.FStrictKeyValidation : false))
				{
					result = (result ? SBECCommon.__Global.ValidateKey(this.FDomainParameters, this.FD, this.FQX, this.FQY) : false);
				}
			}
			return result;
		}

		/// <summary>
		/// Fixed algorithm identifier for this key type. Equals compares it first, so keys of any
		/// other algorithm never compare equal.
		/// </summary>
		protected override int GetAlgorithm()
		{
			return 29701;
		}

		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}

		/// <summary>
		/// Key size is reported as the bit length of the curve's subgroup, not of the field.
		/// </summary>
		protected override int GetBits()
		{
			return this.FDomainParameters.SubgroupBits;
		}

		/// <summary>
		/// Releases the owned domain parameters and drops all key buffers before the base class
		/// disposes. The try/finally makes sure base.Dispose still runs if freeing the parameters
		/// throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			// This early return skips every release step, including the base call.
			if (this.em)
			{
				return;
			}
			try
			{
				// FreeAndNil takes its argument by reference as object, so the field is copied to
				// a local and the result (null after freeing) is written back.
				object FDomainParameters = this.FDomainParameters;
				SBUtils.__Global.FreeAndNil(ref FDomainParameters);
				this.FDomainParameters = (FDomainParameters as TElECDomainParameters);
				this.FQX = null;
				this.FQY = null;
				this.FQ = null;
				this.FD = null;
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		/// <summary>
		/// The domain parameter object must exist before Reset, because Reset calls its Reset.
		/// Swapping these two lines would make Reset dereference null.
		/// </summary>
		public TElBuiltInECCryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			this.FDomainParameters = new TElECDomainParameters();
			this.Reset();
		}

		/// <summary>
		/// Returns the key to empty: no public or secret part and reset curve parameters. FQ and
		/// the point-format flags are not touched here.
		/// </summary>
		public override void Reset()
		{
			this.FPublicKey = false;
			this.FSecretKey = false;
			this.FDomainParameters.Reset();
			SBUtils.__Global.SetLength(ref this.FD, 0);
			SBUtils.__Global.SetLength(ref this.FQX, 0);
			SBUtils.__Global.SetLength(ref this.FQY, 0);
		}

		/// <summary>
		/// Generates a fresh key pair on the curve set up by Params or by earlier SetKeyProp calls.
		/// Bits is not read: the curve alone fixes the size.
		/// </summary>
		public override void Generate(int Bits, [DefaultParameterValue(null)] TElCPParameters Params, [DefaultParameterValue(null)] TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
		{
			int i;
			// Parameters are applied in order through SetKeyProp, so a repeated property takes its
			// last value, and an unknown one throws before any generation starts.
			if (Params != null)
			{
				int num = Params.Count - 1;
				i = 0;
				if (i <= num)
				{
					num++;
					do
					{
						this.SetKeyProp(Params.get_OIDs(i), Params[i]);
						i++;
					}
					while (i != num);
				}
			}
			// Both flags are cleared before the curve check, so a failed check leaves the key
			// reporting neither part, even though old buffers remain.
			this.FPublicKey = false;
			this.FSecretKey = false;
			if (!this.CheckDomainParameters())
			{
				throw new EElBuiltInCryptoProviderError("Invalid elliptic curve domain parameters");
			}
			int dLength = 0;
			int qxLength = 0;
			int qyLength = 0;
			// Size query: with zero lengths the call only reports the buffer sizes needed. Its
			// return value is not checked.
			SBECDSA.__Global.GenerateEx(this.FDomainParameters.A, this.FDomainParameters.B, this.FDomainParameters.X, this.FDomainParameters.Y, this.FDomainParameters.N, this.FDomainParameters.P, this.FDomainParameters.FieldType, this.FDomainParameters.Field, ref this.FD, ref dLength, ref this.FQX, ref qxLength, ref this.FQY, ref qyLength);
			// Arrays are sized to the reported lengths. For example, reported lengths of 32, 32
			// and 32 give three 32-byte buffers for the second call to fill.
			SBUtils.__Global.SetLength(ref this.FD, dLength);
			SBUtils.__Global.SetLength(ref this.FQX, qxLength);
			SBUtils.__Global.SetLength(ref this.FQY, qyLength);
			// The real generation. Its result decides success, and the lengths come back updated
			// to the bytes actually written.
			if (!SBECDSA.__Global.GenerateEx(this.FDomainParameters.A, this.FDomainParameters.B, this.FDomainParameters.X, this.FDomainParameters.Y, this.FDomainParameters.N, this.FDomainParameters.P, this.FDomainParameters.FieldType, this.FDomainParameters.Field, ref this.FD, ref dLength, ref this.FQX, ref qxLength, ref this.FQY, ref qyLength))
			{
				throw new EElBuiltInCryptoProviderError("Key generation failed");
			}
			// Trim to the written lengths, which can be shorter than the first call's estimate.
			SBUtils.__Global.SetLength(ref this.FD, dLength);
			SBUtils.__Global.SetLength(ref this.FQX, qxLength);
			SBUtils.__Global.SetLength(ref this.FQY, qyLength);
			// The old cached encoding belongs to the previous point. Emptying it makes
			// GetKeyProp(Q) re-encode the new coordinates.
			SBUtils.__Global.SetLength(ref this.FQ, 0);
			this.FPublicKey = true;
			this.FSecretKey = true;
		}

		/// <summary>
		/// Imports an encoded public point. The curve must be set up first, through Params or
		/// earlier calls, because decoding the point reads the domain parameters.
		/// </summary>
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			byte[] array = null;
			try
			{
				if (Params != null)
				{
					int num = Params.Count - 1;
					int i = 0;
					if (i <= num)
					{
						num++;
						do
						{
							this.SetKeyProp(Params.get_OIDs(i), Params[i]);
							i++;
						}
						while (i != num);
					}
				}
				// Any previous public part is discarded before decoding. If the decode throws, the
				// key is left with no public part.
				this.ClearPublic();
				// The slice Buffer[StartIndex .. StartIndex+Size) is copied so the stored cache
				// never shares the caller's array.
				SBUtils.__Global.SetLength(ref array, Size);
				SBUtils.__Global.Move(Buffer, StartIndex, array, 0, Size);
				// SetKeyProp(Q) decodes the coordinates, sets FPublicKey and the point-format
				// flags, and caches the raw bytes in FQ. With Size zero it returns without effect,
				// and the key stays cleared.
				this.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, array);
			}
			finally
			{
				array = null;
			}
		}

		/// <summary>
		/// Parses an ASN.1 private-key structure carrying both the secret scalar and the public
		/// point. The curve has to be known already, from Params or earlier calls.
		/// </summary>
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			if (Params != null)
			{
				int num = Params.Count - 1;
				int i = 0;
				if (i <= num)
				{
					num++;
					do
					{
						this.SetKeyProp(Params.get_OIDs(i), Params[i]);
						i++;
					}
					while (i != num);
				}
			}
			// Only the secret part is cleared up front. The public part is replaced further down
			// by SetKeyProp(Q).
			this.ClearSecret();
			// The parse tree is freed in the finally block whether parsing succeeds or throws.
			TElASN1ConstrainedTag tElASN1ConstrainedTag = new TElASN1ConstrainedTag();
			try
			{
				byte[] fD = null;
				SBUtils.__Global.SetLength(ref fD, Size);
				SBUtils.__Global.Move(Buffer, StartIndex, fD, 0, Size);
				// Each structural mismatch below throws the same error, so callers cannot tell
				// which check failed.
				if (!tElASN1ConstrainedTag.LoadFromBuffer(fD))
				{
					throw new EElCryptoKeyError("Invalid secret key");
				}
				// The buffer must decode to exactly one top-level element.
				if (tElASN1ConstrainedTag.Count != 1)
				{
					throw new EElCryptoKeyError("Invalid secret key");
				}
				TElASN1ConstrainedTag tElASN1ConstrainedTag2 = tElASN1ConstrainedTag.GetField(0) as TElASN1ConstrainedTag;
				// The element must be a constructed 48 tag with at least three fields, in order: a
				// primitive 2, a primitive 4 and a constructed 161. Fields past the third are
				// ignored. Because field 2 must be the 161 tag itself, a structure with any other
				// field between the 4 and the 161 is rejected.
				if (!tElASN1ConstrainedTag2.CheckType(48, true) || tElASN1ConstrainedTag2.Count < 3 || !tElASN1ConstrainedTag2.GetField(0).CheckType(2, false) || !tElASN1ConstrainedTag2.GetField(1).CheckType(4, false) || !tElASN1ConstrainedTag2.GetField(2).CheckType(161, true))
				{
					throw new EElCryptoKeyError("Invalid secret key");
				}
				// Only version value 1 is accepted.
				int version = SBASN1Tree.__Global.ASN1ReadInteger(tElASN1ConstrainedTag2.GetField(0) as TElASN1SimpleTag);
				if (version != 1)
				{
					throw new EElCryptoKeyError("Invalid secret key");
				}
				// Despite the local's name, this holds the secret scalar taken from the
				// octet-string field. It is cloned so the key does not keep a reference into the
				// parse tree.
				byte[] fQ = SBUtils.__Global.CloneBuffer((tElASN1ConstrainedTag2.GetField(1) as TElASN1SimpleTag).Content);
				tElASN1ConstrainedTag2 = (tElASN1ConstrainedTag2.GetField(2) as TElASN1ConstrainedTag);
				if (tElASN1ConstrainedTag2.Count != 1 || !tElASN1ConstrainedTag2.GetField(0).CheckType(3, false))
				{
					throw new EElCryptoKeyError("Invalid secret key");
				}
				// The 161 wrapper must hold exactly one primitive 3 tag. Its content is stripped
				// of leading zero bytes, which removes the zero byte ExportSecret puts in front of
				// the encoded point.
				byte[] bufPubKey = SBUtils.__Global.TrimLeadingZeros((tElASN1ConstrainedTag2.GetField(0) as TElASN1SimpleTag).Content);
				// Both flags are raised before the property writes. SetKeyProp(D) and
				// SetKeyProp(Q) then recompute each flag from the stored lengths.
				this.FPublicKey = true;
				this.FSecretKey = true;
				// Secret first, then the point. Decoding the point can throw, which would leave
				// the secret already stored.
				this.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, fQ);
				this.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, bufPubKey);
			}
			finally
			{
				// Same by-reference free pattern as in Dispose.
				object obj = tElASN1ConstrainedTag;
				SBUtils.__Global.FreeAndNil(ref obj);
				tElASN1ConstrainedTag = (obj as TElASN1ConstrainedTag);
			}
		}

		/// <summary>
		/// Writes the encoded public point into Buffer at StartIndex. Size is capacity on entry and
		/// the byte count on return. Params are not read.
		/// </summary>
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			byte[] array = null;
			try
			{
				// No public part: Size comes back as zero and nothing is written.
				if (!this.FPublicKey)
				{
					Size = 0;
				}
				else
				{
					array = this.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
					// Too small a buffer: only the required length is reported and nothing is
					// copied. For example, Size 10 with a 65-byte encoding returns Size 65, and
					// the caller retries with a larger buffer.
					if ((array != null ? array.Length : 0) > Size)
					{
						Size = (array != null ? array.Length : 0);
					}
					else
					{
						Size = (array != null ? array.Length : 0);
						SBUtils.__Global.Move(array, 0, Buffer, StartIndex, Size);
					}
				}
			}
			finally
			{
				array = null;
			}
		}

		/// <summary>
		/// Writes the same ASN.1 private-key structure that ImportSecret reads, so the two
		/// round-trip. Size is capacity on entry and written length on return. Params are not read.
		/// </summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			if (!this.FSecretKey)
			{
				Size = 0;
			}
			else
			{
				// Both values go through GetKeyProp. D comes back empty without the secret flag,
				// and Q is taken from the cache or freshly encoded.
				byte[] keyProp = this.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
				byte[] array = null;
				byte[] Src = this.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
				// One zero byte goes in front of the encoded point in the 3-tag content. For
				// example, a 65-byte point becomes 66 bytes of content.
				SBUtils.__Global.SetLength(ref array, (Src != null ? Src.Length : 0) + 1);
				array[0] = 0;
				SBUtils.__Global.Move(Src, 0, array, 1, Src != null ? Src.Length : 0);
				// Builds an outer tag with one constructed 48 child holding version 1 as an
				// integer, the scalar in a 4 tag, and a constructed 161 wrapping the 3 tag with
				// the point.
				TElASN1ConstrainedTag tElASN1ConstrainedTag = new TElASN1ConstrainedTag();
				try
				{
					tElASN1ConstrainedTag.AddField(true);
					TElASN1ConstrainedTag tElASN1ConstrainedTag2 = tElASN1ConstrainedTag.GetField(0) as TElASN1ConstrainedTag;
					tElASN1ConstrainedTag2.TagId = 48;
					tElASN1ConstrainedTag2.AddField(false);
					SBASN1Tree.__Global.ASN1WriteInteger(tElASN1ConstrainedTag2.GetField(0) as TElASN1SimpleTag, 1);
					tElASN1ConstrainedTag2.AddField(false);
					tElASN1ConstrainedTag2.GetField(1).TagId = 4;
					(tElASN1ConstrainedTag2.GetField(1) as TElASN1SimpleTag).Content = SBUtils.__Global.CloneBuffer(keyProp);
					tElASN1ConstrainedTag2.AddField(true);
					tElASN1ConstrainedTag2.GetField(2).TagId = 161;
					tElASN1ConstrainedTag2 = (tElASN1ConstrainedTag2.GetField(2) as TElASN1ConstrainedTag);
					tElASN1ConstrainedTag2.AddField(false);
					tElASN1ConstrainedTag2.GetField(0).TagId = 3;
					(tElASN1ConstrainedTag2.GetField(0) as TElASN1SimpleTag).Content = array;
					// Src is reused as scratch output sized to the caller's capacity. SaveToBuffer
					// updates Size, and the result is copied into Buffer only when saving
					// succeeds.
					SBUtils.__Global.SetLength(ref Src, Size);
					if (tElASN1ConstrainedTag.GetField(0).SaveToBuffer(ref Src, ref Size))
					{
						SBUtils.__Global.Move(Src, 0, Buffer, StartIndex, Size);
					}
				}
				finally
				{
					object obj = tElASN1ConstrainedTag;
					SBUtils.__Global.FreeAndNil(ref obj);
					tElASN1ConstrainedTag = (obj as TElASN1ConstrainedTag);
					array = null;
					keyProp = null;
				}
			}
		}

		/// <summary>
		/// Builds an independent key on the same provider. Buffers are duplicated, so changing the
		/// copy never changes the source. Params are not read.
		/// </summary>
		public override TElCustomCryptoKey Clone([DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElBuiltInECCryptoKey tElBuiltInECCryptoKey = new TElBuiltInECCryptoKey(this.FCryptoProvider);
			tElBuiltInECCryptoKey.FPublicKey = this.FPublicKey;
			tElBuiltInECCryptoKey.FSecretKey = this.FSecretKey;
			// A curve identified by OID is copied as that OID alone, and its domain values come
			// from the OID.
			if ((this.FDomainParameters.CurveOID != null ? this.FDomainParameters.CurveOID.Length : 0) > 0)
			{
				tElBuiltInECCryptoKey.FDomainParameters.CurveOID = SBUtils.__Global.CloneBuffer(this.FDomainParameters.CurveOID);
			}
			else if (this.FDomainParameters.Curve == 25088 && (this.FDomainParameters.CurveOID != null ? this.FDomainParameters.CurveOID.Length : 0) == 0)
			{
				// Explicit parameters: field, field type, the prime or the binary-field degree and
				// K values, coefficients, order, base point, cofactor and seed are all copied.
				tElBuiltInECCryptoKey.FDomainParameters.Field = this.FDomainParameters.Field;
				tElBuiltInECCryptoKey.FDomainParameters.FieldType = this.FDomainParameters.FieldType;
				if (this.FDomainParameters.FieldType == 24577)
				{
					tElBuiltInECCryptoKey.FDomainParameters.P = SBUtils.__Global.CloneArray(this.FDomainParameters.P);
				}
				else
				{
					tElBuiltInECCryptoKey.FDomainParameters.M = this.FDomainParameters.M;
					tElBuiltInECCryptoKey.FDomainParameters.K1 = this.FDomainParameters.K1;
					tElBuiltInECCryptoKey.FDomainParameters.K2 = this.FDomainParameters.K2;
					tElBuiltInECCryptoKey.FDomainParameters.K3 = this.FDomainParameters.K3;
				}
				tElBuiltInECCryptoKey.FDomainParameters.A = SBUtils.__Global.CloneArray(this.FDomainParameters.A);
				tElBuiltInECCryptoKey.FDomainParameters.B = SBUtils.__Global.CloneArray(this.FDomainParameters.B);
				tElBuiltInECCryptoKey.FDomainParameters.N = SBUtils.__Global.CloneArray(this.FDomainParameters.N);
				tElBuiltInECCryptoKey.FDomainParameters.X = SBUtils.__Global.CloneArray(this.FDomainParameters.X);
				tElBuiltInECCryptoKey.FDomainParameters.Y = SBUtils.__Global.CloneArray(this.FDomainParameters.Y);
				tElBuiltInECCryptoKey.FDomainParameters.H = this.FDomainParameters.H;
				tElBuiltInECCryptoKey.FDomainParameters.Seed = SBUtils.__Global.CloneArray(this.FDomainParameters.Seed);
			}
			// Key material and the cached encoding are copied in every case, whichever curve
			// branch ran.
			tElBuiltInECCryptoKey.FQX = SBUtils.__Global.CloneArray(this.FQX);
			tElBuiltInECCryptoKey.FQY = SBUtils.__Global.CloneArray(this.FQY);
			tElBuiltInECCryptoKey.FQ = SBUtils.__Global.CloneArray(this.FQ);
			tElBuiltInECCryptoKey.FD = SBUtils.__Global.CloneArray(this.FD);
			tElBuiltInECCryptoKey.FStrictKeyValidation = this.FStrictKeyValidation;
			tElBuiltInECCryptoKey.FHashAlgorithm = this.FHashAlgorithm;
			return tElBuiltInECCryptoKey;
		}

		/// <summary>
		/// Full clone with the secret part stripped: the flag goes false and D is replaced by an
		/// empty array, so the copy reports only the public part.
		/// </summary>
		public override TElCustomCryptoKey ClonePublic([DefaultParameterValue(null)] TElCPParameters Params)
		{
			TElCustomCryptoKey result = this.Clone(Params);
			(result as TElBuiltInECCryptoKey).FSecretKey = false;
			(result as TElBuiltInECCryptoKey).FD = SBUtils.__Global.EmptyArray;
			return result;
		}

		/// <summary>
		/// Drops the coordinates and the public flag. FQ is left as it is.
		/// </summary>
		public override void ClearPublic()
		{
			this.FPublicKey = false;
			SBUtils.__Global.SetLength(ref this.FQX, 0);
			SBUtils.__Global.SetLength(ref this.FQY, 0);
		}

		/// <summary>
		/// Drops only the secret scalar and its flag, leaving the curve and any public part in
		/// place.
		/// </summary>
		public override void ClearSecret()
		{
			this.FSecretKey = false;
			SBUtils.__Global.SetLength(ref this.FD, 0);
		}

		/// <summary>
		/// Returns a copy of the named property's value. When the value is absent or its condition
		/// fails, a copy of Default (or an empty buffer) is returned. An unknown identifier throws.
		/// </summary>
		public override byte[] GetKeyProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default)
		{
			// Default is cloned, so returning it never hands out the caller's own array.
			int num = (Default != null) ? Default.Length : 0;
			byte[] CloneBuffer = (num > 0) ? SBUtils.__Global.CloneBuffer(Default) : SBUtils.__Global.EmptyBuffer;
			byte[] result;
			// Properties are matched by content comparison in a fixed chain, and the first match
			// wins.
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE))
			{
				CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.CurveOID);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.Curve);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD))
			{
				// Only the custom field has an OID form here. Any other field value returns the
				// default, and its integer form is available through FIELD_INT.
				if (this.FDomainParameters.Field == 24832)
				{
					CloneBuffer = SBConstants.__Global.SB_OID_FLD_CUSTOM;
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.Field);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_BITS))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.GetFieldBits());
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_SUBGROUP_BITS))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.GetSubgroupBits());
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE))
			{
				// Field types other than these two return the default.
				if (this.FDomainParameters.FieldType == 24577)
				{
					CloneBuffer = SBConstants.__Global.SB_OID_FLD_TYPE_FP;
				}
				else if (this.FDomainParameters.FieldType == 24578)
				{
					CloneBuffer = SBConstants.__Global.SB_OID_FLD_TYPE_F2M;
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.FieldType);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_H))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.H);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K1))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.K1);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K2))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.K2);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K3))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.K3);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_M))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromInteger(this.FDomainParameters.M);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_P))
			{
				if ((this.FDomainParameters.P != null ? this.FDomainParameters.P.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.P);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_A))
			{
				if ((this.FDomainParameters.A != null ? this.FDomainParameters.A.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.A);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_B))
			{
				if ((this.FDomainParameters.B != null ? this.FDomainParameters.B.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.B);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_N))
			{
				if ((this.FDomainParameters.N != null ? this.FDomainParameters.N.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.N);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_X))
			{
				if ((this.FDomainParameters.X != null ? this.FDomainParameters.X.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.X);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Y))
			{
				if ((this.FDomainParameters.Y != null ? this.FDomainParameters.Y.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.Y);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_BP))
			{
				// The base point is encoded with the current compression and hybrid flags, so
				// changing those flags changes what this returns.
				if ((this.FDomainParameters.X != null ? this.FDomainParameters.X.Length : 0) > 0 && (this.FDomainParameters.Y != null ? this.FDomainParameters.Y.Length : 0) > 0)
				{
					int pointSize = 0;
					SBECCommon.__Global.PointToBuffer(this.FDomainParameters.X, this.FDomainParameters.Y, this.FDomainParameters, ref CloneBuffer, ref pointSize, this.FCompressPoints, this.FHybridPoints);
					// A zero size means PointToBuffer could not encode, and the default buffer
					// goes back unchanged.
					if (pointSize == 0)
					{
						result = CloneBuffer;
						return result;
					}
					// Second pass fills a buffer of the reported size, then trims to the length
					// actually written.
					SBUtils.__Global.SetLength(ref CloneBuffer, pointSize);
					SBECCommon.__Global.PointToBuffer(this.FDomainParameters.X, this.FDomainParameters.Y, this.FDomainParameters, ref CloneBuffer, ref pointSize, this.FCompressPoints, this.FHybridPoints);
					SBUtils.__Global.SetLength(ref CloneBuffer, pointSize);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QX))
			{
				// Coordinates are returned only while the public flag is set. After ClearPublic,
				// reads fall back to the default.
				if (this.FPublicKey && (this.FQX != null ? this.FQX.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FQX);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QY))
			{
				if (this.FPublicKey && (this.FQY != null ? this.FQY.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FQY);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Q))
			{
				// Q needs both coordinates. The cached encoding is used first, and a fresh one is
				// made only when the cache is empty.
				if (this.FPublicKey && (this.FQX != null ? this.FQX.Length : 0) > 0 && (this.FQY != null ? this.FQY.Length : 0) > 0)
				{
					// Cache hit: returns a new copy sized exactly to FQ, so the caller cannot
					// alter the cache.
					if ((this.FQ != null ? this.FQ.Length : 0) > 0)
					{
						SBUtils.__Global.SetLength(ref CloneBuffer, this.FQ != null ? this.FQ.Length : 0);
						SBUtils.__Global.Move(this.FQ, 0, CloneBuffer, 0, this.FQ != null ? this.FQ.Length : 0);
						result = CloneBuffer;
						return result;
					}
					int pointSize = 0;
					// Size query: the first call only sets pointSize; a result of zero means the point
					// cannot be encoded, and the empty default is returned.
					SBECCommon.__Global.PointToBuffer(this.FQX, this.FQY, this.FDomainParameters, ref CloneBuffer, ref pointSize, this.FCompressPoints, this.FHybridPoints);
					if (pointSize == 0)
					{
						result = CloneBuffer;
						return result;
					}
					// Same two-pass encoding as the base point, using the public coordinates.
					SBUtils.__Global.SetLength(ref CloneBuffer, pointSize);
					SBECCommon.__Global.PointToBuffer(this.FQX, this.FQY, this.FDomainParameters, ref CloneBuffer, ref pointSize, this.FCompressPoints, this.FHybridPoints);
					SBUtils.__Global.SetLength(ref CloneBuffer, pointSize);
					// The fresh encoding is stored in FQ, so later reads, and so ExportPublic and
					// ExportSecret, reuse it until QX, QY or Generate empty it.
					SBUtils.__Global.SetLength(ref this.FQ, pointSize);
					SBUtils.__Global.Move(CloneBuffer, 0, this.FQ, 0, pointSize);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_SEED))
			{
				CloneBuffer = SBUtils.__Global.CloneBuffer(this.FDomainParameters.Seed);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_D))
			{
				if (this.FSecretKey && (this.FD != null ? this.FD.Length : 0) > 0)
				{
					CloneBuffer = SBUtils.__Global.CloneBuffer(this.FD);
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromBool(this.FCompressPoints);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS))
			{
				CloneBuffer = SBCryptoProvUtils.__Global.GetBufferFromBool(this.FHybridPoints);
			}
			else
			{
				// The hash algorithm is the last accepted property. Anything else reaching here
				// throws.
				if (!SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
				{
					throw new EElCryptoProviderError("Invalid key property");
				}
				CloneBuffer = SBUtils.__Global.GetOIDByHashAlgorithm(this.FHashAlgorithm);
			}
			result = CloneBuffer;
			return result;
		}

		/// <summary>
		/// Stores one property. Most byte-array values are cloned before storage, and integer and
		/// boolean values are decoded from their buffers. An unknown identifier throws, and so does
		/// an unrecognised field or field-type OID.
		/// </summary>
		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE))
			{
				// The curve OID is assigned straight from Value, unlike the other buffer
				// properties, which go through CloneBuffer.
				this.FDomainParameters.CurveOID = Value;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT))
			{
				this.FDomainParameters.Curve = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD))
			{
				// Only the custom-field OID is accepted. Any other value throws without changing
				// the field.
				if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_FLD_CUSTOM))
				{
					this.FDomainParameters.Field = 24832;
				}
				else
				{
					throw new EElBuiltInCryptoProviderError("Unknown elliptic curve field");
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT))
			{
				this.FDomainParameters.Field = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE))
			{
				if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_FLD_TYPE_FP))
				{
					this.FDomainParameters.FieldType = 24577;
				}
				else if (SBUtils.__Global.CompareContent(Value, SBConstants.__Global.SB_OID_FLD_TYPE_F2M))
				{
					this.FDomainParameters.FieldType = 24578;
				}
				else
				{
					throw new EElBuiltInCryptoProviderError("Unknown elliptic curve field");
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT))
			{
				this.FDomainParameters.FieldType = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_P))
			{
				this.FDomainParameters.P = SBUtils.__Global.CloneBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_M))
			{
				this.FDomainParameters.M = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K1))
			{
				this.FDomainParameters.K1 = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K2))
			{
				this.FDomainParameters.K2 = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_K3))
			{
				this.FDomainParameters.K3 = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_A))
			{
				this.FDomainParameters.A = SBUtils.__Global.CloneBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_B))
			{
				this.FDomainParameters.B = SBUtils.__Global.CloneBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_N))
			{
				this.FDomainParameters.N = SBUtils.__Global.CloneBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_H))
			{
				this.FDomainParameters.H = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Value, 0);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_X))
			{
				this.FDomainParameters.X = SBUtils.__Global.CloneBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Y))
			{
				this.FDomainParameters.Y = SBUtils.__Global.CloneBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_SEED))
			{
				this.FDomainParameters.Seed = SBUtils.__Global.CloneBuffer(Value);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_BP))
			{
				// Decodes an encoded base point into X and Y using the current domain parameters,
				// so the field settings must be in place first.
				int xLength = 0;
				int yLength = 0;
				byte[] buffer = null;
				byte[] Src = null;
				// Size query pass. Zero for either length means the encoding could not be decoded,
				// and the property is rejected.
				SBECCommon.__Global.BufferToPoint(Value, this.FDomainParameters, ref buffer, ref xLength, ref Src, ref yLength);
				// The message is thrown with its placeholder unfilled.
				if (xLength == 0 || yLength == 0)
				{
					throw new EElBuiltInCryptoProviderError("Unsupported property value ({0})");
				}
				SBUtils.__Global.SetLength(ref buffer, xLength);
				SBUtils.__Global.SetLength(ref Src, yLength);
				SBECCommon.__Global.BufferToPoint(Value, this.FDomainParameters, ref buffer, ref xLength, ref Src, ref yLength);
				SBUtils.__Global.SetLength(ref buffer, xLength);
				SBUtils.__Global.SetLength(ref Src, yLength);
				this.FDomainParameters.X = buffer;
				this.FDomainParameters.Y = Src;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QX))
			{
				// Each coordinate write empties the cache. The public flag turns true only once
				// both coordinates are non-empty, so setting QX then QY makes the key public after
				// the second call.
				this.FQX = SBUtils.__Global.CloneBuffer(Value);
				SBUtils.__Global.SetLength(ref this.FQ, 0);
				this.FPublicKey = (((this.FQX != null ? this.FQX.Length : 0) > 0 && (this.FQY != null ? this.FQY.Length : 0) > 0) ? true : false);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_QY))
			{
				this.FQY = SBUtils.__Global.CloneBuffer(Value);
				SBUtils.__Global.SetLength(ref this.FQ, 0);
				this.FPublicKey = (((this.FQX != null ? this.FQX.Length : 0) > 0 && (this.FQY != null ? this.FQY.Length : 0) > 0) ? true : false);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_Q))
			{
				int xLength = 0;
				int yLength = 0;
				// An empty or null value is ignored, leaving the previous point untouched.
				if ((Value != null ? Value.Length : 0) < 1)
				{
					return;
				}
				// The first byte is read before decoding, because it chooses the point-format
				// flags further down.
				byte b = Value[0];
				// Decodes straight into FQX and FQY. The two-pass pattern sizes them to the
				// lengths reported by the first call.
				SBECCommon.__Global.BufferToPoint(Value, this.FDomainParameters, ref this.FQX, ref xLength, ref this.FQY, ref yLength);
				if (xLength == 0 || yLength == 0)
				{
					throw new EElBuiltInCryptoProviderError("Unsupported property value ({0})");
				}
				SBUtils.__Global.SetLength(ref this.FQX, xLength);
				SBUtils.__Global.SetLength(ref this.FQY, yLength);
				SBECCommon.__Global.BufferToPoint(Value, this.FDomainParameters, ref this.FQX, ref xLength, ref this.FQY, ref yLength);
				SBUtils.__Global.SetLength(ref this.FQX, xLength);
				SBUtils.__Global.SetLength(ref this.FQY, yLength);
				this.FPublicKey = ((((this.FQX != null ? this.FQX.Length : 0) > 0) && (this.FQY != null ? this.FQY.Length : 0) > 0) ? true : false);
				// The raw input is cached as FQ, so GetKeyProp(Q) returns exactly the bytes given
				// rather than a re-encoding.
				SBUtils.__Global.SetLength(ref this.FQ, Value != null ? Value.Length : 0);
				SBUtils.__Global.Move(Value, 0, this.FQ, 0, Value != null ? Value.Length : 0);
				// First byte 2 or 3 sets compression and leaves the hybrid flag as it was. 6 or 7
				// sets both. Any other byte, such as 4, clears both.
				if (b == 2 || b == 3)
				{
					this.FCompressPoints = true;
				}
				else if (b == 6 || b == 7)
				{
					this.FCompressPoints = true;
					this.FHybridPoints = true;
				}
				else
				{
					this.FCompressPoints = false;
					this.FHybridPoints = false;
				}
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_D))
			{
				// The secret flag follows the stored length, so an empty value clears the secret
				// part.
				this.FD = SBUtils.__Global.CloneBuffer(Value);
				this.FSecretKey = (((this.FD != null ? this.FD.Length : 0) > 0) ? true : false);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_COMPRESS_POINTS))
			{
				this.FCompressPoints = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_EC_HYBRID_POINTS))
			{
				this.FHybridPoints = SBCryptoProvUtils.__Global.GetBoolFromBuffer(Value, false);
			}
			else
			{
				// The hash OID is mapped to an integer identifier for storage.
				if (!SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM))
				{
					throw new EElCryptoProviderError("Invalid key property");
				}
				this.FHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(Value);
			}
		}

		/// <summary>
		/// Every operation here runs synchronously, so no asynchronous operation is ever pending.
		/// </summary>
		public override bool AsyncOperationFinished()
		{
			return false;
		}

		/// <summary>
		/// Compares the algorithm, curve, domain values and key material. This key's fields are
		/// compared directly against the values Source returns from GetKeyProp, and once one step
		/// fails every later step keeps the result false.
		/// </summary>
		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, [DefaultParameterValue(null)] TElCPParameters Params)
		{
			byte[] tmp = null;
			bool result;
			try
			{
				result = false;
				// A different algorithm returns false without reading any Source property.
				if (this.Algorithm != Source.Algorithm)
				{
					return result;
				}
				// The curve is compared through its integer form. For example, two keys on curves
				// with different OIDs but the same integer value pass this step.
				result = (SBUtils.__Global.CompareContent(this.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, null), Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_CURVE_INT, null)) ? true : false);
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
				// Each domain value must match both in length and in bytes, and an empty value on
				// each side counts as a match.
				result = ((result ? ((this.FDomainParameters.P != null ? this.FDomainParameters.P.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FDomainParameters.P, 0, tmp, 0, this.FDomainParameters.P != null ? this.FDomainParameters.P.Length : 0) : false);
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
				result = ((result ? ((this.FDomainParameters.A != null ? this.FDomainParameters.A.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FDomainParameters.A, 0, tmp, 0, this.FDomainParameters.A != null ? this.FDomainParameters.A.Length : 0) : false);
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
				result = ((result ? ((this.FDomainParameters.B != null ? this.FDomainParameters.B.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FDomainParameters.B, 0, tmp, 0, this.FDomainParameters.B != null ? this.FDomainParameters.B.Length : 0) : false);
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
				result = ((result ? ((this.FDomainParameters.N != null ? this.FDomainParameters.N.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FDomainParameters.N, 0, tmp, 0, this.FDomainParameters.N != null ? this.FDomainParameters.N.Length : 0) : false);
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
				result = ((result ? ((this.FDomainParameters.X != null ? this.FDomainParameters.X.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FDomainParameters.X, 0, tmp, 0, this.FDomainParameters.X != null ? this.FDomainParameters.X.Length : 0) : false);
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
				result = ((result ? ((this.FDomainParameters.Y != null ? this.FDomainParameters.Y.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FDomainParameters.Y, 0, tmp, 0, this.FDomainParameters.Y != null ? this.FDomainParameters.Y.Length : 0) : false);
				// The secret value is compared unless PublicOnly is set; Source returns an empty value when it holds
				// no secret part.
				if (!PublicOnly)
				{
					tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
					result = ((result ? ((this.FD != null ? this.FD.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FD, 0, tmp, 0, this.FD != null ? this.FD.Length : 0) : false);
				}
				// The coordinates Source reports are empty when it has no public flag. So this
				// key's stored coordinates compare unequal with such a Source unless they are
				// empty too.
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
				result = ((result ? ((this.FQX != null ? this.FQX.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FQX, 0, tmp, 0, this.FQX != null ? this.FQX.Length : 0) : false);
				tmp = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
				result = ((result ? ((this.FQY != null ? this.FQY.Length : 0) == (tmp != null ? tmp.Length : 0)) : false) ? SBUtils.__Global.CompareMem(this.FQY, 0, tmp, 0, this.FQY != null ? this.FQY.Length : 0) : false);
			}
			finally
			{
				tmp = null;
			}
			return result;
		}

		/// <summary>
		/// Returns the shared metaclass singleton rather than a new object.
		/// </summary>
		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInECCryptoKey.MetaClass.instance;
		}
	}
}
