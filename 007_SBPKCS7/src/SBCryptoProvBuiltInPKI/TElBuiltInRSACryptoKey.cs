using System;
using System.Collections.Generic;
using SBUtils;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// RSA key of the built-in provider. The secret key is exchanged as a PKCS#1 RSAPrivateKey and
	/// the public key as a SubjectPublicKeyInfo, both as SBRSA encodes them.
	/// </summary>
	internal class TElBuiltInRSACryptoKey : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		internal byte[] FM;
		internal byte[] FE;
		internal byte[] FD;
		internal byte[] FPrivateKeyBlob;
		internal bool FPublicKey;
		internal bool FSecretKey;
		// Scheme properties (key format, hash, MGF, salt size, trailer, label, raw-key flag), kept as set.
		internal Dictionary<string, byte[]> FProps = new Dictionary<string, byte[]>();

		protected override bool GetIsPublic() { return FPublicKey; }

		protected override bool GetIsSecret() { return FSecretKey; }

		protected override bool GetIsExportable() { return true; }

		protected override bool GetIsPersistent() { return false; }

		protected override bool GetIsValid()
		{
			if (!FPublicKey)
				return false;
			return !FSecretKey || SBRSA.__Global.IsValidKey(FPrivateKeyBlob);
		}

		// The byte length of the modulus times 8, as the output sizes are reckoned in whole bytes.
		protected override int GetBits() { return SBUtils.__Global.BufferLength(FM) << 3; }

		protected override int GetAlgorithm() { return 29697; }

		protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage() { return null; }

		public TElBuiltInRSACryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
			Reset();
		}

		public override void Reset()
		{
			base.Reset();
			FM = SBUtils.__Global.EmptyArray;
			FE = SBUtils.__Global.EmptyArray;
			FD = SBUtils.__Global.EmptyArray;
			FPrivateKeyBlob = SBUtils.__Global.EmptyArray;
			FPublicKey = false;
			FSecretKey = false;
		}

		public override void Generate(int Bits, SBCryptoProv.TElCPParameters Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
		{
			if (FCryptoProvider != null && FCryptoProvider.Options.MaxPublicKeySize > 0 && Bits > FCryptoProvider.Options.MaxPublicKeySize)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Public key is too long");
			byte[] m = null, e = null, d = null, blob = null;
			int mSize = 0, eSize = 0, dSize = 0, blobSize = 0;
			// A call with too small buffers only reports the sizes they need. The encoded key's size
			// is known only once a key is made, so the blob gets room to spare and a too small blob
			// means another try; the key's numbers get no buffers, so each comes in its own bytes.
			SBRSA.__Global.Generate(Bits, ref m, ref mSize, ref e, ref eSize, ref d, ref dSize, ref blob, ref blobSize, null, null);
			blobSize += Bits / 8;
			bool done = false;
			for (int attempt = 0; attempt < 4 && !done; attempt++)
			{
				m = e = d = null;
				SBUtils.__Global.SetLength(ref blob, blobSize);
				done = SBRSA.__Global.Generate(Bits, ref m, ref mSize, ref e, ref eSize, ref d, ref dSize, ref blob, ref blobSize, null, null);
			}
			if (!done)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Key generation failed");
			ImportSecret(blob, 0, blobSize, Params);
		}

		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			byte[] m = null, e = null, algID = null;
			int mSize = 0, eSize = 0;
			byte[] buf = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
			SBRSA.__Global.DecodePublicKey(buf, ref m, ref mSize, ref e, ref eSize, ref algID, false);
			SBUtils.__Global.SetLength(ref m, mSize);
			SBUtils.__Global.SetLength(ref e, eSize);
			if (!SBRSA.__Global.DecodePublicKey(buf, ref m, ref mSize, ref e, ref eSize, ref algID, false))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid public key");
			Reset();
			FM = __Global.TrimParam(SBUtils.__Global.CloneBuffer(m, 0, mSize));
			FE = __Global.TrimParam(SBUtils.__Global.CloneBuffer(e, 0, eSize));
			FPublicKey = true;
		}

		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			byte[] m = null, e = null, d = null;
			int mSize = 0, eSize = 0, dSize = 0;
			byte[] buf = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
			SBRSA.__Global.DecodePrivateKey(buf, ref m, ref mSize, ref e, ref eSize, ref d, ref dSize);
			SBUtils.__Global.SetLength(ref m, mSize);
			SBUtils.__Global.SetLength(ref e, eSize);
			SBUtils.__Global.SetLength(ref d, dSize);
			if (!SBRSA.__Global.DecodePrivateKey(buf, ref m, ref mSize, ref e, ref eSize, ref d, ref dSize))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Invalid secret key");
			Reset();
			FM = __Global.TrimParam(SBUtils.__Global.CloneBuffer(m, 0, mSize));
			FE = __Global.TrimParam(SBUtils.__Global.CloneBuffer(e, 0, eSize));
			FD = __Global.TrimParam(SBUtils.__Global.CloneBuffer(d, 0, dSize));
			FPrivateKeyBlob = buf;
			FPublicKey = true;
			FSecretKey = true;
		}

		/// <summary>
		/// Copies Blob to Buffer at StartIndex. When Size is smaller than the blob, only the needed
		/// size is returned in Size and nothing is copied.
		/// </summary>
		static void Output(byte[] Blob, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			int len = Blob != null ? Blob.Length : 0;
			if (Size < len)
			{
				Size = len;
				return;
			}
			SBUtils.__Global.Move(Blob, 0, Buffer, StartIndex, len);
			Size = len;
		}

		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			if (!FPublicKey)
			{
				Size = 0;
				return;
			}
			byte[] blob = null;
			int len = 0;
			SBRSA.__Global.EncodePublicKey(FM, FE, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref blob, ref len, false);
			SBUtils.__Global.SetLength(ref blob, len);
			SBRSA.__Global.EncodePublicKey(FM, FE, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref blob, ref len, false);
			Output(SBUtils.__Global.CloneBuffer(blob, 0, len), ref Buffer, StartIndex, ref Size);
		}

		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBCryptoProv.TElCPParameters Params = null)
		{
			Output(FSecretKey ? FPrivateKeyBlob : null, ref Buffer, StartIndex, ref Size);
		}

		public override SBCryptoProv.TElCustomCryptoKey Clone(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey result = new TElBuiltInRSACryptoKey(FCryptoProvider);
			result.FM = FM;
			result.FE = FE;
			result.FD = FD;
			result.FPrivateKeyBlob = FPrivateKeyBlob;
			result.FPublicKey = FPublicKey;
			result.FSecretKey = FSecretKey;
			result.FProps = new Dictionary<string, byte[]>(FProps);
			return result;
		}

		public override SBCryptoProv.TElCustomCryptoKey ClonePublic(SBCryptoProv.TElCPParameters Params = null)
		{
			TElBuiltInRSACryptoKey result = Clone(Params) as TElBuiltInRSACryptoKey;
			result.ClearSecret();
			return result;
		}

		public override void ClearPublic()
		{
			Reset();
		}

		public override void ClearSecret()
		{
			FD = SBUtils.__Global.EmptyArray;
			FPrivateKeyBlob = SBUtils.__Global.EmptyArray;
			FSecretKey = false;
		}

		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null)
		{
			byte[] v;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_M))
				return FM;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_E))
				return FE;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_D))
				return FD;
			else if (FProps.TryGetValue(SBUtils.__Global.StringOfBytes(PropID), out v))
				return v;
			else
				return Default;
		}

		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_M))
				FM = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_E))
				FE = Value;
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_D))
				FD = Value;
			else
			{
				FProps[SBUtils.__Global.StringOfBytes(PropID)] = SBUtils.__Global.CloneArray(Value);
				return;
			}
			// M, E and D given one by one make a key once the parts a key needs are present.
			FPublicKey = SBUtils.__Global.BufferLength(FM) > 0 && SBUtils.__Global.BufferLength(FE) > 0;
			FSecretKey = FPublicKey && SBUtils.__Global.BufferLength(FD) > 0;
			if (FSecretKey)
			{
				byte[] blob = null;
				int len = 0;
				SBRSA.__Global.EncodePrivateKey(FM, FE, FD, ref blob, ref len);
				SBUtils.__Global.SetLength(ref blob, len);
				SBRSA.__Global.EncodePrivateKey(FM, FE, FD, ref blob, ref len);
				FPrivateKeyBlob = SBUtils.__Global.CloneBuffer(blob, 0, len);
			}
		}

		public override bool Equals(SBCryptoProv.TElCustomCryptoKey Source, bool PublicOnly, SBCryptoProv.TElCPParameters Params = null)
		{
			if (Algorithm != Source.Algorithm)
				return false;
			bool result = SBUtils.__Global.CompareContent(FM, Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_M, null))
				&& SBUtils.__Global.CompareContent(FE, Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_E, null));
			if (!PublicOnly)
				result = result && SBUtils.__Global.CompareContent(FD, Source.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_RSA_D, null));
			return result;
		}

		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInRSACryptoKey.MetaClass.instance;
		}

		public new class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
		{
			public static new MetaClass Instance { get { return instance; } }
			internal static readonly new MetaClass instance = new MetaClass();
			protected internal MetaClass() { }
			public override Type ActualType { get { return typeof(TElBuiltInRSACryptoKey); } }
			public override Object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElBuiltInRSACryptoKey(CryptoProvider);
			}
		}
	}
}
