using System;
using System.Collections.Generic;
using SBUtils;
using SBMath;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// DSA key of the built-in provider. The secret key is exchanged as the DER sequence
	/// {0, p, q, g, y, x} that SBDSA encodes and decodes.
	/// </summary>
	internal class TElBuiltInDSACryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		internal byte[] FP;
		internal byte[] FQ;
		internal byte[] FG;
		internal byte[] FY;
		internal byte[] FX;
		internal bool FPublicKey;
		internal bool FSecretKey;
		internal SBPKIAsync.TElPublicKeyComputationToken FToken;
		internal bool FReleaseToken;
		// Other properties (hash algorithm, strict validation...), kept as set.
		internal Dictionary<string, byte[]> FProps = new Dictionary<string, byte[]>();

		protected override bool GetIsPublic() { return FPublicKey; }

		protected override bool GetIsSecret() { return FSecretKey; }

		protected override bool GetIsExportable() { return true; }

		protected override bool GetIsPersistent() { return false; }

		protected override bool GetIsValid()
		{
			bool strict = SBCryptoProvUtils.__Global.GetBoolFromBuffer(GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_STRICT_VALIDATION, null), false);
			return FPublicKey && SBDSA.__Global.IsValidKey(FP, FQ, FG, FY, FX, FSecretKey, strict);
		}

		protected override int GetBits() { return SBUtils.__Global.BufferLength(__Global.TrimParam(FP)) << 3; }

		protected override int GetAlgorithm() { return 29698; }

		protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		public TElBuiltInDSACryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			Reset();
		}

		public override void Reset()
		{
			base.Reset();
			FP = SBUtils.__Global.EmptyArray;
			FQ = SBUtils.__Global.EmptyArray;
			FG = SBUtils.__Global.EmptyArray;
			FY = SBUtils.__Global.EmptyArray;
			FX = SBUtils.__Global.EmptyArray;
			FPublicKey = false;
			FSecretKey = false;
		}

		/// <summary>Generates p, q, g, y and x; Params may give the bits of q (SB_KEYPROP_DSA_QBITS, 160 by default).</summary>
		public override void Generate(int Bits, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
		{
			if (FCryptoProvider != null && FCryptoProvider.Options.MaxPublicKeySize > 0 && Bits > FCryptoProvider.Options.MaxPublicKeySize)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Public key is too long");
			int qBits = 160;
			if (Params != null)
				for (int i = 0; i < Params.Count; i++)
					if (SBUtils.__Global.CompareContent(Params.get_OIDs(i), SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS))
						qBits = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(Params[i], 160);
			byte[] p = null, q = null, g = null, y = null, x = null;
			int pSize = 0, qSize = 0, gSize = 0, ySize = 0, xSize = 0;
			SBDSA.__Global.GenerateEx(Bits, qBits, ref p, ref pSize, ref q, ref qSize, ref g, ref gSize, ref y, ref ySize, ref x, ref xSize);
			SBUtils.__Global.SetLength(ref p, pSize);
			SBUtils.__Global.SetLength(ref q, qSize);
			SBUtils.__Global.SetLength(ref g, gSize);
			SBUtils.__Global.SetLength(ref y, ySize);
			SBUtils.__Global.SetLength(ref x, xSize);
			if (!SBDSA.__Global.GenerateEx(Bits, qBits, ref p, ref pSize, ref q, ref qSize, ref g, ref gSize, ref y, ref ySize, ref x, ref xSize))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Key generation failed");
			FP = __Global.TrimParam(SBUtils.__Global.CloneBuffer(p, 0, pSize));
			FQ = __Global.TrimParam(SBUtils.__Global.CloneBuffer(q, 0, qSize));
			FG = __Global.TrimParam(SBUtils.__Global.CloneBuffer(g, 0, gSize));
			FY = __Global.TrimParam(SBUtils.__Global.CloneBuffer(y, 0, ySize));
			FX = __Global.TrimParam(SBUtils.__Global.CloneBuffer(x, 0, xSize));
			FPublicKey = true;
			FSecretKey = true;
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			byte[] buf = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
			byte[] q = null, g = null, y = null, x = null;
			int pSize = 0, qSize = 0, gSize = 0, ySize = 0, xSize = 0;
			SBDSA.__Global.DecodePrivateKey(buf, null, ref pSize, ref q, ref qSize, ref g, ref gSize, ref y, ref ySize, ref x, ref xSize);
			byte[] p = new byte[pSize];
			SBUtils.__Global.SetLength(ref q, qSize);
			SBUtils.__Global.SetLength(ref g, gSize);
			SBUtils.__Global.SetLength(ref y, ySize);
			SBUtils.__Global.SetLength(ref x, xSize);
			if (!SBDSA.__Global.DecodePrivateKey(buf, p, ref pSize, ref q, ref qSize, ref g, ref gSize, ref y, ref ySize, ref x, ref xSize))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid secret key");
			FP = __Global.TrimParam(SBUtils.__Global.CloneBuffer(p, 0, pSize));
			FQ = __Global.TrimParam(SBUtils.__Global.CloneBuffer(q, 0, qSize));
			FG = __Global.TrimParam(SBUtils.__Global.CloneBuffer(g, 0, gSize));
			FY = __Global.TrimParam(SBUtils.__Global.CloneBuffer(y, 0, ySize));
			FX = __Global.TrimParam(SBUtils.__Global.CloneBuffer(x, 0, xSize));
			FPublicKey = true;
			FSecretKey = true;
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");
		}

		/// <summary>When Size is smaller than the encoded key, only the needed size is returned in Size.</summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			if (!FSecretKey)
			{
				Size = 0;
				return;
			}
			byte[] blob = null;
			int len = 0;
			SBDSA.__Global.EncodePrivateKey(FP, FQ, FG, FY, FX, ref blob, ref len);
			if (Size < len)
			{
				Size = len;
				return;
			}
			SBUtils.__Global.SetLength(ref blob, len);
			SBDSA.__Global.EncodePrivateKey(FP, FQ, FG, FY, FX, ref blob, ref len);
			SBUtils.__Global.Move(blob, 0, Buffer, StartIndex, len);
			Size = len;
		}

		public override SBCryptoProv.TElCustomCryptoKey Clone(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInDSACryptoKey result = new TElBuiltInDSACryptoKey(FCryptoProvider);
			result.FP = FP;
			result.FQ = FQ;
			result.FG = FG;
			result.FY = FY;
			result.FX = FX;
			result.FPublicKey = FPublicKey;
			result.FSecretKey = FSecretKey;
			result.FProps = new Dictionary<string, byte[]>(FProps);
			return result;
		}

		public override SBCryptoProv.TElCustomCryptoKey ClonePublic(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInDSACryptoKey result = Clone(Params) as TElBuiltInDSACryptoKey;
			result.ClearSecret();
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

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			byte[] v;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_P))
				return FP;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Q))
				return FQ;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_G))
				return FG;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Y))
				return FY;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_X))
				return FX;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS))
				return SBCryptoProvUtils.__Global.GetBufferFromInteger(SBUtils.__Global.BufferLength(FQ) * 8);
			else if (FProps.TryGetValue(SBUtils.__Global.StringOfBytes(PropID), out v))
				return v;
			else
				return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_P))
				FP = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Q))
				FQ = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_G))
				FG = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_Y))
				FY = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_DSA_X))
				FX = Value;
			else
			{
				FProps[SBUtils.__Global.StringOfBytes(PropID)] = SBUtils.__Global.CloneArray(Value);
				return;
			}
			FPublicKey = SBUtils.__Global.BufferLength(FP) > 0 && SBUtils.__Global.BufferLength(FQ) > 0
				&& SBUtils.__Global.BufferLength(FG) > 0 && SBUtils.__Global.BufferLength(FY) > 0;
			FSecretKey = FPublicKey && SBUtils.__Global.BufferLength(FX) > 0;
		}

		public override void PrepareForSigning(bool MultiUse = false)
		{
			if (FToken != null)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Key is already prepared");
			TLInt p, q, g;
			SBMath.__Global.LCreate(out p);
			SBMath.__Global.LCreate(out q);
			SBMath.__Global.LCreate(out g);
			try
			{
				SBUtils.__Global.PointerToLInt(ref p, FP, 0, SBUtils.__Global.BufferLength(FP));
				SBUtils.__Global.PointerToLInt(ref q, FQ, 0, SBUtils.__Global.BufferLength(FQ));
				SBUtils.__Global.PointerToLInt(ref g, FG, 0, SBUtils.__Global.BufferLength(FG));
				FToken = SBPKIAsync.__Global.GetGlobalAsyncCalculator().BeginDSASigning(p, q, g);
				FReleaseToken = !MultiUse;
			}
			finally
			{
				SBMath.__Global.LDestroy(ref p);
				SBMath.__Global.LDestroy(ref q);
				SBMath.__Global.LDestroy(ref g);
			}
		}

		public override void CancelPreparation()
		{
			if (FToken != null)
			{
				try
				{
					FToken.Cancel();
				}
				finally
				{
					object obj = FToken;
					SBUtils.__Global.FreeAndNil(ref obj);
					FToken = null;
				}
			}
		}

		public override bool AsyncOperationFinished()
		{
			return FToken != null && FToken.Finished;
		}

		public override bool Equals(SBCryptoProv.TElCustomCryptoKey Source, bool PublicOnly, SBCryptoProv.TElCPParameters Params = null)
		{
			if (Algorithm != Source.Algorithm)
				return false;
			bool result = true;
			foreach (byte[] id in new byte[][] { SBCryptoProv.__Global.SB_KEYPROP_DSA_P, SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, SBCryptoProv.__Global.SB_KEYPROP_DSA_G, SBCryptoProv.__Global.SB_KEYPROP_DSA_Y })
				result = result && SBUtils.__Global.CompareContent(GetKeyProp(id, null), Source.GetKeyProp(id, null));
			if (!PublicOnly)
				result = result && SBUtils.__Global.CompareContent(FX, Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null));
			return result;
		}

		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInDSACryptoKey.MetaClass.instance;
		}

		public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
		{
			public static new MetaClass Instance { get { return instance; } }
			internal static readonly new MetaClass instance = new MetaClass();
			protected internal MetaClass() { }
			public override Type ActualType { get { return typeof(TElBuiltInDSACryptoKey); } }
			public override Object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInDSACryptoKey(CryptoProvider);
			}
		}
	}
}
