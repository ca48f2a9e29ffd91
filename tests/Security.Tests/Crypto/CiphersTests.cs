using System;
using SBCryptoProv;
using SBSymmetricCrypto;
using Xunit;
using C = SBConstants.__Global;

namespace Security.Tests.Crypto
{
	public class CiphersTests
	{
		static byte[] Run(int Alg, TSBSymmetricCryptoMode Mode, string Key, string IV, byte[] Data, bool Encrypt, TSBSymmetricCipherPadding Padding = TSBSymmetricCipherPadding.cpNone)
		{
			TElSymmetricKeyMaterial km = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
			km.Key = Convert.FromHexString(Key);
			if (IV != null)
				km.IV = Convert.FromHexString(IV);
			TElSymmetricCrypto c = new TElSymmetricCrypto(Alg, Mode, (TElCustomCryptoProvider)null);
			c.KeyMaterial = km;
			c.Padding = Padding;
			byte[] o = null;
			int n = 0;
			if (Encrypt)
			{
				c.Encrypt(Data, 0, Data.Length, ref o, 0, ref n);
				o = new byte[n];
				c.Encrypt(Data, 0, Data.Length, ref o, 0, ref n);
			}
			else
			{
				c.Decrypt(Data, 0, Data.Length, ref o, 0, ref n);
				o = new byte[n];
				c.Decrypt(Data, 0, Data.Length, ref o, 0, ref n);
			}
			Array.Resize(ref o, n);
			return o;
		}

		// Published test vectors (FIPS-197, FIPS 46 worked example, SP 800-67, Schneier, Twofish paper,
		// RFC 2144, RFC 3713, RFC 4269, RFC 2268, RFC 4503, the RC4 "Key"/"Plaintext" vector).
		[Theory]
		[InlineData(C.SB_ALGORITHM_CNT_AES128, "000102030405060708090A0B0C0D0E0F", "00112233445566778899AABBCCDDEEFF", "69C4E0D86A7B0430D8CDB78070B4C55A")]
		[InlineData(C.SB_ALGORITHM_CNT_DES, "133457799BBCDFF1", "0123456789ABCDEF", "85E813540F0AB405")]
		[InlineData(C.SB_ALGORITHM_CNT_3DES, "0123456789ABCDEF23456789ABCDEF01456789ABCDEF0123", "5468652071756663", "A826FD8CE53B855F")]
		[InlineData(C.SB_ALGORITHM_CNT_BLOWFISH, "0000000000000000", "0000000000000000", "4EF997456198DD78")]
		[InlineData(C.SB_ALGORITHM_CNT_TWOFISH128, "00000000000000000000000000000000", "00000000000000000000000000000000", "9F589F5CF6122C32B6BFEC2F2AE8C35A")]
		[InlineData(C.SB_ALGORITHM_CNT_CAST128, "0123456712345678234567893456789A", "0123456789ABCDEF", "238B4FE5847E44B2")]
		[InlineData(C.SB_ALGORITHM_CNT_CAMELLIA128, "0123456789ABCDEFFEDCBA9876543210", "0123456789ABCDEFFEDCBA9876543210", "67673138549669730857065648EABE43")]
		[InlineData(C.SB_ALGORITHM_CNT_SEED, "00000000000000000000000000000000", "000102030405060708090A0B0C0D0E0F", "5EBAC6E0054E166819AFF1CC6D346CDB")]
		[InlineData(C.SB_ALGORITHM_CNT_RC2, "FFFFFFFFFFFFFFFF", "FFFFFFFFFFFFFFFF", "278B27E42E2F0D49")]
		[InlineData(C.SB_ALGORITHM_CNT_RC4, "4B6579", "506C61696E74657874", "BBF316E8D940AF0AD3")]
		[InlineData(C.SB_ALGORITHM_CNT_RABBIT, "00000000000000000000000000000000", "00000000000000000000000000000000", "02F74A1C26456BF5ECD6A536F05457B1")]
		public void BlockCipherKnownAnswer(int Alg, string Key, string Plain, string Cipher)
		{
			byte[] enc = Run(Alg, TSBSymmetricCryptoMode.cmECB, Key, null, Convert.FromHexString(Plain), true);
			Assert.Equal(Cipher, Convert.ToHexString(enc));
			Assert.Equal(Plain, Convert.ToHexString(Run(Alg, TSBSymmetricCryptoMode.cmECB, Key, null, enc, false)));
		}

