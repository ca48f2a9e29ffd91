// Stand-in for the crypto library's SBUtils unit: algorithm ids <-> OIDs, and the certificate OIDs it names.
using System;
using C = SBConstants.__Global;

namespace SBUtils
{
	public partial class __Global
	{
		public static readonly TBufferTypeConst SB_CERT_OID_COMMON_NAME = new byte[] { 0x55, 0x04, 0x03 }; // 2.5.4.3
		public static readonly TBufferTypeConst SB_CERT_OID_EMAIL = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x09, 0x01 }; // 1.2.840.113549.1.9.1
		public static readonly TBufferTypeConst SB_CERT_OID_PERMANENT_IDENTIFIER = new byte[] { 0x2B, 0x06, 0x01, 0x05, 0x05, 0x07, 0x08, 0x03 }; // 1.3.6.1.5.5.7.8.3

		static readonly object[] FAlgorithms = {
			C.SB_ALGORITHM_CNT_RC4, C.SB_OID_RC4, C.SB_ALGORITHM_CNT_DES, C.SB_OID_DES_CBC,
			C.SB_ALGORITHM_CNT_3DES, C.SB_OID_DES_EDE3_CBC, C.SB_ALGORITHM_CNT_RC2, C.SB_OID_RC2_CBC,
			C.SB_ALGORITHM_CNT_AES128, C.SB_OID_AES128_CBC, C.SB_ALGORITHM_CNT_AES192, C.SB_OID_AES192_CBC,
			C.SB_ALGORITHM_CNT_AES256, C.SB_OID_AES256_CBC, C.SB_ALGORITHM_CNT_BLOWFISH, C.SB_OID_BLOWFISH_CBC,
			C.SB_ALGORITHM_CNT_CAST128, C.SB_OID_CAST5_CBC, C.SB_ALGORITHM_CNT_CAMELLIA128, C.SB_OID_CAMELLIA128_CBC,
			C.SB_ALGORITHM_CNT_CAMELLIA192, C.SB_OID_CAMELLIA192_CBC, C.SB_ALGORITHM_CNT_CAMELLIA256, C.SB_OID_CAMELLIA256_CBC,
			C.SB_ALGORITHM_CNT_SERPENT128, C.SB_OID_SERPENT128_CBC, C.SB_ALGORITHM_CNT_SERPENT192, C.SB_OID_SERPENT192_CBC,
			C.SB_ALGORITHM_CNT_SERPENT256, C.SB_OID_SERPENT256_CBC, C.SB_ALGORITHM_CNT_SEED, C.SB_OID_SEED,
			C.SB_ALGORITHM_CNT_RABBIT, C.SB_OID_RABBIT,
			C.SB_ALGORITHM_DGST_SHA1, C.SB_OID_SHA1, C.SB_ALGORITHM_DGST_MD5, C.SB_OID_MD5,
			C.SB_ALGORITHM_DGST_MD2, C.SB_OID_MD2, C.SB_ALGORITHM_DGST_MD4, C.SB_OID_MD4,
			C.SB_ALGORITHM_DGST_SHA256, C.SB_OID_SHA256, C.SB_ALGORITHM_DGST_SHA384, C.SB_OID_SHA384,
			C.SB_ALGORITHM_DGST_SHA512, C.SB_OID_SHA512, C.SB_ALGORITHM_DGST_SHA224, C.SB_OID_SHA224,
			C.SB_ALGORITHM_DGST_RIPEMD160, C.SB_OID_RIPEMD160,
			C.SB_ALGORITHM_MAC_HMACSHA1, C.SB_OID_RSA_HMACSHA1, C.SB_ALGORITHM_MAC_HMACSHA224, C.SB_OID_HMACSHA224,
			C.SB_ALGORITHM_MAC_HMACSHA256, C.SB_OID_HMACSHA256, C.SB_ALGORITHM_MAC_HMACSHA384, C.SB_OID_HMACSHA384,
			C.SB_ALGORITHM_MAC_HMACSHA512, C.SB_OID_HMACSHA512,
			C.SB_ALGORITHM_PK_RSA, C.SB_OID_RSAENCRYPTION, C.SB_ALGORITHM_PK_DSA, C.SB_OID_DSA,
			C.SB_ALGORITHM_PK_ECDSA, C.SB_OID_EC_KEY, C.SB_ALGORITHM_PK_DH, C.SB_OID_DH,
		};

