/*
 * Runs RSA signing, verification, encryption, decryption and key unwrapping through a crypto
 * provider that is picked for each operation. Construction from an OID or an integer sets the
 * scheme (PKCS1, PSS, OAEP) and whether signing or encryption is allowed. Scheme settings live in
 * fields and are copied into a parameter list by AdjustContextProps when an Init method opens the
 * provider context held in FContext. Update methods append provider output to FSpool, and Final
 * methods add the last bytes, then release the context, so the call order must be Init, any number
 * of Updates, then Final. A nested MetaClass singleton acts as a factory and reports the name,
 * description and accepted algorithms.
 */
using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBCommon;
using SBCustomCrypto;
using SBCryptoProv;
using SBSharedResource;
using SBPublicKeyCrypto;
using SBAlgorithmIdentifier;
using SBX509;
using SBPKCS7Utils;
using SBConstants;
using SBBlockCipher;
using SBASN1;
using SBEncryptedPKCS8;
using SBPrivateKeyInfo;
using SBPKCS12;
using SBDHCrypto;
using SBDSACrypto;
using SBSymmetricCrypto;
using SBAsymmetricKey;
using SBCryptoProvSupportClasses;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBConstants.__Global;
using static SBPublicKeyCrypto.__Global;

namespace SBPublicKeyCrypto
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElRSAPublicKeyCrypto : TElPublicKeyCrypto
	{
        /// <summary>
        /// Factory and descriptor for this class. One shared object, instance, is returned by
        /// GetMetaClass and used by the static helpers at the end of the class.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        new public class MetaClass : TElPublicKeyCrypto.MetaClass
        {
            /// <summary>
            /// Only this assembly and subclasses can create descriptors, so other code reaches the
            /// shared object through Instance.
            /// </summary>
            protected internal MetaClass()
            {
            }
            public static TElRSAPublicKeyCrypto.MetaClass Instance { get { return TElRSAPublicKeyCrypto.MetaClass.instance; } }

            /// <summary>
            /// Created once when the type initializes. Instance and GetMetaClass both return this
            /// same object.
            /// </summary>
            internal static readonly TElRSAPublicKeyCrypto.MetaClass instance = new TElRSAPublicKeyCrypto.MetaClass();

            public override Type ActualType { get { return typeof(TElRSAPublicKeyCrypto); } }
            public override object @new() { return new TElRSAPublicKeyCrypto(); }
            public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(Manager, CryptoProvider); }
            public override object @new(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(Alg, Manager, CryptoProvider); }
            public override object @new(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(OID, Manager, CryptoProvider); }
            public override object @new(TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(CryptoProvider); }
            public override object @new(int Alg, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(Alg, CryptoProvider); }
            public override object @new(byte[] OID, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider) { return new TElRSAPublicKeyCrypto(OID, CryptoProvider); }

            protected internal override string GetDescription()
            {
                return "Implements base RSA encrypting and signing functionality";
            }

            protected internal override string GetName()
            {
                return "RSA";
            }

            protected internal override bool IsAlgorithmSupported(byte[] OID)
            {
                // Returns true as soon as one listed constant matches, and the remaining
                // comparisons are skipped.
                return CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP) ||
                    CompareContent(OID, SBConstants.__Global.SB_OID_RSASIGNATURE_RIPEMD160_ISO9796);
            }

            protected internal override bool IsAlgorithmSupported(int Alg)
            {
                // The accepted integers are 0 to 3, 7 to 12, and 29697. For example, 5 and 13
                // return false. 29697 is also the algorithm value that every Init method and
                // DecryptKey pass to the provider.
                return Alg >= 0 && Alg <= 3 || Alg >= 7 && Alg <= 12 || Alg == 29697;
            }
        }
		
        /// <summary>
        /// Set by the constructors. The integer constructor derives it through lookups and throws
        /// if it stays empty.
        /// </summary>
        protected internal byte[] FOID;
		/// <summary>
		/// Read by EncryptInit and DecryptInit and reported by GetSupportsEncryption. Reset clears
		/// it, and the constructors and SetCryptoType set it.
		/// </summary>
		protected internal bool FSupportsEncryption;
		/// <summary>
		/// Read by SignInit and VerifyInit. It is set and cleared the same way as
		/// FSupportsEncryption.
		/// </summary>
		protected internal bool FSupportsSigning;
		/// <summary>
		/// AdjustContextProps and SetCryptoType turn this value into provider properties.
		/// </summary>
		protected internal TSBRSAPublicKeyCryptoType FCryptoType;
		/// <summary>
		/// Sent to the provider as a boolean buffer. Reset sets it to true.
		/// </summary>
		protected internal bool FUseAlgorithmPrefix;
		
		/// <summary>
		/// Collects output across the Update and Final calls of one operation. Each Init empties
		/// it, so output from an earlier operation never ends up in the next one.
		/// </summary>
		protected internal byte[] FSpool;
		
		/// <summary>
		/// Always added to the parameter list, even when Reset has left it empty.
		/// </summary>
		protected internal byte[] FHashFuncOID;
		
		/// <summary>
		/// Zero means not set. AdjustContextProps leaves out a zero salt size, trailer field or MGF
		/// algorithm instead of sending it.
		/// </summary>
		protected internal int FSaltSize;
		protected internal int FTrailerField;
		protected internal int FMGFAlgorithm;
		/// <summary>
		/// Sent as bytes only in OAEP mode, and only when it is neither null nor empty.
		/// </summary>
		protected internal string FStrLabel;
		
		/// <summary>
		/// Builds the parameter list each Init uses both to pick a provider and to set up the
		/// context. Base properties come first, then the prefix flag and hash function OID, which
		/// are always added, then scheme-specific entries. For example, PSS with SaltSize 20 and a
		/// zero trailer field and MGF adds the hash algorithm OID, the PSS scheme and a salt size
		/// of 20, and nothing else.
		/// </summary>
		protected internal override void AdjustContextProps(TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
			Params.Add((byte[])SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(FUseAlgorithmPrefix), 0);
			Params.Add((byte[])SB_CTXPROP_HASH_FUNC_OID, FHashFuncOID, 0);
			// SSL3 mode sends the SSL3 hash constant in place of the FHashAlg OID and sends no
			// scheme property.
			if (FCryptoType != TSBRSAPublicKeyCryptoType.rsapktSSL3)
			{
				Params.Add((byte[])SB_CTXPROP_HASH_ALGORITHM, GetOIDByHashAlgorithm(FHashAlg), 0);
				if (FCryptoType == TSBRSAPublicKeyCryptoType.rsapktOAEP)
				{
					Params.Add((byte[])SB_CTXPROP_ALGORITHM_SCHEME, SB_ALGSCHEME_OAEP, 0);
					if (!String.IsNullOrEmpty(FStrLabel))
						Params.Add((byte[])SB_CTXPROP_STR_LABEL, BytesOfString(FStrLabel), 0);
					if (FMGFAlgorithm != 0)
						Params.Add((byte[])SB_CTXPROP_MGF_ALGORITHM, GetOIDByAlgorithm(FMGFAlgorithm), 0);
				}
				else if (FCryptoType == TSBRSAPublicKeyCryptoType.rsapktPSS)
				{
					Params.Add((byte[])SB_CTXPROP_ALGORITHM_SCHEME, SB_ALGSCHEME_PSS, 0);
					if (FSaltSize != 0)
						Params.Add((byte[])SB_CTXPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSaltSize), 0);
					if (FTrailerField != 0)
						Params.Add((byte[])SB_CTXPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(FTrailerField), 0);
					if (FMGFAlgorithm != 0)
						Params.Add((byte[])SB_CTXPROP_MGF_ALGORITHM, GetOIDByAlgorithm(FMGFAlgorithm), 0);
				}
				else if (FCryptoType == TSBRSAPublicKeyCryptoType.rsapktPKCS1)
					Params.Add((byte[])SB_CTXPROP_ALGORITHM_SCHEME, SB_ALGSCHEME_PKCS1, 0);
			}
			else
				Params.Add((byte[])SB_CTXPROP_HASH_ALGORITHM, SB_OID_SSL3, 0);
		}

        /// <summary>
        /// The checks run in this order: signing is allowed, the key material is RSA, the key
        /// includes its private part (SecretKey), and the mode is detached. The spool is cleared
        /// and a context created only after all four pass.
        /// </summary>
        protected internal override void SignInit(bool Detached)
		{
            if (!FSupportsSigning)
				throw new EElPublicKeyCryptoError("Unsupported operation");
			if (!(FKeyMaterial is TElRSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!Detached)
				throw new EElPublicKeyCryptoError("Only detached signatures are supported");
			// Cleared so that SignFinal writes only this signature's bytes.
			SetLength(ref FSpool, 0);
			TElCPParameters param = new TElCPParameters();
			try
			{
				AdjustContextProps(param);
                // Update and Final read the provider from the context stored here. Calling them
                // before an Init leaves FContext unset, and reading its CryptoProvider fails.
                FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, 29697, param).SignInit(29697, FKeyMaterial.FKey, Detached, param, null, null);
			}
			finally
			{
                // FreeAndNil takes an object by ref, so the list goes through an object local
                // first. The typed local is then cleared by hand. This runs whether or not
                // provider lookup or SignInit throws.
                object paramObj = param;
                FreeAndNil(ref paramObj);
                param = null;
			}
		}

        /// <summary>
        /// Appends the provider's output for this chunk to FSpool using two calls. For example, if
        /// FSpool holds 10 bytes and the first call reports 4, the spool grows to 14. The second
        /// call writes from offset 10, and the spool is then trimmed to 10 plus the outLen the
        /// second call reports.
        /// </summary>
        protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
			byte[] tempRVoid0 = null;
            int tempRVint0 = 0;
            outLen = 0;
			// This call passes no output buffer and an outLen of 0. The code uses the outLen it
			// gets back as the number of bytes to reserve. Both calls receive the same input
			// chunk.
			cp.SignUpdate(FContext, Buffer, Index, Size, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			// A null spool counts as empty, so startIndex is 0 and the reservation is exactly
			// outLen.
			SetLength(ref FSpool, startIndex + outLen);
			byte[] tempRVoid1 = FSpool;
            int tempRVint1 = startIndex;
            cp.SignUpdate(FContext, Buffer, Index, Size, ref tempRVoid1, tempRVint1, ref outLen, null, null, null);
            FSpool = tempRVoid1;
			// Trims the reserved space down to what the second call actually wrote.
			SetLength(ref FSpool, startIndex + outLen);
		}

        /// <summary>
        /// Uses the same two-call sizing with no input. It then writes the whole spool, meaning
        /// every Update's output plus the final bytes, and releases the context.
        /// </summary>
        protected internal override void SignFinal()
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
			byte[] tempRVoid0 = null;
            int tempRVint0 = 0;
            outLen = 0;
			cp.SignFinal(FContext, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			SetLength(ref FSpool, startIndex + outLen);
			byte[] tempRVoid1 = FSpool;
            int tempRVint1 = startIndex;
            cp.SignFinal(FContext, ref tempRVoid1, tempRVint1, ref outLen, null, null, null);
            FSpool = tempRVoid1;
			SetLength(ref FSpool, startIndex + outLen);
			// After trimming, startIndex + outLen equals the spool's full length, so nothing extra
			// is written.
			WriteToOutput(FSpool, 0, startIndex + outLen);
			// The context is released only when the steps above finish. The next operation must
			// start with an Init call.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

        /// <summary>
        /// Unlike SignInit and DecryptInit, this does not require the private part, so RSA key
        /// material without a secret key is accepted. The key type is checked before the support
        /// flag, so non-RSA material reports bad key material even when encryption is off.
        /// </summary>
        protected internal override void EncryptInit()
		{
			if (!(FKeyMaterial is TElRSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FSupportsEncryption)
				throw new EElPublicKeyCryptoError("Unsupported operation");
			SetLength(ref FSpool, 0);
			TElCPParameters param = new TElCPParameters();
			try
			{
				AdjustContextProps(param);
				// Binary encoding is always requested from the provider, whatever FInputEncoding
				// or FOutputEncoding hold.
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoEncrypt, 29697, param).EncryptInit(29697, (int)TSBPublicKeyCryptoEncoding.pkeBinary, FKeyMaterial.FKey, param, null, null);
			}
			finally
			{
                object paramObj = param;
                FreeAndNil(ref paramObj);
                param = null;
			}
		}

        /// <summary>
        /// Works like SignUpdate, but with the provider's encrypt call: a sizing call, growing the
        /// spool, writing at the old end, then trimming.
        /// </summary>
        protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
            byte[] tempRVoid0 = null;
            int tempRVint0 = 0;
            outLen = 0;
			cp.EncryptUpdate(FContext, Buffer, Index, Size, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			SetLength(ref FSpool, startIndex + outLen);
            byte[] tempRVoid1 = FSpool;
            int tempRVint1 = startIndex;
            cp.EncryptUpdate(FContext, Buffer, Index, Size, ref tempRVoid1, tempRVint1, ref outLen, null, null, null);
			FSpool = tempRVoid1;
			SetLength(ref FSpool, startIndex + outLen);
		}

        /// <summary>
        /// Works like SignFinal: the final bytes are added, the whole ciphertext spool is written
        /// out, and the context is released.
        /// </summary>
        protected internal override void EncryptFinal()
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
            byte[] tempRVoid0 = null;
            int tempRVint0 = 0;
            outLen = 0;
			cp.EncryptFinal(FContext, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			SetLength(ref FSpool, startIndex + outLen);
			byte[] tempRVoid1 = FSpool;
			int tempRVint1 = startIndex;
            cp.EncryptFinal(FContext, ref tempRVoid1, tempRVint1, ref outLen, null, null, null);
            FSpool = tempRVoid1;
            SetLength(ref FSpool, startIndex + outLen);
			WriteToOutput(FSpool, 0, startIndex + outLen);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

        /// <summary>
        /// Needs the private part, like SignInit. The support flag is checked before the key type
        /// here, which is the reverse of EncryptInit.
        /// </summary>
        protected internal override void DecryptInit()
		{
			if (!FSupportsEncryption)
				throw new EElPublicKeyCryptoError("Unsupported operation");
			if (!(FKeyMaterial is TElRSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SetLength(ref FSpool, 0);
			TElCPParameters param = new TElCPParameters();
			try
			{
				AdjustContextProps(param);
                FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecrypt, 29697, param).DecryptInit(29697, (int)TSBPublicKeyCryptoEncoding.pkeBinary, FKeyMaterial.FKey, param, null, null);
			}
			finally
			{
                object paramObj = param;
                FreeAndNil(ref paramObj);
                param = null;
			}
		}

        /// <summary>
        /// Appends decrypted bytes to FSpool using the same two-call sizing as SignUpdate.
        /// </summary>
        protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
			byte[] tempRVoid0 = null;
            int tempRVint0 = 0;
            outLen = 0;
            cp.DecryptUpdate(FContext, Buffer, Index, Size, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			SetLength(ref FSpool, startIndex + outLen);
            byte[] tempRVoid1 = FSpool;
            int tempRVint1 = startIndex;
            cp.DecryptUpdate(FContext, Buffer, Index, Size, ref tempRVoid1, tempRVint1, ref outLen, null, null, null);
            FSpool = tempRVoid1;
			SetLength(ref FSpool, startIndex + outLen);
		}

        /// <summary>
        /// Writes the plaintext collected across all DecryptUpdate calls plus the final bytes, then
        /// releases the context.
        /// </summary>
        protected internal override void DecryptFinal()
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
			byte[] tempRVoid0 = null;
			int tempRVint0 = 0;
            outLen = 0;
            cp.DecryptFinal(FContext, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			SetLength(ref FSpool, startIndex + outLen);
			byte[] tempRVoid1 = FSpool;
			int tempRVint1 = startIndex;
            cp.DecryptFinal(FContext, ref tempRVoid1, tempRVint1, ref outLen, null, null, null);
            FSpool = tempRVoid1;
			SetLength(ref FSpool, startIndex + outLen);
            WriteToOutput(FSpool, 0, startIndex + outLen);
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}

        /// <summary>
        /// Needs RSA key material with a public part and signing allowed. The signature bytes go to
        /// the provider at Init time, so the Update calls carry only the signed data.
        /// </summary>
        protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!(FKeyMaterial is TElRSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FSupportsSigning)
				throw new EElPublicKeyCryptoError("Unsupported operation");
			SetLength(ref FSpool, 0);
			TElCPParameters param = new TElCPParameters();
			try
			{
				AdjustContextProps(param);
                FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, 29697, param).VerifyInit(29697, FKeyMaterial.FKey, Signature, Index, SigSize, param, null, null);
			}
			finally
			{
                object paramObj = param;
                FreeAndNil(ref paramObj);
                param = null;
			}
		}

        /// <summary>
        /// Collects any provider output in FSpool. VerifyFinal never writes the spool to the
        /// output.
        /// </summary>
        protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
			byte[] tempRVoid0 = null;
			int tempRVint0 = 0;
            outLen = 0;
            cp.VerifyUpdate(FContext, Buffer, Index, Size, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			SetLength(ref FSpool, startIndex + outLen);
			byte[] tempRVoid1 = FSpool;
            int tempRVint1 = startIndex;
            cp.VerifyUpdate(FContext, Buffer, Index, Size, ref tempRVoid1, tempRVint1, ref outLen, null, null, null);
            FSpool = tempRVoid1;
            SetLength(ref FSpool, startIndex + outLen);
		}

        /// <summary>
        /// Only the second VerifyFinal call's return value decides the result, and the first call's
        /// return is ignored. Codes 0, 1 and 2 map to success, invalid signature and key not found,
        /// and any other code maps to failure.
        /// </summary>
        protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			int outLen;
			int startIndex;
			TElCustomCryptoProvider cp = FContext.CryptoProvider;
			byte[] tempRVoid0 = null;
			int tempRVint0 = 0;
            outLen = 0;
            cp.VerifyFinal(FContext, ref tempRVoid0, tempRVint0, ref outLen, null, null, null);
			if (FSpool != null)
				startIndex = FSpool.Length;
			else
				startIndex = 0;
			SetLength(ref FSpool, startIndex + outLen);
			TSBPublicKeyVerificationResult Result;
			byte[] tempRVoid1 = FSpool;
			int tempRVint1 = startIndex;
			switch (cp.VerifyFinal(FContext, ref tempRVoid1, tempRVint1, ref outLen, null, null, null))
			{
				case 0:
					Result = TSBPublicKeyVerificationResult.pkvrSuccess;
					break;
				case 1:
					Result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					break;
				case 2:
					Result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
					break;
				default:
					Result = TSBPublicKeyVerificationResult.pkvrFailure;
					break;
			}
            // The spool is kept but not written out; callers get only the verification result.
            FSpool = tempRVoid1;
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			return Result;
		}

        /// <summary>
        /// For every operation that passes the checks, returns the modulus size in bytes (Bits
        /// &gt;&gt; 3), whatever the input length. For example, 2048 bits gives 256, and 1025 bits
        /// rounds down to 128.
        /// </summary>
        protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			TElRSAPublicKeyCrypto i = this;
			// Non-detached sign or verify is refused in PKCS1 and PSS modes before the key
			// material is even looked at.
			if ((Operation == TSBPublicKeyOperation.pkoSign || Operation == TSBPublicKeyOperation.pkoVerify) &&
				(i.CryptoType == TSBRSAPublicKeyCryptoType.rsapktPKCS1 ||
				i.CryptoType == TSBRSAPublicKeyCryptoType.rsapktPSS))
			{
				throw new EElPublicKeyCryptoError("Only detached signatures are supported");
			}

			if (!(i.KeyMaterial is TElRSAKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");

			// Encrypt and decrypt accept at most Bits >> 3 bytes. For a 2048-bit key, 257 bytes
			// throws and 256 passes.
			if ((Operation == TSBPublicKeyOperation.pkoEncrypt || Operation == TSBPublicKeyOperation.pkoDecrypt)
				&& InSize > (i.KeyMaterial.Bits >> 3))
			{
				throw new EElPublicKeyCryptoError("Input is too long");
			}

			// When signing a hash, 11 bytes are subtracted from the limit, so a 2048-bit key
			// accepts up to 245 bytes. Signing input that is not a hash is not limited here.
			if (Operation == TSBPublicKeyOperation.pkoSign && i.InputIsHash && InSize > (i.KeyMaterial.Bits >> 3) - 11)
			{
				throw new EElPublicKeyCryptoError("Input is too long");
			}

			return (int)(i.KeyMaterial.Bits >> 3);
		}

        /// <summary>
        /// Restores defaults: PKCS1 scheme, algorithm prefix on, binary encodings, empty hash
        /// function OID, zero PSS and OAEP settings. Both support flags are cleared, so a
        /// constructor that recognizes no algorithm leaves both operations disabled.
        /// </summary>
        protected internal void Reset()
		{
			FSupportsEncryption = false;
			FSupportsSigning = false;
			FInputIsHash = false;
			FUseAlgorithmPrefix = true;
			FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FHashFuncOID = EmptyBuffer;
			FSaltSize = 0;
			FMGFAlgorithm = 0;
			FTrailerField = 0;
			FStrLabel = "";
		}

        /// <summary>
        /// Drops the buffer references before the base class disposes its own state.
        /// </summary>
        protected override void Dispose(bool Disposing)
		{
			FOID = null;
			FSpool = null;
			FHashFuncOID = null;
			base.Dispose(Disposing);
		}

        protected internal override bool GetSupportsEncryption()
		{
			return FSupportsEncryption;
		}

        protected internal override bool GetSupportsSigning()
		{
			return FSupportsSigning;
		}

        /// <summary>
        /// While an operation is running (FBusy), the call is silently ignored. Otherwise, non-RSA
        /// material throws and the previous key material stays in place.
        /// </summary>
        protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
				return;
			if (Material is TElRSAKeyMaterial)
				FKeyMaterial = Material;
			else
				throw new EElPublicKeyCryptoError("Bad key material");
		}

        /// <summary>
        /// Ignored while busy. It first allows both operations and then removes one: PSS disables
        /// encryption, OAEP disables signing, and PKCS1 or SSL3 keep both.
        /// </summary>
        protected internal void SetCryptoType(TSBRSAPublicKeyCryptoType Value)
		{
			if (FBusy)
				return;
			FCryptoType = Value;
			FSupportsEncryption = true;
			FSupportsSigning = true;
			if (Value == TSBRSAPublicKeyCryptoType.rsapktPSS)
				FSupportsEncryption = false;
			else
				if (Value == TSBRSAPublicKeyCryptoType.rsapktOAEP)
					FSupportsSigning = false;
				else
					if (Value == TSBRSAPublicKeyCryptoType.rsapktSSL3 && FContext != null)
						FContext.SetContextProp((byte[])SB_CTXPROP_HASH_ALGORITHM, SB_OID_SSL3);
			// With a live context, OAEP, PSS and PKCS1 push their scheme. SSL3 pushes only the
			// hash constant set above and no scheme.
			if (FContext != null)
				if (FCryptoType == TSBRSAPublicKeyCryptoType.rsapktOAEP)
					FContext.SetContextProp((byte[])SB_CTXPROP_ALGORITHM_SCHEME, SB_ALGSCHEME_OAEP);
				else
					if (FCryptoType == TSBRSAPublicKeyCryptoType.rsapktPSS)
						FContext.SetContextProp((byte[])SB_CTXPROP_ALGORITHM_SCHEME, SB_ALGSCHEME_PSS);
					else
						if (FCryptoType == TSBRSAPublicKeyCryptoType.rsapktPKCS1)
							FContext.SetContextProp((byte[])SB_CTXPROP_ALGORITHM_SCHEME, SB_ALGSCHEME_PKCS1);
		}

        /// <summary>
        /// Ignored while busy. Otherwise the field changes and, with a live context, so does the
        /// context property.
        /// </summary>
        protected internal void SetUseAlgorithmPrefix(bool Value)
		{
			if (FBusy)
				return;
			FUseAlgorithmPrefix = Value;
			if (FContext != null)
				FContext.SetContextProp((byte[])SB_CTXPROP_USE_ALGORITHM_PREFIX, SBCryptoProvUtils.__Global.GetBufferFromBool(Value));
		}

        /// <summary>
        /// The field keeps a copy made by CloneBuffer, so later changes to the caller's array do
        /// not reach the field. The live context, however, receives Value itself.
        /// </summary>
        protected internal void SetHashFuncOID(byte[] Value)
		{
			if (FBusy)
				return;
			FHashFuncOID = CloneBuffer(Value);
			if (FContext != null)
				FContext.SetContextProp((byte[])SB_CTXPROP_HASH_FUNC_OID, Value);
		}

        /// <summary>
        /// While busy, returns the stored value. With a live context, it reads the salt size from
        /// the context and stores it, so later reads without a context return that value.
        /// </summary>
        protected internal int GetSaltSize()
		{
			int Result = FSaltSize;
			if (FBusy)
				return Result;
			if (FContext != null)
			{
				FSaltSize = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp((byte[])SB_CTXPROP_SALT_SIZE, null), 0);
				Result = FSaltSize;
			}
			return Result;
		}

        protected internal void SetSaltSize(int Value)
		{
			if (FBusy)
				return;
			FSaltSize = Value;
			if (FContext != null)
				FContext.SetContextProp((byte[])SB_CTXPROP_SALT_SIZE, SBCryptoProvUtils.__Global.GetBufferFromInteger(FSaltSize));
		}

        /// <summary>
        /// Same pattern as GetSaltSize: with a live context, the label bytes are read back, turned
        /// into a string and stored in FStrLabel.
        /// </summary>
        protected internal string GetStrLabel()
		{
			string Result = FStrLabel;
			if (FBusy)
				return Result;
			if (FContext != null)
			{
				FStrLabel = StringOfBytes(FContext.GetContextProp((byte[])SB_CTXPROP_STR_LABEL, null));
				Result = FStrLabel;
			}
			return Result;
		}

        /// <summary>
        /// Ignored while busy. The label is turned into bytes only when a context exists to receive
        /// it.
        /// </summary>
        protected internal void SetStrLabel(string Value)
		{
			if (FBusy)
				return;
			FStrLabel = Value;
			if (FContext != null)
				FContext.SetContextProp((byte[])SB_CTXPROP_STR_LABEL, BytesOfString(FStrLabel));
		}

        /// <summary>
        /// Same refresh-and-store pattern as GetSaltSize, applied to the trailer field.
        /// </summary>
        protected internal int GetTrailerField()
		{
			int Result = FTrailerField;
			if (FBusy)
				return Result;
			if (FContext != null)
			{
				FTrailerField = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FContext.GetContextProp((byte[])SB_CTXPROP_TRAILER_FIELD, null), 0);
				Result = FTrailerField;
			}
			return Result;
		}

        /// <summary>
        /// Ignored while busy. With a live context, the new trailer field is pushed as an integer
        /// buffer.
        /// </summary>
        protected internal void SetTrailerField(int Value)
		{
			if (FBusy)
				return;
			FTrailerField = Value;
			if (FContext != null)
				FContext.SetContextProp((byte[])SB_CTXPROP_TRAILER_FIELD, SBCryptoProvUtils.__Global.GetBufferFromInteger(FTrailerField));
		}

        /// <summary>
        /// The context holds the MGF as an OID, which GetAlgorithmByOID turns back into the integer
        /// stored in FMGFAlgorithm.
        /// </summary>
        protected internal int GetMGFAlgorithm()
		{
			int Result = FMGFAlgorithm;
			if (FBusy)
				return Result;
			if (FContext != null)
			{
				FMGFAlgorithm = GetAlgorithmByOID(FContext.GetContextProp((byte[])SB_CTXPROP_MGF_ALGORITHM, null), false);
				Result = FMGFAlgorithm;
			}
			return Result;
		}

        /// <summary>
        /// The integer is turned into an OID with GetOIDByAlgorithm before it reaches a live
        /// context.
        /// </summary>
        protected internal void SetMGFAlgorithm(int Value)
		{
			if (FBusy)
				return;
			FMGFAlgorithm = Value;
			if (FContext != null)
				FContext.SetContextProp((byte[])SB_CTXPROP_MGF_ALGORITHM, GetOIDByAlgorithm(FMGFAlgorithm));
		}

        /// <summary>
        /// Stores the caller's OID array itself, not a copy. The ten OIDs in the first test select
        /// PKCS1 with both operations, RSAPSS selects signing only, and RSAOAEP selects encryption
        /// only. Anything else throws with the OID in text form.
        /// </summary>
        public TElRSAPublicKeyCrypto(byte[] OID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			Reset();
			FHashFuncOID = EmptyBuffer;
			FOID = OID;
			FSaltSize = 0;
			FMGFAlgorithm = 0;
			FTrailerField = 0;
			// Each conditional step yields true once an earlier comparison has matched. The whole
			// expression is true when OID equals any of RSAENCRYPTION, SHA1_RSAENCRYPTION, MD2,
			// MD5, SHA1_RSA, SHA224, SHA256, SHA384, SHA512 or RIPEMD160_ISO9796.
			if (!(!(!(!(!(!(!(!(!CompareContent(OID, SB_OID_RSAENCRYPTION) ? CompareContent(OID, SB_OID_SHA1_RSAENCRYPTION) : true) ? CompareContent(OID, SB_OID_MD2_RSAENCRYPTION) : true) ? CompareContent(OID, SB_OID_MD5_RSAENCRYPTION) : true) ? CompareContent(OID, SB_OID_SHA1_RSA) : true) ? CompareContent(OID, SB_OID_SHA224_RSAENCRYPTION) : true) ? CompareContent(OID, SB_OID_SHA256_RSAENCRYPTION) : true) ? CompareContent(OID, SB_OID_SHA384_RSAENCRYPTION) : true) ? CompareContent(OID, SB_OID_SHA512_RSAENCRYPTION) : true) ? CompareContent(OID, SB_OID_RSASIGNATURE_RIPEMD160_ISO9796) : true)
			{
				FSupportsSigning = true;
				FSupportsEncryption = true;
				FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			}
			else
				if (CompareContent(OID, SB_OID_RSAPSS))
				{
					FSupportsSigning = true;
					FSupportsEncryption = false;
					FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
				}
				else
					if (CompareContent(OID, SB_OID_RSAOAEP))
					{
						FSupportsSigning = false;
						FSupportsEncryption = true;
						FCryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
					}
					else
					{
						throw new EElPublicKeyCryptoError(String.Format("Unsupported algorithm: {0}", OIDToStr(OID)));
					}
			// The hash is found by turning the OID into an algorithm integer and mapping that
			// integer to its hash algorithm.
			FHashAlg = GetHashAlgorithmBySigAlgorithm(GetAlgorithmByOID(OID, false));
		}

        /// <summary>
        /// 0 to 3, 7 to 10 and 13 select PKCS1 with both operations, 11 selects PSS and 12 selects
        /// OAEP. Any other value leaves FOID empty and throws.
        /// </summary>
        public TElRSAPublicKeyCrypto(int Alg, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			Reset();
			FHashFuncOID = EmptyBuffer;
			FOID = EmptyBuffer;
			if (Alg >= 0 && Alg <= 3 ||
				Alg >= 7 && Alg <= 10 ||
				Alg == 13)
			{
				FSupportsSigning = true;
				FSupportsEncryption = true;
				FOID = GetOIDByPKAlgorithm(Alg);
				// If there is no public-key OID for the value, the signature OID lookup is tried.
				// If both are empty, the check below throws.
				if (GetLength(FOID) == 0)
					FOID = GetOIDBySigAlgorithm(Alg);
				FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
			}
			else
				if (Alg == 11)
				{
					FSupportsSigning = true;
					FSupportsEncryption = false;
					FOID = SB_OID_RSAPSS;
					FCryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
				}
				else
					if (Alg == 12)
					{
						FSupportsSigning = false;
						FSupportsEncryption = true;
						FOID = SB_OID_RSAOAEP;
						FCryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
					}
			if (CompareContent(FOID, EmptyBuffer))
			{
				throw new EElPublicKeyCryptoError(String.Format("Unsupported algorithm: {0}", Alg));
			}
			FHashAlg = GetHashAlgorithmBySigAlgorithm(Alg);
		}

        /// <summary>
        /// Copies settings from the identifier through the public properties, so each assignment is
        /// ignored while busy and reaches a live context otherwise. Identifier types other than the
        /// three handled throw.
        /// </summary>
        public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			TElRSAPublicKeyCrypto i = this;
			if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
				i.HashAlgorithm = (AlgorithmIdentifier as TElRSAAlgorithmIdentifier).HashAlgorithm;
			else
				if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
				{
					i.HashAlgorithm = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).HashAlgorithm;
					i.StrLabel = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).StrLabel;
					i.MGFAlgorithm = (AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).MGF;
				}
				else
					if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
					{
						i.HashAlgorithm = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).HashAlgorithm;
						i.SaltSize = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).SaltSize;
						i.TrailerField = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).TrailerField;
						i.MGFAlgorithm = (AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).MGF;
					}
					else
						throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}

        /// <summary>
        /// Does the reverse of LoadParameters. The getters for salt size, label, trailer field and
        /// MGF may first refresh from a live context.
        /// </summary>
        public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			TElRSAPublicKeyCrypto i = this;
			if (AlgorithmIdentifier is TElRSAAlgorithmIdentifier)
				(AlgorithmIdentifier as TElRSAAlgorithmIdentifier).HashAlgorithm = i.HashAlgorithm;
			else
				if (AlgorithmIdentifier is TElRSAOAEPAlgorithmIdentifier)
				{
					(AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).HashAlgorithm = i.HashAlgorithm;
					(AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).StrLabel = i.StrLabel;
					(AlgorithmIdentifier as TElRSAOAEPAlgorithmIdentifier).MGF = i.MGFAlgorithm;
				}
				else
					if (AlgorithmIdentifier is TElRSAPSSAlgorithmIdentifier)
					{
						(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).HashAlgorithm = i.HashAlgorithm;
						(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).SaltSize = i.SaltSize;
						(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).TrailerField = i.TrailerField;
						(AlgorithmIdentifier as TElRSAPSSAlgorithmIdentifier).MGF = i.MGFAlgorithm;
					}
					else
						throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}

        /// <summary>
        /// Picks a provider for key decryption without a parameter list and passes the key's own
        /// algorithm OID. Only a result whose algorithm class is 1 or 2 is wrapped as symmetric key
        /// material. Any other result is released before throwing, so the caller never receives it.
        /// </summary>
        public override TElKeyMaterial DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID,
			byte[] EncKeyAlgParams)
		{
			TElRSAPublicKeyCrypto d = this;
            TElCustomCryptoProvider cp = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecryptKey, 29697, null);
            TElCustomCryptoKey Key = cp.DecryptKey(EncKey, EncKeyStartIndex, EncKeySize, EncKeyAlgOID, EncKeyAlgParams, 
                d.KeyMaterial.FKey, GetOIDByAlgorithm(d.KeyMaterial.FKey.Algorithm), EmptyBuffer, null, null, null);
			int algClass = Key.CryptoProvider.GetAlgorithmClass(Key.Algorithm);
			if (algClass == 1 || algClass == 2)
				return new TElSymmetricKeyMaterial(Key, null);
			else
			{
				Key.CryptoProvider.ReleaseKey(ref Key);
				throw new EElPublicKeyCryptoError("Unsupported key material");
			}
		}

        /// <summary>
        /// Returns the shared descriptor, not a new one.
        /// </summary>
        public override TElPublicKeyCrypto.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

		/// <summary>
		/// Static helpers pass through to the shared MetaClass instance, so they can be used
		/// without creating a TElRSAPublicKeyCrypto.
		/// </summary>
		protected internal static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}

		protected internal static string GetName()
		{
			return MetaClass.instance.GetName();
		}

		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}

		/// <summary>
		/// The setter follows SetCryptoType, including the busy check and the support flags it
		/// changes.
		/// </summary>
		public TSBRSAPublicKeyCryptoType CryptoType { get { return FCryptoType; } set { TElRSAPublicKeyCrypto i = this; i.SetCryptoType(value); } }

		public bool UseAlgorithmPrefix { get { return FUseAlgorithmPrefix; } set { TElRSAPublicKeyCrypto i = this; i.SetUseAlgorithmPrefix(value); } }

		public byte[] HashFuncOID { get { return FHashFuncOID; } set { TElRSAPublicKeyCrypto i = this; i.SetHashFuncOID(value); } }

		/// <summary>
		/// This getter, and those of StrLabel, TrailerField and MGFAlgorithm, go through the Get
		/// methods, which may refresh the stored value from a live context. CryptoType,
		/// UseAlgorithmPrefix and HashFuncOID return their fields directly.
		/// </summary>
		public int SaltSize { get { TElRSAPublicKeyCrypto i = this; return i.GetSaltSize(); } set { TElRSAPublicKeyCrypto i = this; i.SetSaltSize(value); } }

		public string StrLabel { get { TElRSAPublicKeyCrypto i = this; return i.GetStrLabel(); } set { TElRSAPublicKeyCrypto i = this; i.SetStrLabel(value); } }

		public int TrailerField { get { TElRSAPublicKeyCrypto i = this; return i.GetTrailerField(); } set { TElRSAPublicKeyCrypto i = this; i.SetTrailerField(value); } }

		public int MGFAlgorithm { get { TElRSAPublicKeyCrypto i = this; return i.GetMGFAlgorithm(); } set { TElRSAPublicKeyCrypto i = this; i.SetMGFAlgorithm(value); } }
	}
}