		// SP 800-38A F.2.1 (CBC) and F.5.1 (CTR), first block.
		[Theory]
		[InlineData(TSBSymmetricCryptoMode.cmCBC, "000102030405060708090A0B0C0D0E0F", "7649ABAC8119B246CEE98E9B12E9197D")]
		[InlineData(TSBSymmetricCryptoMode.cmCTR, "F0F1F2F3F4F5F6F7F8F9FAFBFCFDFEFF", "874D6191B620E3261BEF6864990DB6CE")]
		public void AesModesKnownAnswer(TSBSymmetricCryptoMode Mode, string IV, string Cipher)
		{
			byte[] enc = Run(C.SB_ALGORITHM_CNT_AES128, Mode, "2B7E151628AED2A6ABF7158809CF4F3C", IV, Convert.FromHexString("6BC1BEE22E409F96E93D7E117393172A"), true);
			Assert.Equal(Cipher, Convert.ToHexString(enc));
		}

		// AES-128 in an AEAD mode with a 16-byte tag, through the cipher class.
		static TElSymmetricCrypto AesAead(TSBSymmetricCryptoMode Mode, byte[] Key, byte[] Nonce)
		{
			TElSymmetricKeyMaterial km = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
			km.Key = Key;
			TElSymmetricCrypto c = new TElSymmetricCrypto(C.SB_ALGORITHM_CNT_AES128, Mode, (TElCustomCryptoProvider)null);
			c.KeyMaterial = km;
			c.Nonce = Nonce;
			c.TagSize = 16;
			return c;
		}

		// AES-128 through the built-in cipher itself.
		static SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto BuiltInAes(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode, byte[] Key, byte[] Nonce)
		{
			SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto c = new SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory().CreateInstance(C.SB_ALGORITHM_CNT_AES128, Mode);
			SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoKey k = new SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoKey(SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider());
			k.Value = Key;
			c.KeyMaterial = k;
			c.Nonce = Nonce;
			return c;
		}

		// GCM test case 2 (zero key, zero 96-bit nonce, one zero block): ciphertext then tag.
		[Fact]
		public void AesGcmKnownAnswer()
		{
			TElSymmetricCrypto c = AesAead(TSBSymmetricCryptoMode.cmGCM, new byte[16], new byte[12]);
			byte[] o = null;
			int n = 0;
			c.EncryptAEAD(null, 0, 0, new byte[16], 0, 16, ref o, 0, ref n);
			o = new byte[n];
			c.EncryptAEAD(null, 0, 0, new byte[16], 0, 16, ref o, 0, ref n);
			Assert.Equal("0388DACE60B6A392F328C2B971B2FE78AB6E47D42CEC13BDF53A67B21257BDDF", Convert.ToHexString(o, 0, n));
		}

		// CCM takes both lengths at init: a second message of another length on the same object
		// must match .NET's AES-CCM as well.
		[Fact]
		public void AesCcmSecondMessageOnTheSameObject()
		{
			byte[] key = Convert.FromHexString("000102030405060708090A0B0C0D0E0F"), nonce = Convert.FromHexString("101112131415161718191A1B");
			TElSymmetricCrypto c = AesAead(TSBSymmetricCryptoMode.cmCCM, key, nonce);
			foreach (int len in new[] { 16, 20 })
			{
				byte[] plain = new byte[len], cipher = new byte[len], tag = new byte[16];
				for (int i = 0; i < len; i++)
					plain[i] = (byte)i;
				using (System.Security.Cryptography.AesCcm net = new System.Security.Cryptography.AesCcm(key))
					net.Encrypt(nonce, plain, cipher, tag);
				byte[] o = new byte[len + 16];
				int n = o.Length;
				c.EncryptAEAD(null, 0, 0, plain, 0, len, ref o, 0, ref n);
				Assert.Equal(Convert.ToHexString(cipher) + Convert.ToHexString(tag), Convert.ToHexString(o, 0, n));
			}
		}