		static readonly object[] FPKAlgorithms = {
			C.SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION, C.SB_OID_RSAENCRYPTION, C.SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION, C.SB_OID_EA_RSA,
			C.SB_CERT_ALGORITHM_ID_DSA, C.SB_OID_DSA, C.SB_CERT_ALGORITHM_ID_DSA, C.SB_OID_DSA_ALT,
			C.SB_CERT_ALGORITHM_DH_PUBLIC, C.SB_OID_DH, C.SB_CERT_ALGORITHM_ID_RSAPSS, C.SB_OID_RSAPSS,
			C.SB_CERT_ALGORITHM_ID_RSAOAEP, C.SB_OID_RSAOAEP, C.SB_CERT_ALGORITHM_EC, C.SB_OID_EC_KEY,
		};

		static readonly object[] FSigAlgorithms = {
			C.SB_CERT_ALGORITHM_MD2_RSA_ENCRYPTION, C.SB_OID_MD2_RSAENCRYPTION, C.SB_CERT_ALGORITHM_MD5_RSA_ENCRYPTION, C.SB_OID_MD5_RSAENCRYPTION,
			C.SB_CERT_ALGORITHM_SHA1_RSA_ENCRYPTION, C.SB_OID_SHA1_RSAENCRYPTION, C.SB_CERT_ALGORITHM_SHA1_RSA, C.SB_OID_SHA1_RSA,
			C.SB_CERT_ALGORITHM_ID_DSA_SHA1, C.SB_OID_DSA_SHA1, C.SB_CERT_ALGORITHM_ID_DSA_SHA1, C.SB_OID_DSA_SHA1_ALT,
			C.SB_CERT_ALGORITHM_SHA224_RSA_ENCRYPTION, C.SB_OID_SHA224_RSAENCRYPTION, C.SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION, C.SB_OID_SHA256_RSAENCRYPTION,
			C.SB_CERT_ALGORITHM_SHA384_RSA_ENCRYPTION, C.SB_OID_SHA384_RSAENCRYPTION, C.SB_CERT_ALGORITHM_SHA512_RSA_ENCRYPTION, C.SB_OID_SHA512_RSAENCRYPTION,
			C.SB_CERT_ALGORITHM_RSASIGNATURE_RIPEMD160, C.SB_OID_RSASIGNATURE_RIPEMD160, C.SB_CERT_ALGORITHM_SHA1_ECDSA, C.SB_OID_ECDSA_SHA1,
			C.SB_CERT_ALGORITHM_RECOMMENDED_ECDSA, C.SB_OID_ECDSA_RECOMMENDED, C.SB_CERT_ALGORITHM_SHA224_ECDSA, C.SB_OID_ECDSA_SHA224,
			C.SB_CERT_ALGORITHM_SHA256_ECDSA, C.SB_OID_ECDSA_SHA256, C.SB_CERT_ALGORITHM_SHA384_ECDSA, C.SB_OID_ECDSA_SHA384,
			C.SB_CERT_ALGORITHM_SHA512_ECDSA, C.SB_OID_ECDSA_SHA512, C.SB_CERT_ALGORITHM_SPECIFIED_ECDSA, C.SB_OID_ECDSA_SPECIFIED,
		};

