using System;
using System.Security.Cryptography;
using System.Text;
using SBCryptoProv;
using Xunit;
using C = SBConstants.__Global;
using P = SBCryptoProv.__Global;

namespace Security.Tests.Crypto
{
	public class PublicKeyTests
	{
		const int EcKey = 29701, EcdsaSign = 29702, Ecdh = 29705;

		static readonly byte[] Data = Encoding.ASCII.GetBytes("signed and encrypted");

		static TElCustomCryptoProvider Prov { get { return SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider(); } }

		static TElCPParameters Par(byte[] Id, byte[] Value) { TElCPParameters p = new TElCPParameters(); p.Add(Id, Value, 0); return p; }

		static TElCustomCryptoKey Key(int Alg, int Bits, TElCPParameters Params = null)
		{
			TElCustomCryptoKey k = Prov.CreateKey(Alg, 0, null);
			k.Generate(Bits, Params, null, null);
			return k;
		}

		static TElCustomCryptoKey EcKeyOn(byte[] CurveOID) { return Key(EcKey, 0, Par(P.SB_KEYPROP_EC_CURVE, CurveOID)); }

		static byte[] Crypt(bool Encrypt, int Alg, TElCustomCryptoKey K, byte[] Input, TElCPParameters Params = null)
		{
			byte[] o = null;
			int n = 0;
			for (int pass = 0; pass < 2; pass++)
			{
				if (Encrypt)
					Prov.Encrypt(Alg, 0, K, Input, 0, Input.Length, ref o, 0, ref n, Params, null, null);
				else
					Prov.Decrypt(Alg, 0, K, Input, 0, Input.Length, ref o, 0, ref n, Params, null, null);
				if (pass == 0)
					o = new byte[n];
			}
			Array.Resize(ref o, n);
			return o;
		}

		static byte[] Sign(int Alg, TElCustomCryptoKey K, TElCPParameters Params)
		{
			byte[] s = null;
			int n = 0;
			Prov.Sign(Alg, K, true, Data, 0, Data.Length, ref s, 0, ref n, Params, null, null);
			s = new byte[n];
			Prov.Sign(Alg, K, true, Data, 0, Data.Length, ref s, 0, ref n, Params, null, null);
			Array.Resize(ref s, n);
			return s;
		}

		static bool Verify(int Alg, TElCustomCryptoKey K, byte[] Sig, TElCPParameters Params, byte[] AlgOID = null)
		{
			try
			{
				if (AlgOID != null)
					return Prov.VerifyDetached(AlgOID, null, K, Data, 0, Data.Length, Sig, 0, Sig.Length, Params, null, null) == 0;
				return Prov.VerifyDetached(Alg, K, Data, 0, Data.Length, Sig, 0, Sig.Length, Params, null, null) == 0;
			}
			catch (EElCryptoProviderInvalidSignatureError)
			{
				return false;
			}
		}

		[Theory]
		[InlineData("RSA")]
		[InlineData("DSA")]
		[InlineData("DSA-256")]
		[InlineData("ECDSA-P256")]
		[InlineData("ECDSA-P521")]
		[InlineData("ECDSA-sect163k1")]
		public void SignVerifyAndTamperedSignatureFails(string Kind)
		{
			TElCPParameters sha256 = Par(P.SB_CTXPROP_HASH_ALGORITHM, C.SB_OID_SHA256);
			int alg = Kind == "RSA" ? C.SB_ALGORITHM_PK_RSA : Kind.StartsWith("DSA") ? C.SB_ALGORITHM_PK_DSA : EcdsaSign;
			TElCustomCryptoKey key = Kind == "RSA" ? Key(alg, 1024) : Kind == "DSA" ? Key(alg, 1024)
				: Kind == "DSA-256" ? Key(alg, 2048, Par(P.SB_KEYPROP_DSA_QBITS, SBCryptoProvUtils.__Global.GetBufferFromInteger(256)))
				: EcKeyOn(Kind == "ECDSA-P256" ? C.SB_OID_EC_SECP256R1 : Kind == "ECDSA-P521" ? C.SB_OID_EC_SECP521R1 : C.SB_OID_EC_SECT163K1);
			byte[] sig = Sign(alg, key, sha256);
			Assert.True(Verify(alg, key, sig, sha256));
			sig[sig.Length / 2] ^= 0x01;
			Assert.False(Verify(alg, key, sig, sha256));
		}