		// The same vector through the built-in GCM cipher with no tag size set: the tag is one block.
		[Fact]
		public void BuiltInGcmTagDefaultsToOneBlock()
		{
			SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto c = BuiltInAes(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmGCM, new byte[16], new byte[12]);
			c.InitializeEncryption();
			c.AssociatedData = false;
			byte[] o = new byte[64];
			int n = o.Length, m;
			c.EncryptUpdate(new byte[16], 0, 16, ref o, 0, ref n);
			m = o.Length - n;
			c.FinalizeEncryption(ref o, n, ref m);
			Assert.Equal("0388DACE60B6A392F328C2B971B2FE78AB6E47D42CEC13BDF53A67B21257BDDF", Convert.ToHexString(o, 0, n + m));
		}

		// CCM from .NET's AesCcm, decrypted from a stream by the cipher class and by the built-in
		// cipher; an altered tag must be refused.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CcmStreamDecryptionRefusesAnAlteredTag(bool BuiltIn)
		{
			byte[] key = new byte[16], nonce = new byte[12], plain = System.Text.Encoding.ASCII.GetBytes("sixteen bytes ok"), ct = new byte[16], tag = new byte[16];
			new System.Security.Cryptography.AesCcm(key).Encrypt(nonce, plain, ct, tag);
			byte[] sealedData = [.. ct, .. tag];
			Func<byte[], byte[]> decrypt = Input =>
			{
				System.IO.MemoryStream o = new System.IO.MemoryStream();
				if (BuiltIn)
				{
					SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto b = BuiltInAes(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCCM, key, nonce);
					b.TagSize = 16;
					b.PayloadSize = 16;
					b.Decrypt(new System.IO.MemoryStream(Input), o, 0);
					return o.ToArray();
				}
				TElSymmetricCrypto c = AesAead(TSBSymmetricCryptoMode.cmCCM, key, nonce);
				c.PayloadSize = 16;
				c.Decrypt(new System.IO.MemoryStream(Input), o, 0);
				return o.ToArray();
			};
			Assert.Equal(plain, decrypt(sealedData));
			sealedData[^1] ^= 1;
			Assert.ThrowsAny<Exception>(() => decrypt(sealedData));
		}

		[Fact]
		public void Pkcs5PaddingAddsAFullBlockAndIsRemoved()
		{
			byte[] data = new byte[32];
			byte[] enc = Run(C.SB_ALGORITHM_CNT_AES256, TSBSymmetricCryptoMode.cmCBC, new string('1', 64), new string('2', 32), data, true, TSBSymmetricCipherPadding.cpPKCS5);
			Assert.Equal(48, enc.Length);
			Assert.Equal(data, Run(C.SB_ALGORITHM_CNT_AES256, TSBSymmetricCryptoMode.cmCBC, new string('1', 64), new string('2', 32), enc, false, TSBSymmetricCipherPadding.cpPKCS5));
		}

		[Fact]
		public void ModeIsKnownBeforeTheCipherStarts()
		{
			Assert.Equal(TSBSymmetricCryptoMode.cmCTR, new TElSymmetricCrypto(C.SB_ALGORITHM_CNT_AES128, TSBSymmetricCryptoMode.cmCTR, (TElCustomCryptoProvider)null).Mode);
		}

		[Fact]
		public void WrongKeyLengthIsRefused()
		{
			Assert.ThrowsAny<EElCryptoProviderError>(() => Run(C.SB_ALGORITHM_CNT_AES128, TSBSymmetricCryptoMode.cmECB, "0011223344", null, new byte[16], true));
		}
	}
}