		static readonly object[] FPBEAlgorithms = {
			C.SB_ALGORITHM_PBE_SHA1_RC4_128, C.SB_OID_PBE_SHA1_RC4_128, C.SB_ALGORITHM_PBE_SHA1_RC4_40, C.SB_OID_PBE_SHA1_RC4_40,
			C.SB_ALGORITHM_PBE_SHA1_3DES, C.SB_OID_PBE_SHA1_3DES, C.SB_ALGORITHM_PBE_SHA1_RC2_128, C.SB_OID_PBE_SHA1_RC2_128,
			C.SB_ALGORITHM_PBE_SHA1_RC2_40, C.SB_OID_PBE_SHA1_RC2_40,
			C.SB_ALGORITHM_P5_PBE_MD2_DES, C.SB_OID_PBE_MD2_DES, C.SB_ALGORITHM_P5_PBE_MD2_RC2, C.SB_OID_PBE_MD2_RC2,
			C.SB_ALGORITHM_P5_PBE_MD5_DES, C.SB_OID_PBE_MD5_DES, C.SB_ALGORITHM_P5_PBE_MD5_RC2, C.SB_OID_PBE_MD5_RC2,
			C.SB_ALGORITHM_P5_PBE_SHA1_DES, C.SB_OID_PBE_SHA1_DES, C.SB_ALGORITHM_P5_PBE_SHA1_RC2, C.SB_OID_PBE_SHA1_RC2,
			C.SB_ALGORITHM_P5_PBES2, C.SB_OID_PBES2,
		};

		static int FindAlgorithm(object[] Table, byte[] OID)
		{
			for (int i = 0; i < Table.Length; i += 2)
				if (CompareContent((TBufferTypeConst)Table[i + 1], OID)) return (int)Table[i];
			return C.SB_ALGORITHM_UNKNOWN;
		}

		static byte[] FindOID(object[] Table, int Algorithm)
		{
			for (int i = 0; i < Table.Length; i += 2)
				if ((int)Table[i] == Algorithm) return CloneBuffer((TBufferTypeConst)Table[i + 1]);
			return EmptyBuffer;
		}

		public static int GetAlgorithmByOID(byte[] OID, bool UseCryptoProvConstants)
		{
			return FindAlgorithm(FAlgorithms, OID);
		}

		public static byte[] GetOIDByAlgorithm(int Algorithm) { return FindOID(FAlgorithms, Algorithm); }

		public static int GetHashAlgorithmByOID(byte[] OID)
		{
			int a = GetAlgorithmByOID(OID, false);
			return IsHashAlgorithm(a) ? a : C.SB_ALGORITHM_UNKNOWN;
		}

		public static byte[] GetOIDByHashAlgorithm(int Algorithm)
		{
			return IsHashAlgorithm(Algorithm) ? GetOIDByAlgorithm(Algorithm) : EmptyBuffer;
		}

		public static int GetPKAlgorithmByOID(byte[] OID) { return FindAlgorithm(FPKAlgorithms, OID); }

		public static byte[] GetOIDByPKAlgorithm(int Algorithm) { return FindOID(FPKAlgorithms, Algorithm); }

		public static int GetSigAlgorithmByOID(byte[] OID) { return FindAlgorithm(FSigAlgorithms, OID); }

		public static byte[] GetOIDBySigAlgorithm(int Algorithm) { return FindOID(FSigAlgorithms, Algorithm); }

		public static int GetPBEAlgorithmByOID(byte[] OID) { return FindAlgorithm(FPBEAlgorithms, OID); }

		public static byte[] GetOIDByPBEAlgorithm(int Algorithm) { return FindOID(FPBEAlgorithms, Algorithm); }

