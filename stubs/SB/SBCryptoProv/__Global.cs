// Stand-in for the crypto library's SBCryptoProv unit: algorithm, context and key property names (distinct byte strings).
using SBUtils;

namespace SBCryptoProv
{
	public partial class __Global
	{
		public const int SB_SYMMETRIC_PADDING_NONE = 0;
		public const int SB_SYMMETRIC_PADDING_PKCS5 = 1;
		public static readonly TBufferTypeConst SB_CTXPROP_PADDING_TYPE = "ctxprop-padding-type";

		public static readonly TBufferTypeConst SB_ALGPROP_BLOCK_SIZE = "algprop-block-size";
		public static readonly TBufferTypeConst SB_ALGPROP_DEFAULT_KEY_SIZE = "algprop-default-key-size";
		public static readonly TBufferTypeConst SB_ALGPROP_DIGEST_SIZE = "algprop-digest-size";
		public static readonly TBufferTypeConst SB_CTXPROP_AEAD_ASSOCIATED_DATA = "ctxprop-aead-associated-data";
		public static readonly TBufferTypeConst SB_CTXPROP_AEAD_NONCE = "ctxprop-aead-nonce";
		public static readonly TBufferTypeConst SB_CTXPROP_AEAD_TAG_SIZE = "ctxprop-aead-tag-size";
		public static readonly TBufferTypeConst SB_CTXPROP_ALGORITHM_SCHEME = "ctxprop-algorithm-scheme";
		public static readonly TBufferTypeConst SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE = "ctxprop-ccm-associated-data-size";
		public static readonly TBufferTypeConst SB_CTXPROP_CCM_PAYLOAD_SIZE = "ctxprop-ccm-payload-size";
		public static readonly TBufferTypeConst SB_CTXPROP_CTR_LITTLE_ENDIAN = "ctxprop-ctr-little-endian";
		public static readonly TBufferTypeConst SB_CTXPROP_EC_PLAIN_ECDSA = "ctxprop-ec-plain-ecdsa";
		public static readonly TBufferTypeConst SB_CTXPROP_HASH_ALGORITHM = "ctxprop-hash-algorithm";
		public static readonly TBufferTypeConst SB_CTXPROP_HASH_FUNC_OID = "ctxprop-hash-func-oid";
		public static readonly TBufferTypeConst SB_CTXPROP_INPUT_IS_HASH = "ctxprop-input-is-hash";
		public static readonly TBufferTypeConst SB_CTXPROP_MGF_ALGORITHM = "ctxprop-mgf-algorithm";
		public static readonly TBufferTypeConst SB_CTXPROP_SALT_SIZE = "ctxprop-salt-size";
		public static readonly TBufferTypeConst SB_CTXPROP_SKIP_KEYSTREAM_BYTES = "ctxprop-skip-keystream-bytes";
		public static readonly TBufferTypeConst SB_CTXPROP_STR_LABEL = "ctxprop-str-label";
		public static readonly TBufferTypeConst SB_CTXPROP_TRAILER_FIELD = "ctxprop-trailer-field";
		public static readonly TBufferTypeConst SB_CTXPROP_USE_ALGORITHM_PREFIX = "ctxprop-use-algorithm-prefix";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_G = "keyprop-dh-g";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_P = "keyprop-dh-p";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_PEER_Y = "keyprop-dh-peer-y";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_X = "keyprop-dh-x";
		public static readonly TBufferTypeConst SB_KEYPROP_DH_Y = "keyprop-dh-y";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_G = "keyprop-dsa-g";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_P = "keyprop-dsa-p";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_Q = "keyprop-dsa-q";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_QBITS = "keyprop-dsa-qbits";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_STRICT_VALIDATION = "keyprop-dsa-strict-validation";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_X = "keyprop-dsa-x";
		public static readonly TBufferTypeConst SB_KEYPROP_DSA_Y = "keyprop-dsa-y";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_A = "keyprop-ec-a";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_B = "keyprop-ec-b";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_BP = "keyprop-ec-bp";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_COMPRESS_POINTS = "keyprop-ec-compress-points";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_CURVE = "keyprop-ec-curve";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_CURVE_INT = "keyprop-ec-curve-int";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_D = "keyprop-ec-d";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_FIELD = "keyprop-ec-field";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_FIELD_BITS = "keyprop-ec-field-bits";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_FIELD_INT = "keyprop-ec-field-int";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_FIELD_TYPE = "keyprop-ec-field-type";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_FIELD_TYPE_INT = "keyprop-ec-field-type-int";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_H = "keyprop-ec-h";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_HYBRID_POINTS = "keyprop-ec-hybrid-points";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_K1 = "keyprop-ec-k1";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_K2 = "keyprop-ec-k2";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_K3 = "keyprop-ec-k3";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_M = "keyprop-ec-m";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_N = "keyprop-ec-n";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_P = "keyprop-ec-p";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_Q = "keyprop-ec-q";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_QX = "keyprop-ec-qx";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_QY = "keyprop-ec-qy";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_SEED = "keyprop-ec-seed";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_SUBGROUP_BITS = "keyprop-ec-subgroup-bits";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_X = "keyprop-ec-x";
		public static readonly TBufferTypeConst SB_KEYPROP_EC_Y = "keyprop-ec-y";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_G = "keyprop-elgamal-g";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_P = "keyprop-elgamal-p";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_X = "keyprop-elgamal-x";
		public static readonly TBufferTypeConst SB_KEYPROP_ELGAMAL_Y = "keyprop-elgamal-y";
		public static readonly TBufferTypeConst SB_KEYPROP_HASH_ALGORITHM = "keyprop-hash-algorithm";
		public static readonly TBufferTypeConst SB_KEYPROP_KEYFORMAT = "keyprop-keyformat";
		public static readonly TBufferTypeConst SB_KEYPROP_MGF_ALGORITHM = "keyprop-mgf-algorithm";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_ID = "keyprop-pkcs11-id";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_KEY_HANDLE = "keyprop-pkcs11-key-handle";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_SESSION_HANDLE = "keyprop-pkcs11-session-handle";
		public static readonly TBufferTypeConst SB_KEYPROP_PKCS11_SUBJECT = "keyprop-pkcs11-subject";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_D = "keyprop-rsa-d";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_E = "keyprop-rsa-e";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_M = "keyprop-rsa-m";
		public static readonly TBufferTypeConst SB_KEYPROP_RSA_RAWKEY = "keyprop-rsa-rawkey";
		public static readonly TBufferTypeConst SB_KEYPROP_SALT_SIZE = "keyprop-salt-size";
		public static readonly TBufferTypeConst SB_KEYPROP_STRLABEL = "keyprop-strlabel";
		public static readonly TBufferTypeConst SB_KEYPROP_TRAILER_FIELD = "keyprop-trailer-field";
		public static readonly TBufferTypeConst SB_KEYPROP_WIN32_CONTAINERNAME = "keyprop-win32-containername";
	}
}
