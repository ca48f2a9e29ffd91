/*
 * Implements PKCS #5 password-based encryption in two forms: PBES1, whose PBKDF1 key comes from
 * repeated hashing, and PBES2, whose PBKDF2 key is built from HMAC-SHA1. The parsing methods turn
 * DER parameters into the shared fields: salt, iteration count, key length, IV, and the cipher and
 * hash identifiers. WriteES1Params and WriteES2Params turn those fields back into DER. To encrypt
 * or decrypt, DeriveKeyKDF1 or DeriveKeyKDF2 derives key bytes from the password, and a block
 * cipher from the symmetric factory is keyed and run over the buffer. When parsing PBES2, the KDF
 * parameters must be handled before the cipher parameters, because the cipher step sets FKeyLength
 * after the KDF step may already have set it.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBASN1Tree;
using SBHashFunction;
using SBSymmetricCrypto;
using SBRC2;
using SBPKCS7;

namespace SBPKCS5
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)] 
	public partial class TElPKCS5PBE : TSBDisposableBase
	{
		/// <summary>
		/// Block cipher constant that is passed to the symmetric factory.
		/// </summary>
		private int FAlgorithm;
		/// <summary>
		/// Length of the derived key in bytes; RC2 parameters carry this value in bits.
		/// </summary>
		private int FKeyLength;
		private int FIterationCount;
		/// <summary>
		/// PBES1 parsing and PBKDF1 require the salt to be exactly 8 bytes, while PBKDF2 parsing
		/// accepts any length.
		/// </summary>
		private byte[] FSalt;
		private int FKeyDerivationFunction;
		private int FPseudoRandomFunction;
		/// <summary>
		/// Output size in bytes of one PRF call, 20 for HMAC-SHA1. PBKDF2 uses it as its block
		/// size.
		/// </summary>
		private int FPseudoRandomFunctionSize;
		private int FHashFunction;
		/// <summary>
		/// The row this object uses in the global PKCS5 tables of OIDs, schemes, hash functions and
		/// block functions.
		/// </summary>
		private int FIndex;
		/// <summary>
		/// IV for PBES2, either taken from the cipher parameters or generated at random. PBES1
		/// takes its IV from the derived key instead.
		/// </summary>
		private byte[] FIV;
		/// <summary>
		/// Outer PBE algorithm OID; FEncryptionAlgorithmParams holds the matching DER parameters.
		/// </summary>
		private byte[] FEncryptionAlgorithm;
		private byte[] FEncryptionAlgorithmParams;
		/// <summary>
		/// Inner cipher OID, used only in PBES2 parameters.
		/// </summary>
		private byte[] FSymmetricAlgorithm;
		private TSBPKCS5Version FVersion;

		/// <summary>
		/// PBKDF1: hashes password || salt, then hashes each digest again until FIterationCount
		/// hashes have been made, and truncates the result to Size bytes.
		/// </summary>
		private void DeriveKeyKDF1(byte[] Password, int Size, ref byte[] Key)
		{
			int DigestSize;

			try
			{
				DigestSize = TElHashFunction.GetDigestSizeBits(FHashFunction, null);
			}
			catch(EElHashFunctionUnsupportedError e)
			{
				throw new EElPKCS5UnsupportedError(e.Message);
			}

			// GetDigestSizeBits returns bits, so >> 3 converts to bytes. SHA-1 gives 160 >> 3 =
			// 20, which covers the 16 bytes PBES1 asks for.
			if ((DigestSize >> 3) < Size)
				throw new EElPKCS5InternalError("Digest too short");
			if (FSalt == null || FSalt.Length != 8 || FIterationCount <= 0)
				throw new EElPKCS5InvalidParameterError("Invalid salt or iteration count");
			TElHashFunction HashObj;
			try
			{
				HashObj = new TElHashFunction(FHashFunction, (SBCryptoProv.TElCustomCryptoProvider)null);
			}
			catch(EElHashFunctionUnsupportedError e)
			{
				throw new EElPKCS5UnsupportedError(e.Message);
			}

			try
			{
				try
				{
					// The first pass hashes password || salt, and each later pass hashes the
					// previous digest, so Key ends as the digest from the last pass.
					Key = (byte[])((TBufferTypeConst)Password + FSalt);
					for (int I = 0; I <= FIterationCount - 1; I++)
					{
						HashObj.Reset();
						HashObj.Update(Key, 0, Key == null ? 0 : Key.Length);
						Key = HashObj.Finish();
					}
				}
				finally
				{
					object Obj = HashObj;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			catch
			{
				throw new EElPKCS5InternalError("Internal error");
			}

			// Truncation keeps the first Size bytes, so a 20-byte SHA-1 digest becomes a 16-byte
			// result.
			SBUtils.__Global.SetLength(ref Key, Size);
		}

		/// <summary>
		/// PBKDF2: builds ceil(Size / HashSize) blocks, each the XOR of FIterationCount chained PRF
		/// outputs, then concatenates them and truncates to Size.
		/// </summary>
		private void DeriveKeyKDF2(byte[] Password, int Size, ref byte[] Key)
		{
			int HashSize;
			int Counts;
			byte[] U = null;
			byte[] T = null;

			try
			{
				try
				{
					HashSize = this.FPseudoRandomFunctionSize;
					// Integer ceiling of Size / HashSize. A 32-byte AES-256 key with 20-byte
					// blocks gives (31 / 20) + 1 = 2 blocks, and the 40 bytes are cut to 32.
					Counts = ((Size - 1) / HashSize) + 1;
				}
				catch(EElHashFunctionUnsupportedError e)
				{
					throw new EElPKCS5UnsupportedError(e.Message);
				}

				SBUtils.__Global.SetLength(ref Key, 0);

				for (int Count = 1; Count <= Counts; Count++)
				{
					SBUtils.__Global.SetLength(ref T, HashSize);
					// T starts as all zeros, so the first XOR simply copies U1.
					SBUtils.__Global.FillChar(T, HashSize, 0, 0);
					// U1 is the PRF of salt || the big-endian block index, counting from 1; each
					// later U is the PRF of the previous U.
					U = (byte[])((TBufferTypeConst)FSalt + GetByteArrayFromIntBE(Count));

					for (int I = 0; I <= FIterationCount - 1; I++)
					{
						// The password is the HMAC key and the previous U is the message;
						// PRFHMACSHA1 turns the password string back into bytes.
						U = PRF(SBUtils.__Global.StringOfBytes(Password), U);

						for (int J = 0; J <= U.Length - 1; J++)
							T[J] = (byte)(T[J] ^ U[J]);
					}

					// Blocks are appended in index order before the final truncation.
					Key = (byte[])((TBufferTypeConst)Key + T);
				}

				SBUtils.__Global.SetLength(ref Key, Size);
			}
			finally
			{
				U = null;
				T = null;
			}
		}

		/// <summary>
		/// A linear scan that returns the first matching row, or -1 if none matches.
		/// </summary>
		private int FindAlgIndexByOID(byte[] OID)
		{
                int result = -1;
                for (int i = 0; i < __Global.SB_PKCS5_SUPPORTED_COUNT; i++)
                {
                    if (SBUtils.__Global.CompareContent(__Global.SB_PKCS5_SUPPORTED_OIDs[i], OID))
                    {
                        result = i;
                        break;
                    }
                }
                return result;
		}

		/// <summary>
		/// LoadFromBuffer places the parsed DER under Seq. Its single child must be SEQUENCE {
		/// OCTET STRING salt, INTEGER iterations }, and any other shape throws.
		/// </summary>
		private void ProcessPBES1Params(byte[] Params)
		{
			TElASN1ConstrainedTag Seq = new TElASN1ConstrainedTag();

			try
			{
				if (!Seq.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				if ((Seq.Count != 1) || !Seq.GetField(0).CheckType((byte)0x30, true) ||
					(((TElASN1ConstrainedTag)Seq.GetField(0)).Count != 2) ||
					!((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(0).CheckType((byte)0x04, false) ||
					!((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(1).CheckType((byte)0x02, false))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				FSalt = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(0)).Content;
				FIterationCount = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(1));

				// The salt must be exactly 8 bytes and the count positive, the same rule
				// DeriveKeyKDF1 checks again.
				if ((FSalt == null) || (FSalt.Length != 8) || (FIterationCount <= 0))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				// In PBES1 the OID fixes both hash and cipher, so both come from the tables at
				// FIndex rather than from the parameters.
				FHashFunction = __Global.SB_PKCS5_HASH_FUNCTIONS[FIndex];
				FAlgorithm = __Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex];
			}
			finally
			{
				object Obj = Seq;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
		}

		/// <summary>
		/// Expects SEQUENCE { KDF AlgorithmIdentifier, encryption AlgorithmIdentifier }. Each
		/// identifier is split into an OID and its parameters, and both are then parsed.
		/// </summary>
		private void ProcessPBES2Params(byte[] Params)
		{
			TElASN1ConstrainedTag Seq = new TElASN1ConstrainedTag();
            TElASN1ConstrainedTag Tag;

			byte[] KDFOID = null;
			byte[] KDFParams = null;
			byte[] ESOID = null;
			byte[] ESParams = null;

			try
			{
				if (!Seq.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				if ((Seq.Count != 1) || !Seq.GetField(0).CheckType((byte)0x30, true) ||
					(((TElASN1ConstrainedTag)Seq.GetField(0)).Count != 2) ||
					!((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(0).CheckType((byte)0x30, true) ||
					!((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(1).CheckType((byte)0x30, true))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				Tag = ((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(0) as TElASN1ConstrainedTag;

				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag,
					ref KDFOID, ref KDFParams, false) != 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				Tag = ((TElASN1ConstrainedTag)Seq.GetField(0)).GetField(1) as TElASN1ConstrainedTag;

				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag, ref
					ESOID, ref ESParams, false) != 0)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				// The order matters: ProcessESParams sets FKeyLength after ProcessPBKDF2Params may
				// have set it from the optional keyLength field.
				ProcessKDFParams(KDFOID, KDFParams);
				ProcessESParams(ESOID, ESParams);
			}
			finally
			{
				object Obj = Seq;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
		}

		/// <summary>
		/// PBES1 derives 16 bytes: bytes 0-7 are the cipher key and bytes 8-15 are the IV.
		/// </summary>
		private void DecryptPBES1(byte[] InBuffer, int InStartIndex, int InCount,
			byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] Key = null;

			// PBES1 always derives 16 bytes, whatever the cipher, because that covers an 8-byte
			// key plus an 8-byte IV.
			DeriveKeyKDF1(SBUtils.__Global.BytesOfString(Password), 16, ref Key);

			byte[] Key1 = null;
			byte[] Key2 = null;

			TElSymmetricCryptoFactory Fact = new TElSymmetricCryptoFactory();
			TElSymmetricKeyMaterial CryptoMaterial = new TElSymmetricKeyMaterial(null);
			object Obj;

			try
			{
				SBUtils.__Global.SetLength(ref Key1, 8);
				SBUtils.__Global.SetLength(ref Key2, 8);

				SBUtils.__Global.Move(Key, 0, Key1, 0, 8);
				SBUtils.__Global.Move(Key, 8, Key2, 0, 8);

				// A null instance means the factory has no implementation for FAlgorithm.
				TElSymmetricCrypto CryptoObj = Fact.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);

				if (CryptoObj == null)
					throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex]));

				CryptoMaterial.Key = Key1;
				CryptoMaterial.IV = Key2;

				try
				{
					CryptoObj.KeyMaterial = CryptoMaterial;
					CryptoObj.Decrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					Obj = CryptoObj;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				Obj = Fact;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Obj = CryptoMaterial;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Key = null;
				Key1 = null;
				Key2 = null;
			}
		}

		/// <summary>
		/// Only PBKDF2 is accepted here. The key is FKeyLength bytes long, and the IV is FIV as
		/// parsed or generated.
		/// </summary>
		private void DecryptPBES2(byte[] InBuffer, int InStartIndex, int InCount,
			byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] Key = null;

			try
			{
				if (FKeyDerivationFunction == (int)(TSB_PKCS5_KEY_DERIVATION_FUNCTION.kdPBKDF2))
					DeriveKeyKDF2(SBUtils.__Global.BytesOfString(Password), FKeyLength, ref Key);
				else
					throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(FKeyDerivationFunction));

				TElSymmetricCryptoFactory Fact = new TElSymmetricCryptoFactory();
				TElSymmetricKeyMaterial CryptoMaterial = new TElSymmetricKeyMaterial(null);
				object Obj;

				try
				{
					TElSymmetricCrypto CryptoObj = Fact.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);

					if (CryptoObj == null)
						throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex]));

					CryptoMaterial.Key = Key;
					CryptoMaterial.IV = FIV;

					CryptoObj.KeyMaterial = CryptoMaterial;

					try
					{
						CryptoObj.Decrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
					}
					finally
					{
						Obj = CryptoObj;
						SBUtils.__Global.FreeAndNil(ref Obj);
					}
				}
				finally
				{
					Obj = CryptoMaterial;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Obj = Fact;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				Key = null;
			}
		}

		/// <summary>
		/// Works like DecryptPBES1, with the same split of the derived 16 bytes into an 8-byte key
		/// and an 8-byte IV, but encrypts.
		/// </summary>
		private void EncryptPBES1(byte[] InBuffer, int InStartIndex, int InCount,
			byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] Key = null;
            byte[] Key1 = null;
            byte[] Key2 = null;
		
			DeriveKeyKDF1(SBUtils.__Global.BytesOfString(Password), 16, ref Key);

			TElSymmetricCryptoFactory Fact = new TElSymmetricCryptoFactory();
			TElSymmetricCrypto CryptoObj;
            TElSymmetricKeyMaterial CryptoMaterial = new TElSymmetricKeyMaterial(null);
			object Obj;

			try
			{
                SBUtils.__Global.SetLength(ref Key1, 8);
                SBUtils.__Global.SetLength(ref Key2, 8);

                SBUtils.__Global.Move(Key, 0, Key1, 0, 8);
                SBUtils.__Global.Move(Key, 8, Key2, 0, 8);

				CryptoObj = Fact.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);

				if (CryptoObj == null)
					throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex]));

				CryptoMaterial.Key = Key1;
				CryptoMaterial.IV = Key2;

				try
				{
					CryptoObj.KeyMaterial = CryptoMaterial;
					CryptoObj.Encrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
				}
				finally
				{
					Obj = CryptoObj;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				Obj = CryptoMaterial;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Obj = Fact;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Key = null;
			}
		}

		/// <summary>
		/// Works like DecryptPBES2 and is keyed the same way, but encrypts.
		/// </summary>
		private void EncryptPBES2(byte[] InBuffer, int InStartIndex, int InCount,
			byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			byte[] Key = null;

			try
			{
				if (FKeyDerivationFunction == (int)(TSB_PKCS5_KEY_DERIVATION_FUNCTION.kdPBKDF2))
					DeriveKeyKDF2(SBUtils.__Global.BytesOfString(Password), FKeyLength, ref Key);
				else
					throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(FKeyDerivationFunction));

				TElSymmetricCryptoFactory Fact = new TElSymmetricCryptoFactory();
				TElSymmetricKeyMaterial CryptoMaterial = new TElSymmetricKeyMaterial(null);
				object Obj;

				try
				{
					TElSymmetricCrypto CryptoObj = Fact.CreateInstance(FAlgorithm, TSBSymmetricCryptoMode.cmDefault);

					if (CryptoObj == null)
						throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(__Global.SB_PKCS5_BLOCK_FUNCTIONS[FIndex]));

					CryptoMaterial.Key = Key;
					CryptoMaterial.IV = FIV;

					CryptoObj.KeyMaterial = CryptoMaterial;

					try
					{
						CryptoObj.Encrypt(InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
					}
					finally
					{
						Obj = CryptoObj;
						SBUtils.__Global.FreeAndNil(ref Obj);
					}
				}
				finally
				{
					Obj = CryptoMaterial;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Obj = Fact;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			finally
			{
				Key = null;
			}
		}

		/// <summary>
		/// Only the PBKDF2 OID is recognized; any other KDF throws.
		/// </summary>
		private void ProcessKDFParams(byte[] OID, byte[] Params)
		{
			if (SBUtils.__Global.CompareContent(SBConstants.__Global.SB_OID_PBKDF2, OID))
				ProcessPBKDF2Params(Params);
			else
				throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.OIDToStr(OID));
		}

		/// <summary>
		/// Reads SEQUENCE { OCTET STRING salt, INTEGER iterationCount, optional INTEGER keyLength,
		/// optional PRF AlgorithmIdentifier }. Index i walks the fields, so each optional field is
		/// consumed only if its tag matches.
		/// </summary>
		private void ProcessPBKDF2Params(byte[] Params)
		{
			TElASN1ConstrainedTag Seq = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag;
			int i;
            byte[] Algorithm_ = null;
            byte[] Params_ = null;

			try
			{
				if (!Seq.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length) ||
					(Seq.Count != 1) || !Seq.GetField(0).CheckType((byte)0x30, true))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				Tag = Seq.GetField(0) as TElASN1ConstrainedTag;
				i = 0;

				// The salt must be an OCTET STRING, and its length is not checked here.
				if ((i >= Tag.Count) || !Tag.GetField(i).CheckType(4, false))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				FSalt = ((TElASN1SimpleTag)Tag.GetField(i)).Content;
				i++;

				if ((i >= Tag.Count) || !Tag.GetField(i).CheckType(0x02, false))
					throw new EElPKCS5InvalidParameterError("Invalid parameters");

				FIterationCount = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Tag.GetField(i));
				i++;

				// When keyLength is present it sets FKeyLength in bytes; ProcessESParams runs
				// afterwards and sets FKeyLength again on its normal path.
				if ((i < Tag.Count) && Tag.GetField(i).CheckType(0x02, false))
				{
					FKeyLength = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Tag.GetField(i));
					i++;
				}

				// A PRF identifier that is present must be HMAC-SHA1. If the fields end here
				// instead, HMAC-SHA1 applies by default.
				if ((i < Tag.Count) && Tag.GetField(i).CheckType(0x30, true))
				{
					if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(i), ref Algorithm_, ref Params_, false) != 0)
						throw new EElPKCS5InvalidParameterError("Invalid parameters");

					if (!SBUtils.__Global.CompareContent(Algorithm_, SBConstants.__Global.SB_OID_RSA_HMACSHA1))
						throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.OIDToStr(Algorithm_));

					i++;
				}
				else
				if (i >= Tag.Count)
				{
					Algorithm_ = (byte[])SBConstants.__Global.SB_OID_RSA_HMACSHA1;
					Params_ = (byte[])(TBufferTypeConst)"\u0005\0";
				}

				// HMAC-SHA1 is the PRF in every accepted case, so it is set unconditionally.
				FPseudoRandomFunction = (int)(TSB_PKCS5_PSEUDO_RANDOM_FUNCTION.prfHMAC_SHA1);
				FPseudoRandomFunctionSize = 20;

				// Any field left unread makes the parameters invalid, for example an element that
				// is neither an INTEGER nor a SEQUENCE.
				if (i < Tag.Count)
					throw new EElPKCS5InvalidParameterError("Invalid parameters");
			}
			finally
			{
				object Obj = Seq;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}

			// This is set only after parsing succeeds; if an exception is thrown, the previous
			// value stays.
			FKeyDerivationFunction = (int)(TSB_PKCS5_KEY_DERIVATION_FUNCTION.kdPBKDF2);
		}

		/// <summary>
		/// Maps the cipher OID to an algorithm constant and reads its parameters. RC2 parameters
		/// give the IV and the key size in bits, while other ciphers take a bare OCTET STRING IV
		/// and a fixed key length.
		/// </summary>
		private void ProcessESParams(byte[] OID, byte[] Params)
		{
			byte[] IV = null;
			int KeyLength = 0;

			int Alg = SBUtils.__Global.GetAlgorithmByOID(OID, false);

			if (Alg == SBConstants.__Global.SB_ALGORITHM_UNKNOWN)
				throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.OIDToStr(OID));

			if (Alg == SBConstants.__Global.SB_ALGORITHM_CNT_RC2)
			{
				// If the RC2 parameters fail to parse, the method returns without changing any
				// field.
				if (!SBRC2.__Global.ParseASN1Params(Params, ref IV, ref KeyLength))
					return;

				// The RC2 key length arrives in bits, and >> 3 converts it to bytes, so 128
				// becomes 16.
				KeyLength >>= 3;
			}
			else
			{
				TElASN1ConstrainedTag I = new TElASN1ConstrainedTag();

				try
				{
					if (!I.LoadFromBuffer(Params, 0, Params == null ? 0 : Params.Length) ||
						(I.Count != 1) || !I.GetField(0).CheckType(0x04, false))
						throw new EElPKCS5UnsupportedError("Invalid parameters");

					IV = SBUtils.__Global.CloneBuffer(((TElASN1SimpleTag)I.GetField(0)).Content);
				}
				finally
				{
					object Obj = I;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}

				// Fixed key lengths in bytes are DES 8, 3DES 24 and AES 16, 24 or 32. Any other
				// recognized OID throws.
				if (Alg == SBConstants.__Global.SB_ALGORITHM_CNT_DES)
					KeyLength = 8;
				else
				if (Alg == SBConstants.__Global.SB_ALGORITHM_CNT_3DES)
					KeyLength = 24;
				else
				if (Alg == SBConstants.__Global.SB_ALGORITHM_CNT_AES128)
					KeyLength = 16;
				else
				if (Alg == SBConstants.__Global.SB_ALGORITHM_CNT_AES192)
					KeyLength = 24;
				else
				if (Alg == SBConstants.__Global.SB_ALGORITHM_CNT_AES256)
					KeyLength = 32;
				else
					throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.OIDToStr(OID));
			}

			// The fields are assigned only after every check has passed.
			FKeyLength = KeyLength;
			FIV = IV;
			FSymmetricAlgorithm = OID;
			FAlgorithm = Alg;
		}

		/// <summary>
		/// The encoding is chosen by FVersion, so FVersion must be set before this is called.
		/// </summary>
		private byte[] WriteESParams()
		{
			if (FVersion == TSBPKCS5Version.sbP5v1)
				return WriteES1Params();
			else
				return WriteES2Params();
		}

		/// <summary>
		/// Encodes SEQUENCE { OCTET STRING salt, INTEGER iterationCount }, the layout
		/// ProcessPBES1Params reads back.
		/// </summary>
		private byte[] WriteES1Params()
		{
			TElASN1ConstrainedTag Seq = new TElASN1ConstrainedTag();
			TElASN1SimpleTag Tag;
			int Size;
            byte[] Buffer = null;

			try
			{
				Seq.TagId = (byte)0x30;

				Tag = Seq.GetField(Seq.AddField(false)) as TElASN1SimpleTag;
				Tag.TagId = 4;
				Tag.Content = FSalt;

				Tag = Seq.GetField(Seq.AddField(false)) as TElASN1SimpleTag;
				Tag.TagId = 2;
				SBASN1Tree.__Global.ASN1WriteInteger(Tag, FIterationCount);

				// Saves in two passes. The first call, with Size 0, yields the needed size; Buffer
				// is then sized to it and written, and the last SetLength trims it to the written
				// length.
				Size = 0;
				Seq.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
				Seq.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			finally
			{
				object Obj = Seq;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}

			return Buffer;
		}

		/// <summary>
		/// Encodes SEQUENCE { AlgorithmIdentifier(PBKDF2, SEQUENCE { salt, iterationCount,
		/// AlgorithmIdentifier(HMAC-SHA1) }), AlgorithmIdentifier(cipher OID, cipher params) }. No
		/// keyLength field is written, so a reader gets FKeyLength from the cipher parameters.
		/// </summary>
		private byte[] WriteES2Params()
		{
			TElASN1ConstrainedTag Seq = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag;
			TElASN1SimpleTag SubTag;
			int Size;
            byte[] Buffer = null;
            byte[] Params = null;
			object Obj;

			try
			{
				Seq.TagId = 0x30;

				if (FKeyDerivationFunction == (int)(TSB_PKCS5_KEY_DERIVATION_FUNCTION.kdPBKDF2))
				{
					Tag = Seq.GetField(Seq.AddField(true)) as TElASN1ConstrainedTag;

					TElASN1ConstrainedTag SubSeq = new TElASN1ConstrainedTag();
					try
					{
						SubSeq.TagId = 0x30;

						SubTag = SubSeq.GetField(SubSeq.AddField(false)) as TElASN1SimpleTag;
						SubTag.TagId = 4;
						SubTag.Content = FSalt;

						SubTag = SubSeq.GetField(SubSeq.AddField(false)) as TElASN1SimpleTag;
						SubTag.TagId = 2;
						SBASN1Tree.__Global.ASN1WriteInteger(SubTag, FIterationCount);

						TElASN1ConstrainedTag SubTag1 = SubSeq.GetField(SubSeq.AddField(true)) as TElASN1ConstrainedTag;

						SBPKCS7.__Global.SaveAlgorithmIdentifier(SubTag1, (byte[])SBConstants.__Global.SB_OID_RSA_HMACSHA1, (byte[])(TBufferTypeConst)"", 0, true);

						Size = 0;
						SubSeq.SaveToBuffer(ref Buffer, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
						SubSeq.SaveToBuffer(ref Buffer, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
					}
					finally
					{
						Obj = SubSeq;
						SBUtils.__Global.FreeAndNil(ref Obj);
					}

					// At this point Buffer holds the encoded PBKDF2 parameters; it is reused below
					// for the outer sequence.
					SBPKCS7.__Global.SaveAlgorithmIdentifier(Tag, (byte[])SBConstants.__Global.SB_OID_PBKDF2, Buffer, 0, true);
				}
				else
					throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(FKeyDerivationFunction));

				Tag = Seq.GetField(Seq.AddField(true)) as TElASN1ConstrainedTag;

				if (FAlgorithm == SBConstants.__Global.SB_ALGORITHM_CNT_RC2)
					SBRC2.__Global.WriteASN1Params(FIV, FKeyLength << 3, ref Params);
				else
					Params = (byte[])((TBufferTypeConst)'\x04' + (char)(short)(FIV == null ? 0 : FIV.Length) + FIV);

				SBPKCS7.__Global.SaveAlgorithmIdentifier(Tag, FSymmetricAlgorithm, Params, 0, true);

				Size = 0;
				Seq.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
				Seq.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			finally
			{
				Obj = Seq;
				SBUtils.__Global.FreeAndNil(ref Obj);
                Params = null;
			}

			return Buffer;
		}

		/// <summary>
		/// Dispatches on FPseudoRandomFunction. HMAC-SHA1 is the only PRF handled, so any other
		/// value throws.
		/// </summary>
		private byte[] PRF(string Password, byte[] Salt)
		{
			if (FPseudoRandomFunction == (int)(TSB_PKCS5_PSEUDO_RANDOM_FUNCTION.prfHMAC_SHA1))
				return PRFHMACSHA1(Password, Salt);
			else
				throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(FPseudoRandomFunction));
		}

		/// <summary>
		/// Computes HMAC-SHA1 over Salt, which is the previous U in PBKDF2, with the password as
		/// the key, and returns the 20-byte result. A new HMAC object and key material are created
		/// and freed on every call.
		/// </summary>
		private byte[] PRFHMACSHA1(string Password, byte[] Salt)
		{
			TElHashFunction Hashing;

            TElHMACKeyMaterial FHMACMaterial = new TElHMACKeyMaterial(null);
			FHMACMaterial.Key = SBUtils.__Global.BytesOfString(Password);
			Hashing = new TElHashFunction((int)TSBHashFunctionID.hfidHMAC_SHA1, FHMACMaterial);

			Hashing.Update(Salt, 0, Salt == null ? 0 : Salt.Length);

			byte[] Result = Hashing.Finish();
			object Obj = Hashing;
			SBUtils.__Global.FreeAndNil(ref Obj);
			Obj = FHMACMaterial;
			SBUtils.__Global.FreeAndNil(ref Obj);
			return Result;
		}

		protected override void Dispose(bool Disposing)
		{
			if (!em)
			{
				try
				{
					// Field references are dropped only when Disposing is true, and base.Dispose
					// runs in the finally block either way.
					if (Disposing)
					{
						// dispose managed resources specific to this class
						FSalt = null;
						FIV = null;
						FEncryptionAlgorithm = null;
						FEncryptionAlgorithmParams = null;
						FSymmetricAlgorithm = null;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
	}
}
