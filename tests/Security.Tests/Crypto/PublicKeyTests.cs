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

		static bool Verify(int Alg, TElCustomCryptoKey K, byte[] Sig, TElCPParameters Params)
		{
			try
			{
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
	}
}