		[Fact]
		public void DetachedVerifyByOidChecksTheSignature()
		{
			TElCPParameters sha256 = Par(P.SB_CTXPROP_HASH_ALGORITHM, C.SB_OID_SHA256);
			TElCustomCryptoKey key = Key(C.SB_ALGORITHM_PK_RSA, 1024);
			byte[] sig = Sign(C.SB_ALGORITHM_PK_RSA, key, sha256);
			Assert.True(Verify(C.SB_ALGORITHM_PK_RSA, key, sig, sha256, C.SB_OID_RSAENCRYPTION));
			sig[sig.Length / 2] ^= 0x01;
			Assert.False(Verify(C.SB_ALGORITHM_PK_RSA, key, sig, sha256, C.SB_OID_RSAENCRYPTION));
		}

		class OwnProvider : SBCryptoProvBuiltIn.TElBuiltInCryptoProvider
		{
			internal static readonly OwnProvider Shared = new OwnProvider();
			public override TElCustomCryptoProvider.MetaClass GetMetaClass() { return OwnMeta.Instance; }
			public override TElCustomCryptoProvider GetDefaultInstance() { return Shared; }
		}

		class OwnMeta : SBCryptoProvBuiltIn.TElBlackboxCryptoProvider.MetaClass
		{
			internal static new readonly OwnMeta Instance = new OwnMeta();
			public override Type ActualType { get { return typeof(OwnProvider); } }
			public override object @new() { return new OwnProvider(); }
		}

		[Fact]
		public void DerivedProviderMetaClassSetsItsOwnTypeAsDefault()
		{
			TElCustomCryptoProviderManager manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
			try
			{
				OwnMeta.Instance.SetAsDefault();
				Assert.Same(OwnProvider.Shared, manager.DefaultCryptoProvider);
			}
			finally
			{
				SBCryptoProvBuiltIn.TElBuiltInCryptoProvider.SetAsDefault();
				manager.UnregisterCryptoProvider(OwnProvider.Shared);
			}
		}

		[Fact]
		public void PlainEcdsaOidSignsAndVerifiesFixedLengthRAndS()
		{
			SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto ecdsa = new SBCryptoProvBuiltInPKI.TElBuiltInECDSAPublicKeyCrypto(C.SB_OID_ECDSA_PLAIN_SHA256);
			ecdsa.KeyMaterial = EcKeyOn(C.SB_OID_EC_SECP521R1);
			for (int i = 0; i < 8; i++)
			{
				byte[] sig = new byte[200];
				int n = sig.Length;
				ecdsa.SignDetached(Data, 0, Data.Length, ref sig, 0, ref n);
				Assert.Equal(132, n);
				Assert.Equal(0, ecdsa.VerifyDetached(Data, 0, Data.Length, sig, 0, n));
			}
		}

		[Theory]
		[InlineData(C.SB_ALGORITHM_PK_RSA, 1024)]
		[InlineData(C.SB_ALGORITHM_PK_ELGAMAL, 512)]
		public void EncryptDecryptRoundTrip(int Alg, int Bits)
		{
			TElCustomCryptoKey key = Key(Alg, Bits);
			byte[] enc = Crypt(true, Alg, key, Data);
			Assert.NotEqual(Data, enc);
			Assert.EndsWith(Encoding.ASCII.GetString(Data), Encoding.ASCII.GetString(Crypt(false, Alg, key, enc)));
		}

		[Fact]
		public void EcdsaAndEcdhReportedSupportedGetAnEcKey()
		{
			foreach (int alg in new[] { EcdsaSign, Ecdh })
			{
				Assert.True(Prov.IsAlgorithmSupported(alg, 0));
				Assert.Equal(EcKey, Key(alg, 0, Par(P.SB_KEYPROP_EC_CURVE, C.SB_OID_EC_SECP256R1)).Algorithm);
			}
		}

		[Fact]
		public void DhAndEcdhAgreeOnTheSameSecret()
		{
			TElCustomCryptoKey a = Key(C.SB_ALGORITHM_PK_DH, 512), b = Key(C.SB_ALGORITHM_PK_DH, 512);
			b.SetKeyProp(P.SB_KEYPROP_DH_P, a.GetKeyProp(P.SB_KEYPROP_DH_P, null));
			b.SetKeyProp(P.SB_KEYPROP_DH_G, a.GetKeyProp(P.SB_KEYPROP_DH_G, null));
			a.SetKeyProp(P.SB_KEYPROP_DH_PEER_Y, Crypt(true, C.SB_ALGORITHM_PK_DH, b, new byte[0]));
			b.SetKeyProp(P.SB_KEYPROP_DH_PEER_Y, Crypt(true, C.SB_ALGORITHM_PK_DH, a, new byte[0]));
			Assert.Equal(Crypt(false, C.SB_ALGORITHM_PK_DH, a, new byte[0]), Crypt(false, C.SB_ALGORITHM_PK_DH, b, new byte[0]));

			// P-521 against .NET's ECDH.
			TElCustomCryptoKey ea = EcKeyOn(C.SB_OID_EC_SECP521R1);
			byte[] pa = Crypt(true, Ecdh, ea, new byte[0]);
			ECDiffieHellman net = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP521);
			ECPoint q = net.ExportParameters(false).Q;
			ECParameters peer = new ECParameters { Curve = ECCurve.NamedCurves.nistP521, Q = new ECPoint { X = pa[1..67], Y = pa[67..] } };
			Assert.Equal(net.DeriveRawSecretAgreement(ECDiffieHellman.Create(peer).PublicKey), Crypt(false, Ecdh, ea, [4, .. q.X, .. q.Y]));
		}