		/// <summary>The digest a signature algorithm uses; unknown for plain public-key algorithms.</summary>
		public static int GetHashAlgorithmBySigAlgorithm(int Algorithm)
		{
			switch (Algorithm)
			{
				case C.SB_CERT_ALGORITHM_MD2_RSA_ENCRYPTION: return C.SB_ALGORITHM_DGST_MD2;
				case C.SB_CERT_ALGORITHM_MD5_RSA_ENCRYPTION: return C.SB_ALGORITHM_DGST_MD5;
				case C.SB_CERT_ALGORITHM_SHA1_RSA_ENCRYPTION:
				case C.SB_CERT_ALGORITHM_SHA1_RSA:
				case C.SB_CERT_ALGORITHM_ID_DSA_SHA1:
				case C.SB_CERT_ALGORITHM_SHA1_ECDSA:
				case C.SB_CERT_ALGORITHM_RECOMMENDED_ECDSA:
				case C.SB_CERT_ALGORITHM_SPECIFIED_ECDSA: return C.SB_ALGORITHM_DGST_SHA1;
				case C.SB_CERT_ALGORITHM_SHA224_RSA_ENCRYPTION:
				case C.SB_CERT_ALGORITHM_SHA224_ECDSA: return C.SB_ALGORITHM_DGST_SHA224;
				case C.SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION:
				case C.SB_CERT_ALGORITHM_SHA256_ECDSA: return C.SB_ALGORITHM_DGST_SHA256;
				case C.SB_CERT_ALGORITHM_SHA384_RSA_ENCRYPTION:
				case C.SB_CERT_ALGORITHM_SHA384_ECDSA: return C.SB_ALGORITHM_DGST_SHA384;
				case C.SB_CERT_ALGORITHM_SHA512_RSA_ENCRYPTION:
				case C.SB_CERT_ALGORITHM_SHA512_ECDSA: return C.SB_ALGORITHM_DGST_SHA512;
				case C.SB_CERT_ALGORITHM_RSASIGNATURE_RIPEMD160: return C.SB_ALGORITHM_DGST_RIPEMD160;
				default: return C.SB_ALGORITHM_UNKNOWN;
			}
		}

		public static bool IsSymmetricKeyAlgorithm(int Algorithm) { return Algorithm >= 0x7001 && Algorithm <= 0x70FF; }

		public static bool IsHashAlgorithm(int Algorithm) { return Algorithm >= 0x7101 && Algorithm <= 0x71FF; }

		public static bool IsMACAlgorithm(int Algorithm) { return Algorithm >= 0x7301 && Algorithm <= 0x73FF; }

		public static bool IsPublicKeyAlgorithm(int Algorithm) { return Algorithm >= 0x7401 && Algorithm <= 0x74FF; }

		public static int GetDigestSizeBits(int Algorithm)
		{
			switch (Algorithm)
			{
				case C.SB_ALGORITHM_DGST_MD2:
				case C.SB_ALGORITHM_DGST_MD4:
				case C.SB_ALGORITHM_DGST_MD5:
				case C.SB_ALGORITHM_MAC_HMACMD5: return 128;
				case C.SB_ALGORITHM_DGST_SHA1:
				case C.SB_ALGORITHM_DGST_RIPEMD160:
				case C.SB_ALGORITHM_MAC_HMACSHA1:
				case C.SB_ALGORITHM_MAC_HMACRIPEMD: return 160;
				case C.SB_ALGORITHM_DGST_SHA224:
				case C.SB_ALGORITHM_MAC_HMACSHA224: return 224;
				case C.SB_ALGORITHM_DGST_SHA256:
				case C.SB_ALGORITHM_MAC_HMACSHA256: return 256;
				case C.SB_ALGORITHM_DGST_SHA384:
				case C.SB_ALGORITHM_MAC_HMACSHA384: return 384;
				case C.SB_ALGORITHM_DGST_SHA512:
				case C.SB_ALGORITHM_MAC_HMACSHA512: return 512;
				case C.SB_ALGORITHM_CS_CRC32:
				case C.SB_ALGORITHM_MAC_UMAC32: return 32;
				case C.SB_ALGORITHM_MAC_UMAC64: return 64;
				case C.SB_ALGORITHM_MAC_UMAC96: return 96;
				case C.SB_ALGORITHM_MAC_UMAC128: return 128;
				default: return 0;
			}
		}

		/// <summary>Dotted text of an OID's content bytes.</summary>
		public static string OIDToStr(byte[] OID)
		{
			if (OID == null || OID.Length == 0) return "";
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			long v = 0;
			bool first = true;
			foreach (byte b in OID)
			{
				v = (v << 7) | (b & 0x7Fu);
				if ((b & 0x80) != 0) continue;
				if (first) { sb.Append(v < 80 ? v / 40 : 2).Append('.').Append(v < 80 ? v % 40 : v - 80); first = false; }
				else sb.Append('.').Append(v);
				v = 0;
			}
			return sb.ToString();
		}
	}
}
