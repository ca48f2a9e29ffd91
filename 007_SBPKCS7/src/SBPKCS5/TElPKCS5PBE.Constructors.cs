/*
 * Builds a PBE object in one of two ways. The first takes an algorithm OID with its DER
 * parameters, picks PBES1 or PBES2 from the scheme table entry at the OID's index, and parses the
 * parameters into the fields. The second takes a cipher constant, fills the fields with defaults
 * and a random salt (plus a random IV for PBES2), then serializes its own parameters. Either way
 * FIndex, FVersion, FEncryptionAlgorithm and FEncryptionAlgorithmParams are set before the
 * constructor returns, and Encrypt and Decrypt dispatch on them.
 */
using SBUtils;
using SBConstants;
using SBASN1Tree;
namespace SBPKCS5
{
	public partial class TElPKCS5PBE : TSBDisposableBase
	{
		public TElPKCS5PBE(byte[] OID, byte[] Params)
		{
			// FindAlgIndexByOID returns -1 when the OID is not in the supported table, and the
			// check below rejects that before FIndex is used to index any table.
			FIndex = this.FindAlgIndexByOID(OID);

			if (FIndex < 0)
				throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.OIDToStr(OID));

			FEncryptionAlgorithm = OID;
			FEncryptionAlgorithmParams = Params;

			// The scheme table entry at FIndex, not the OID itself, decides how the parameters are
			// read: as a PBES1 salt and count, or as PBES2 KDF and cipher identifiers.
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == (int)(TSB_PKCS5_ENCRYPTION_SCHEME.esPBES1))
			{
				ProcessPBES1Params(Params);
				FVersion = TSBPKCS5Version.sbP5v1;
			}
			else
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == (int)(TSB_PKCS5_ENCRYPTION_SCHEME.esPBES2))
			{
				ProcessPBES2Params(Params);
				FVersion = TSBPKCS5Version.sbP5v2;
			}
			else
				throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex]));
		}

		
		/// <summary>
		/// HashAlg is not read, and the hash is SHA-1 on both paths. UseNewVersion selects PBES2
		/// with PBKDF2 over HMAC-SHA1 and accepts DES, 3DES, RC2 and three AES sizes. Otherwise the
		/// object uses PBES1 with PBKDF1 over SHA-1 and accepts only DES and RC2.
		/// </summary>
		public TElPKCS5PBE(int StreamAlg, int HashAlg, bool UseNewVersion = true)
		{
			if (UseNewVersion)
			{
				// Row 6 is used for every PBES2 object this constructor builds, and its OID
				// becomes FEncryptionAlgorithm at the end.
				FIndex = 6;

				// Key lengths are in bytes: DES 8, 3DES 24, RC2 16, AES 16, 24 or 32.
				switch (StreamAlg)
				{
					case SBConstants.__Global.SB_ALGORITHM_CNT_DES:
					{
						FKeyLength = 8;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_DES;
						break;
					}

					case SBConstants.__Global.SB_ALGORITHM_CNT_3DES:
					{
						FKeyLength = 24;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_EDE3_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_3DES;
						break;
					}

					case SBConstants.__Global.SB_ALGORITHM_CNT_RC2:
					{
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_RC2;
						break;
					}

					case SBConstants.__Global.SB_ALGORITHM_CNT_AES128:
					{
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_AES128_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_AES128;
						break;
					}

					case SBConstants.__Global.SB_ALGORITHM_CNT_AES192:
					{
						FKeyLength = 24;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_AES192_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_AES192;
						break;
					}

					case SBConstants.__Global.SB_ALGORITHM_CNT_AES256:
					{
						FKeyLength = 32;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_AES256_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_AES256;
						break;
					}

					default:
						throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(StreamAlg));
				}

				FKeyDerivationFunction = (int)(TSB_PKCS5_KEY_DERIVATION_FUNCTION.kdPBKDF2);

				FPseudoRandomFunction = (int)(TSB_PKCS5_PSEUDO_RANDOM_FUNCTION.prfHMAC_SHA1);
				FPseudoRandomFunctionSize = 20;

				FHashFunction = (int)(TSB_PKCS5_MSG_DIGEST_FUNCTION.dfSHA1);

				// AES gets a 16-byte IV and the other ciphers an 8-byte IV. The IV is filled with
				// fresh random bytes for each object.
				int IVSize = ((StreamAlg == SBConstants.__Global.SB_ALGORITHM_CNT_AES128) || (StreamAlg == SBConstants.__Global.SB_ALGORITHM_CNT_AES192) || (StreamAlg == SBConstants.__Global.SB_ALGORITHM_CNT_AES256)) ? 16 : 8;
				SBUtils.__Global.SetLength(ref FIV, IVSize);
				SBUtils.__Global.SBRndGenerate(FIV, 0, IVSize);
			
				FVersion = TSBPKCS5Version.sbP5v2;

				TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();

				try
				{
					Tag.TagId = 0x30;
				}
				finally
				{
					object Obj = Tag;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			else
			{
				switch (StreamAlg)
				{
					case SBConstants.__Global.SB_ALGORITHM_CNT_DES:
					{
						FKeyLength = 8;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_DES_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_DES;
						// The PBES1 row depends on the cipher, row 2 for DES and row 5 for RC2,
						// and that row's OID is what gets written out.
						FIndex = 2;
						break;
					}

					case SBConstants.__Global.SB_ALGORITHM_CNT_RC2:
					{
						FKeyLength = 16;
						FSymmetricAlgorithm = (byte[])SBConstants.__Global.SB_OID_RC2_CBC;
                        FAlgorithm = SBConstants.__Global.SB_ALGORITHM_CNT_RC2;
						FIndex = 5;
						break;
					}

					default:
						throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(StreamAlg));
				}

				FKeyDerivationFunction = (int)(TSB_PKCS5_KEY_DERIVATION_FUNCTION.kdPBKDF1);
				FHashFunction = (int)(TSB_PKCS5_MSG_DIGEST_FUNCTION.dfSHA1);
				FVersion = TSBPKCS5Version.sbP5v1;
			}
		
			// Every path that reaches here has set FIndex, so the outer OID comes from the row
			// chosen above.
			FEncryptionAlgorithm = (byte[])__Global.SB_PKCS5_SUPPORTED_OIDs[FIndex];

			// Defaults are 2048 iterations and a random 8-byte salt, which is the only salt size
			// PBES1 parsing and PBKDF1 accept.
			FIterationCount = 2048;
			SBUtils.__Global.SetLength(ref FSalt, 8);
			SBUtils.__Global.SBRndGenerate(FSalt, 0, 8);
		
			// This runs last because WriteESParams reads FVersion, FSalt, FIterationCount, FIV and
			// FKeyLength, all set above.
			FEncryptionAlgorithmParams = this.WriteESParams();
		}
	}
}