		[Fact]
		public void RsaKeyHasFullModulusAndDerExponent()
		{
			for (int i = 0; i < 8; i++)
			{
				TElCustomCryptoKey key = Key(C.SB_ALGORITHM_PK_RSA, 1024);
				byte[] m = key.GetKeyProp(P.SB_KEYPROP_RSA_M, null), der = new byte[999];
				int size = 999;
				key.ExportSecret(ref der, 0, ref size, null);
				Assert.True(m.Length == 128 && m[0] >= 0x80);
				Assert.Equal("0203010001", Convert.ToHexString(der, 139, 5));
			}
		}

		[Fact]
		public void RsaKeyMaterialSignsAndRefusesPkcs8SecretExportWithoutLicence()
		{
			SBPublicKeyCrypto.TElRSAKeyMaterial km = new SBPublicKeyCrypto.TElRSAKeyMaterial((TElCustomCryptoProvider)null);
			km.Generate(1024);
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto crypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto((byte[])C.SB_OID_SHA256_RSAENCRYPTION);
			crypto.KeyMaterial = km;
			byte[] sig = null;
			int n = 0;
			crypto.SignDetached(Data, 0, Data.Length, ref sig, 0, ref n);
			sig = new byte[n];
			crypto.SignDetached(Data, 0, Data.Length, ref sig, 0, ref n);
			Assert.Equal(SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess, crypto.VerifyDetached(Data, 0, Data.Length, sig, 0, n));

			km.StoreFormat = SBPublicKeyCrypto.TSBKeyStoreFormat.ksfPKCS8;
			byte[] secret = null;
			int size = 0;
			Assert.Throws<SBUtils.EElLicenseError>(() => km.SaveSecret(ref secret, 0, ref size));
		}

		// PKCS#1 v1.5: a recovered block 00 02 with no zero byte after the padding has no message.
		[Fact]
		public void RsaDecryptRefusesABlockWithoutTheZeroSeparator()
		{
			RSA rsa = RSA.Create(1024);
			RSAParameters k = rsa.ExportParameters(true);
			byte[] block = new byte[128];
			Array.Fill(block, (byte)0xFF);
			block[0] = 0;
			block[1] = 2;
			System.Numerics.BigInteger n = new System.Numerics.BigInteger(k.Modulus, true, true);
			byte[] c = System.Numerics.BigInteger.ModPow(new System.Numerics.BigInteger(block, true, true), new System.Numerics.BigInteger(k.Exponent, true, true), n).ToByteArray(true, true);
			byte[] o = new byte[128];
			int size = 128;
			Assert.False(SBRSA.__Global.Decrypt(c, k.Modulus, k.D, ref o, ref size));
			size = 129;
			Assert.False(SBRSA.__Global.Decrypt(c, rsa.ExportRSAPrivateKey(), ref o, ref size));
		}

		// The hash and the modulus are read from their start offsets, checked against .NET's PSS (salt = hash length).
		[Fact]
		public void RsaPssReadsHashAndModulusAtTheirOffsets()
		{
			RSA rsa = RSA.Create(1024);
			RSAParameters k = rsa.ExportParameters(true);
			byte[] hash = SHA256.HashData(Data);
			byte[] hashAt3 = [1, 2, 3, .. hash], modAt2 = [0, 0, .. k.Modulus];
			byte[] sig = new byte[128];
			int size = 128;
			Assert.True(SBRSA.__Global.SignPSS(hashAt3, 3, 32, C.SB_ALGORITHM_DGST_SHA256, 32, k.Modulus, 0, 128, k.Exponent, 0, k.Exponent.Length, k.D, 0, k.D.Length, ref sig, 0, ref size));
			Assert.True(rsa.VerifyHash(hash, SBUtils.__Global.Copy(sig, 0, size), HashAlgorithmName.SHA256, RSASignaturePadding.Pss));
			byte[] netSig = rsa.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
			Assert.True(SBRSA.__Global.VerifyPSS(hashAt3, 3, 32, C.SB_ALGORITHM_DGST_SHA256, 32, modAt2, 2, 128, k.Exponent, 0, k.Exponent.Length, netSig, 0, netSig.Length));
		}

