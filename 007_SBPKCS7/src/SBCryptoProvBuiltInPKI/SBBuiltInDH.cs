/*
 * Two key classes for the built-in provider keep Elgamal and Diffie-Hellman parameters as byte
 * arrays and build them with SBMath big-integer routines. Each method creates temporary TLInt
 * values, converts them into the byte fields, and destroys the temporaries in a finally block. The
 * IsPublic and IsSecret flags are set by Generate and recomputed in SetKeyProp from which
 * parameter arrays are non-empty. The Elgamal key can pass its parameters to the global async
 * calculator; it holds the returned token until CancelPreparation frees it, and preparing again
 * while a token is held throws. A singleton nested MetaClass per class works as a factory that
 * creates a new key for a given provider.
 */
using System;
using SBUtils;
using SBMath;
namespace SBCryptoProvBuiltInPKI
{
	internal class TElBuiltInElgamalCryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		/// <summary>
		/// Byte form of the value that GetKeyProp returns for the Elgamal P property; its length in
		/// bytes times 8 is reported as Bits.
		/// </summary>
		internal Byte[] FP;
		internal Byte[] FG;
		internal Byte[] FY;
		/// <summary>
		/// Secret component; it is trimmed only while FSecretKey is set, and ClonePublic and
		/// ClearSecret replace it with an empty array.
		/// </summary>
		internal Byte[] FX;
		internal bool FPublicKey;
		internal bool FSecretKey;
		/// <summary>
		/// Pending computation from the global async calculator; non-null means a Prepare call has
		/// run and not been cancelled.
		/// </summary>
		internal SBPKIAsync.TElPublicKeyComputationToken FToken;
		/// <summary>
		/// Set to the inverse of MultiUse by the Prepare methods.
		/// </summary>
		internal bool FReleaseToken;
		/// <summary>
		/// FX is included only when FSecretKey is already true, so Generate sets that flag before
		/// calling this.
		/// </summary>
		internal void TrimParams()
		{
			__Global.TrimParam(FP);
			__Global.TrimParam(FG);
			__Global.TrimParam(FY);
			if (FSecretKey)
				__Global.TrimParam(FX);
		}
		protected override bool GetIsPublic()
		{
			return FPublicKey;
		}
		protected override bool GetIsSecret()
		{
			return FSecretKey;
		}
		protected override bool GetIsExportable()
		{
			return true;
		}
		protected override bool GetIsPersistent()
		{
			return false;
		}
		protected override bool GetIsValid()
		{
			return true;
		}
		protected override int GetBits()
		{
			// Byte length times 8, so a 128-byte P reports 1024 bits; a null P gives 0.
			return (FP != null ? FP.Length : 0) << 3;
		}
		protected override int GetAlgorithm()
		{
			return 29699;
		}
		protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}
		protected override void Dispose(bool Disposing)
		{
			// References are dropped only when the key is not already being destroyed; the finally
			// block ensures base.Dispose still runs if clearing throws.
			if (!Destroying)
			{
				try
				{
					FG = null;
					FY = null;
					FX = null;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}

		}
		public TElBuiltInElgamalCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			Reset();
		}
		public override void Generate(int Bits, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
		{
			// The limit applies only when a provider is attached and its MaxPublicKeySize is
			// positive; zero or negative means no limit.
			if (FCryptoProvider != null && FCryptoProvider.Options.MaxPublicKeySize > 0 && Bits > FCryptoProvider.Options.MaxPublicKeySize)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Public key is too long");
			TLInt _P;
			TLInt _G;
			TLInt _Y;
			TLInt _X;
			SBMath.__Global.LCreate(out _P);
			SBMath.__Global.LCreate(out _G);
			SBMath.__Global.LCreate(out _Y);
			SBMath.__Global.LCreate(out _X);
			try
			{
				// Any false result is turned into an exception, so the fields are written only
				// after a successful generation.
				bool KeysOK = SBElgamal.__Global.Generate(Bits, _P, _G, _X, _Y,
					null, null);
				if (!KeysOK)
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Key generation failed");
				// Each buffer is sized at 4 bytes per TLInt digit before LIntToPointer fills it.
				SBUtils.__Global.SetLength(ref FP, _P.Length * 4);
				SBUtils.__Global.SetLength(ref FG, _G.Length * 4);
				SBUtils.__Global.SetLength(ref FX, _X.Length * 4);
				SBUtils.__Global.SetLength(ref FY, _Y.Length * 4);
				SBUtils.__Global.LIntToPointer(_P, ref FP);
				SBUtils.__Global.LIntToPointer(_G, ref FG);
				SBUtils.__Global.LIntToPointer(_Y, ref FY);
				SBUtils.__Global.LIntToPointer(_X, ref FX);
				// The flags must be set before TrimParams, which skips FX unless FSecretKey is
				// true.
				FSecretKey = true;
				FPublicKey = true;
				TrimParams();
			}
			finally
			{
				// The temporaries are destroyed on success and on failure alike, including when
				// generation fails and throws.
				SBMath.__Global.LDestroy(ref _P);
				SBMath.__Global.LDestroy(ref _G);
				SBMath.__Global.LDestroy(ref _Y);
				SBMath.__Global.LDestroy(ref _X);
			}
		}
		public override void Reset()
		{
			// Both flags are cleared with the arrays, so a reset key reports neither public nor
			// secret.
			base.Reset();
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FG, 0);
			SBUtils.__Global.SetLength(ref FY, 0);
			SBUtils.__Global.SetLength(ref FX, 0);
			FPublicKey = false;
			FSecretKey = false;
		}
		public override void ImportPublic(Byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
		}
		public override void ImportSecret(Byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
		}
		public override void ExportPublic(ref Byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
		}
		public override void ExportSecret(ref Byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
		}
		public override SBCryptoProv.TElCustomCryptoKey Clone(SBCryptoProv.TElCPParameters Params = null)
		{
			// Arrays are assigned by reference, so the clone and this key point at the same byte
			// arrays until either one replaces a field.
			TElBuiltInElgamalCryptoKey result = new TElBuiltInElgamalCryptoKey(FCryptoProvider);
			result.FP = FP;
			result.FG = FG;
			result.FY = FY;
			result.FX = FX;
			result.FSecretKey = FSecretKey;
			result.FPublicKey = FPublicKey;
			return result;
		}
		public override SBCryptoProv.TElCustomCryptoKey ClonePublic(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInElgamalCryptoKey result = Clone(Params) as TElBuiltInElgamalCryptoKey;
			// FX is replaced with a new empty array instead of being cleared in place, so the
			// shared secret array of the source key is left intact.
			result.FX = SBUtils.__Global.EmptyArray;
			result.FSecretKey = false;
			return result;
		}

		public override void ClearPublic()
		{
			// Clearing the public part empties every field, the secret included, since a secret
			// without P and G is of no use here.
			Reset();
		}
		public override void ClearSecret()
		{
			FX = SBUtils.__Global.EmptyArray;
			FSecretKey = false;
		}
		public override Byte[] GetKeyProp(Byte[] PropID, Byte[] Default = null)
		{
			// PropID is matched by content, not by reference; an unknown ID returns Default
			// unchanged.
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P))
				return FP;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G))
				return FG;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X))
				return FX;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y))
				return FY;
			else
				return Default;
		}
		/// <summary>
		/// Every recognised ID recomputes both flags through UpdatePublic; an unknown ID is ignored
		/// and the flags stay as they were.
		/// </summary>
		public override void SetKeyProp(Byte[] PropID, Byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P))
			{
				FP = Value;
				UpdatePublic();
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G))
			{
				FG = Value;
				UpdatePublic();
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X))
			{
				FX = Value;
				UpdatePublic();
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y))
			{
				FY = Value;
				UpdatePublic();
			}
		}
		public override void PrepareForEncryption(bool MultiUse = false)
		{
			// Only one preparation may be outstanding; CancelPreparation must release the token
			// before Prepare can be called again.
			if (FToken != null)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Key is already prepared");
			if (FCryptoProvider != null && FCryptoProvider.Options.MaxPublicKeySize > 0 && Bits > FCryptoProvider.Options.MaxPublicKeySize)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Public key is too long");
			TLInt _P;
			TLInt _G;
			TLInt _Y;
			SBMath.__Global.LCreate(out _P);
			SBMath.__Global.LCreate(out _G);
			SBMath.__Global.LCreate(out _Y);
			try
			{
				// A null array is passed with length 0, so an empty key still produces a TLInt
				// instead of throwing here.
				SBUtils.__Global.PointerToLInt(ref _P, FP, 0, FP != null ? FP.Length : 0);
				SBUtils.__Global.PointerToLInt(ref _G, FG, 0, FG != null ? FG.Length : 0);
				SBUtils.__Global.PointerToLInt(ref _Y, FY, 0, FY != null ? FY.Length : 0);
				// Encryption needs P, G and Y; the temporaries are destroyed in the finally block
				// once this call has returned.
				FToken = SBPKIAsync.__Global.GetGlobalAsyncCalculator().BeginElgamalEncryption(_P, _G, _Y);
				FReleaseToken = !MultiUse;
			}
			finally
			{
				SBMath.__Global.LDestroy(ref _P);
				SBMath.__Global.LDestroy(ref _G);
				SBMath.__Global.LDestroy(ref _Y);
			}
		}
		public override void PrepareForSigning(bool MultiUse = false)
		{
			if (FToken != null)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Key is already prepared");
			if (FCryptoProvider != null && FCryptoProvider.Options.MaxPublicKeySize > 0 && Bits > FCryptoProvider.Options.MaxPublicKeySize)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Public key is too long");
			TLInt _P;
			TLInt _G;
			SBMath.__Global.LCreate(out _P);
			SBMath.__Global.LCreate(out _G);
			try
			{
				SBUtils.__Global.PointerToLInt(ref _P, FP, 0, FP != null ? FP.Length : 0);
				SBUtils.__Global.PointerToLInt(ref _G, FG, 0, FG != null ? FG.Length : 0);
				// Signing is prepared from P and G alone; X is not passed at this stage.
				FToken = SBPKIAsync.__Global.GetGlobalAsyncCalculator().BeginElgamalSigning(_P, _G);
				FReleaseToken = !MultiUse;
			}
			finally
			{
				SBMath.__Global.LDestroy(ref _P);
				SBMath.__Global.LDestroy(ref _G);
			}
		}
		public override void CancelPreparation()
		{
			if (FToken != null)
			{
				try
				{
					// Cancel runs first; the finally block frees the token even if Cancel throws.
					FToken.Cancel();
				}
				finally
				{
					object obj = FToken;
					// FreeAndNil nulls the local copy, and the cast of null back into FToken
					// clears the field, which allows a new preparation.
					SBUtils.__Global.FreeAndNil(ref obj);
					FToken = obj as SBPKIAsync.TElPublicKeyComputationToken;
				}
			}
		}
		public override bool AsyncOperationFinished()
		{
			// With no token there is nothing in progress, and false is returned.
			if (FToken != null)
				return FToken.Finished;
			return false;
		}
		/// <summary>
		/// P, G and Y are compared byte for byte; X is compared as well unless PublicOnly is true,
		/// so a public-only key can equal a full key with the same public values.
		/// </summary>
		public override bool Equals(SBCryptoProv.TElCustomCryptoKey Source, bool PublicOnly, SBCryptoProv.TElCPParameters Params = null)
		{
			bool result;
			result = false;
			// Keys of different algorithms are never equal, and the property comparisons are
			// skipped.
			if (Algorithm != Source.Algorithm)
				return result;
			result = true;
			Byte[] value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P, null);
			result = result
				&& (FP != null ? FP.Length : 0) == (value != null ? value.Length : 0)
				&& SBUtils.__Global.CompareMem(FP, 0, value, 0, FP != null ? FP.Length : 0);
			value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G, null);
			result = result
				&& (FG != null ? FG.Length : 0) == (value != null ? value.Length : 0)
				&& SBUtils.__Global.CompareMem(FG, 0, value, 0, FG != null ? FG.Length : 0);
			if (!PublicOnly)
			{
				value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X, null);
				result = result
					&& (FX != null ? FX.Length : 0) == (value != null ? value.Length : 0)
					&& SBUtils.__Global.CompareMem(FX, 0, value, 0, FX != null ? FX.Length : 0);
			}
			value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y, null);
			result = result
				&& (FY != null ? FY.Length : 0) == (value != null ? value.Length : 0)
				&& SBUtils.__Global.CompareMem(FY, 0, value, 0, FY != null ? FY.Length : 0);
			return result;
		}
		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInElgamalCryptoKey.MetaClass.instance;
		}
		void UpdatePublic()
		{
			// Public requires non-empty P, G and Y; secret also requires a non-empty X, so an X
			// without Y is not reported as secret.
			FPublicKey = (FP != null && FP.Length > 0)
				&& (FG != null && FG.Length > 0)
				&& (FY != null && FY.Length > 0);
			FSecretKey = FPublicKey && FX != null && FX.Length > 0;
		}
		public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
		{
			public static MetaClass Instance { get { return instance; } }
			internal static readonly MetaClass instance = new MetaClass();
			protected internal MetaClass() { }
			public override Type ActualType { get { return typeof(TElBuiltInElgamalCryptoKey); } }
			public override Object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInElgamalCryptoKey(CryptoProvider);
			}
		}
	}
	public class TElBuiltInDHCryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		internal Byte[] FP;
		internal Byte[] FG;
		internal Byte[] FX;
		internal Byte[] FY;
		/// <summary>
		/// Value stored and returned under the DH peer Y property; it is cleared by Reset and
		/// copied by reference in Clone.
		/// </summary>
		internal Byte[] FPeerY;
		internal bool FSecretKey;
		internal bool FPublicKey;
		protected override bool GetIsPublic()
		{
			return FPublicKey;
		}
		protected override bool GetIsSecret()
		{
			return FSecretKey;
		}
		protected override bool GetIsExportable()
		{
			return true;
		}
		protected override bool GetIsPersistent()
		{
			return false;
		}
		protected override bool GetIsValid()
		{
			return true;
		}
		protected override int GetBits()
		{
			return (FP != null ? FP.Length : 0) << 3;
		}
		protected override int GetAlgorithm()
		{
			return 29703;
		}
		protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}
		protected override void Dispose(bool Disposing)
		{
			if (!Destroying)
			{
				try
				{
					FG = null;
					FX = null;
					FY = null;
					FPeerY = null;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}

		}
		public TElBuiltInDHCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			Reset();
		}
		public override void Generate(int Bits, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
		{
			if (FCryptoProvider != null && FCryptoProvider.Options.MaxPublicKeySize > 0 && Bits > FCryptoProvider.Options.MaxPublicKeySize)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Public key is too long");
			// Resetting first also empties FPeerY and clears the flags, so a failed generation
			// leaves an empty key.
			Reset();
			TLInt _P;
			TLInt _G;
			TLInt _X;
			TLInt _Y;
			SBMath.__Global.LCreate(out _P);
			SBMath.__Global.LCreate(out _G);
			SBMath.__Global.LCreate(out _X);
			SBMath.__Global.LCreate(out _Y);
			try
			{
				// Bits/32 is passed as the digit count, so 1024 bits gives a 32-digit (128-byte)
				// P.
				SBMath.__Global.LGenPrime(_P, Bits / 32, false, null, null, false);
				// G is the fixed value 2.
				SBMath.__Global.LInit(ref _G, "2");
				SBUtils.__Global.SBRndGenerateLInt(_X, Bits / 32);
				// The low 8 bits of the lowest digit of X are cleared.
				_X.Digits[0] &= 0xFFFFFF00;
				// Y = G^X mod P, the public value derived from the random X.
				SBMath.__Global.LMModPower(_G, _X, _P, ref _Y, null, null, false);
				int GLength = _G.Length * 4;
				SBUtils.__Global.SetLength(ref FG, GLength);
				int XLength = _X.Length * 4;
				SBUtils.__Global.SetLength(ref FX, XLength);
				int PLength = _P.Length * 4;
				SBUtils.__Global.SetLength(ref FP, PLength);
				int YLength = _Y.Length * 4;
				SBUtils.__Global.SetLength(ref FY, YLength);
				// LIntToPointer reports the byte count it wrote through the ref length, and the
				// SetLength calls that follow shrink each buffer to that count.
				SBUtils.__Global.LIntToPointer(_G, ref FG, ref GLength);
				SBUtils.__Global.LIntToPointer(_X, ref FX, ref XLength);
				SBUtils.__Global.LIntToPointer(_P, ref FP, ref PLength);
				SBUtils.__Global.LIntToPointer(_Y, ref FY, ref YLength);
				SBUtils.__Global.SetLength(ref FG, GLength);
				SBUtils.__Global.SetLength(ref FX, XLength);
				SBUtils.__Global.SetLength(ref FP, PLength);
				SBUtils.__Global.SetLength(ref FY, YLength);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref _P);
				SBMath.__Global.LDestroy(ref _G);
				SBMath.__Global.LDestroy(ref _X);
				SBMath.__Global.LDestroy(ref _Y);
			}
			// The flags are set only after the finally block, so an exception thrown during
			// generation leaves them false from Reset.
			FPublicKey = true;
			FSecretKey = true;
		}
		public override void Reset()
		{
			base.Reset();
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FG, 0);
			SBUtils.__Global.SetLength(ref FY, 0);
			SBUtils.__Global.SetLength(ref FPeerY, 0);
			SBUtils.__Global.SetLength(ref FX, 0);
			FPublicKey = false;
			FSecretKey = false;
		}
		public override void ImportPublic(Byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
		}
		public override void ImportSecret(Byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			// Exactly Size bytes are copied from StartIndex; FSecretKey is set without checking
			// whether P, G or Y are present, so IsPublic is unchanged.
			SBUtils.__Global.SetLength(ref FX, Size);
			SBUtils.__Global.Move(Buffer,
				StartIndex,
				FX,
				0,
				FX != null ? FX.Length : 0);
			FSecretKey = true;
		}
		public override void ExportPublic(ref Byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
		}
		public override void ExportSecret(ref Byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			// Size 0 is a query that returns the needed length and copies nothing; with a 128-byte
			// X, Size 0 returns 128, Size 100 throws, and Size 200 copies 128 bytes and sets Size
			// to 128.
			if (Size == 0)
			{
				Size = FX != null ? FX.Length : 0;
			}
			else if (Size < (FX != null ? FX.Length : 0))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
			else
			{
				Size = FX != null ? FX.Length : 0;
				SBUtils.__Global.Move(FX, 0, Buffer, StartIndex, Size);
			}
		}
		public override SBCryptoProv.TElCustomCryptoKey Clone(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInDHCryptoKey result = new TElBuiltInDHCryptoKey(FCryptoProvider);
			result.FP = FP;
			result.FG = FG;
			result.FX = FX;
			result.FY = FY;
			result.FPeerY = FPeerY;
			result.FPublicKey = FPublicKey;
			result.FSecretKey = FSecretKey;
			return result;
		}
		public override SBCryptoProv.TElCustomCryptoKey ClonePublic(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInDHCryptoKey result = Clone(Params) as TElBuiltInDHCryptoKey;
			result.FX = SBUtils.__Global.EmptyArray;
			result.FSecretKey = false;
			return result;
		}

		public override void ClearPublic()
		{
			Reset();
		}
		public override void ClearSecret()
		{
			FX = SBUtils.__Global.EmptyArray;
			FSecretKey = false;
		}
		public override Byte[] GetKeyProp(Byte[] PropID, Byte[] Default = null)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_P))
				return FP;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_G))
				return FG;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_X))
				return FX;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_Y))
				return FY;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y))
				return FPeerY;
			else
				return Default;
		}
		public override void SetKeyProp(Byte[] PropID, Byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_P))
				FP = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_G))
				FG = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_X))
				FX = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_Y))
				FY = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y))
				FPeerY = Value;
			// Public requires P and G plus either Y or the peer Y; this runs for every call, even
			// when PropID matched nothing.
			FPublicKey = FP != null && FP.Length > 0
				&& FG != null && FG.Length > 0
				&& ((FY != null && FY.Length > 0) ||
					(FPeerY != null && FPeerY.Length > 0));
			// A non-empty peer Y alone makes the key secret when public, without X.
			FSecretKey = FPublicKey && ((FX != null && FX.Length > 0) ||
				(FPeerY != null && FPeerY.Length > 0));
		}
		public override bool Equals(SBCryptoProv.TElCustomCryptoKey Source, bool PublicOnly, SBCryptoProv.TElCPParameters Params = null)
		{
			bool result;
			result = false;
			if (Algorithm != Source.Algorithm)
				return result;
			result = true;
			Byte[] value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, null);
			result = result
				&& (FP != null ? FP.Length : 0) == (value != null ? value.Length : 0)
				&& SBUtils.__Global.CompareMem(FP, 0, value, 0, FP != null ? FP.Length : 0);
			value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, null);
			result = result
				&& (FG != null ? FG.Length : 0) == (value != null ? value.Length : 0)
				&& SBUtils.__Global.CompareMem(FG, 0, value, 0, FG != null ? FG.Length : 0);
			// Only P, G and Y are compared whatever PublicOnly is, so X and the peer Y do not
			// affect the result.
			value = Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, null);
			result = result
				&& (FY != null ? FY.Length : 0) == (value != null ? value.Length : 0)
				&& SBUtils.__Global.CompareMem(FY, 0, value, 0, FY != null ? FY.Length : 0);
			return result;
		}
		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInDHCryptoKey.MetaClass.instance;
		}
		public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
		{
			public static MetaClass Instance { get { return instance; } }
			internal static readonly MetaClass instance = new MetaClass();
			protected internal MetaClass() { }
			public override Type ActualType { get { return typeof(TElBuiltInDHCryptoKey); } }
			public override Object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInDHCryptoKey(CryptoProvider);
			}
		}
	}
}
