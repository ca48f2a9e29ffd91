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

		// GCM test case 2 (zero key, zero 96-bit nonce, one zero block): ciphertext then tag.
		[Fact]
		public void AesGcmKnownAnswer()
		{
			TElSymmetricKeyMaterial km = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
			km.Key = new byte[16];
			TElSymmetricCrypto c = new TElSymmetricCrypto(C.SB_ALGORITHM_CNT_AES128, TSBSymmetricCryptoMode.cmGCM, (TElCustomCryptoProvider)null);
			c.KeyMaterial = km;
			c.Nonce = new byte[12];
			c.TagSize = 16;
			byte[] o = null;
			int n = 0;
			c.EncryptAEAD(null, 0, 0, new byte[16], 0, 16, ref o, 0, ref n);
			o = new byte[n];
			c.EncryptAEAD(null, 0, 0, new byte[16], 0, 16, ref o, 0, ref n);
			Assert.Equal("0388DACE60B6A392F328C2B971B2FE78AB6E47D42CEC13BDF53A67B21257BDDF", Convert.ToHexString(o, 0, n));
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
		public void WrongKeyLengthIsRefused()
		{
			Assert.ThrowsAny<EElCryptoProviderError>(() => Run(C.SB_ALGORITHM_CNT_AES128, TSBSymmetricCryptoMode.cmECB, "0011223344", null, new byte[16], true));
		}
	}
}