		[Fact]
		public void SavedPublicKeyLoadsAndVerifies()
		{
			TElCPParameters sha256 = Par(P.SB_CTXPROP_HASH_ALGORITHM, C.SB_OID_SHA256);
			TElCustomCryptoKey rsa = Key(C.SB_ALGORITHM_PK_RSA, 1024);
			byte[] pub = null;
			int size = 0;
			rsa.ExportPublic(ref pub, 0, ref size, null);
			pub = new byte[size];
			rsa.ExportPublic(ref pub, 0, ref size, null);
			TElCustomCryptoKey loaded = Prov.CreateKey(C.SB_ALGORITHM_PK_RSA, 0, null);
			loaded.ImportPublic(pub, 0, size, null);
			Assert.True(loaded.IsPublic);
			Assert.False(loaded.IsSecret);
			Assert.True(Verify(C.SB_ALGORITHM_PK_RSA, loaded, Sign(C.SB_ALGORITHM_PK_RSA, rsa, sha256), sha256));
		}

		[Fact]
		public void PlaintextKeyBlobGivesTheKeyAfterTheHeader()
		{
			// PLAINTEXTKEYBLOB, version 2, CALG_AES_128, then the key length and the 16 key bytes
			byte[] blob = new byte[8 + 4 + 16];
			blob[0] = 8; blob[1] = 2; blob[4] = 0x0E; blob[5] = 0x66;
			blob[8] = 16;
			for (int i = 0; i < 16; i++) blob[12 + i] = (byte)(0xA0 + i);
			byte[] outBuf = new byte[64];
			int outSize = outBuf.Length, blobType;
			Assert.Equal(0, SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref outBuf, ref outSize, out blobType));
			Assert.Equal(blob.AsSpan(8).ToArray(), outBuf.AsSpan(0, outSize).ToArray());
		}

		[Fact]
		public void DssKeyBlobIsReportedUnsupported()
		{
			// PUBLICKEYBLOB, version 2, CALG_DSS_SIGN, "DSS1" and a 512-bit length, the key body zero
			byte[] blob = new byte[8 + 8 + 64 * 3 + 20 + 24];
			blob[0] = 6; blob[1] = 2; blob[5] = 0x22;
			blob[8] = 0x44; blob[9] = 0x53; blob[10] = 0x53; blob[11] = 0x31; blob[13] = 2;
			byte[] outBuf = new byte[1024];
			int outSize = outBuf.Length, blobType;
			Assert.Equal(SBMSKeyBlob.__Global.SB_MSKEYBLOB_ERROR_UNSUPPORTED_ALGORITHM, SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref outBuf, ref outSize, out blobType));
		}

		[Fact]
		public void ElGamalPublicKeyCannotSign()
		{
			TElCustomCryptoKey pub = Key(C.SB_ALGORITHM_PK_ELGAMAL, 512).ClonePublic(null);
			Assert.ThrowsAny<EElCryptoProviderError>(() => Sign(C.SB_ALGORITHM_PK_ELGAMAL, pub, null));
		}

		[Fact]
		public void EcPointSetByCoordinatesReplacesThePointReadBefore()
		{
			TElCPParameters p256 = Par(P.SB_KEYPROP_EC_CURVE, C.SB_OID_EC_SECP256R1);
			TElCustomCryptoKey a = Key(EcKey, 0, p256), b = Key(EcKey, 0, p256);
			a.GetKeyProp(P.SB_KEYPROP_EC_Q, null);
			a.SetKeyProp(P.SB_KEYPROP_EC_QX, b.GetKeyProp(P.SB_KEYPROP_EC_QX, null));
			a.SetKeyProp(P.SB_KEYPROP_EC_QY, b.GetKeyProp(P.SB_KEYPROP_EC_QY, null));
			Assert.Equal(b.GetKeyProp(P.SB_KEYPROP_EC_Q, null), a.GetKeyProp(P.SB_KEYPROP_EC_Q, null));
		}

		[Fact]
		public void RandomBytesGoAtTheStartIndex()
		{
			byte[] b = new byte[48];
			Prov.RandomGenerate(ref b, 16, 32);
			Assert.Equal(new byte[16], b[..16]);
			Assert.NotEqual(new byte[16], b[32..]);
		}
	}
}
