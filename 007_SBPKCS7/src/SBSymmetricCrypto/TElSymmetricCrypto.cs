/*
 * Wraps a symmetric cipher that runs through a pluggable crypto provider. Each constructor records
 * an algorithm, given as a numeric id or an OID, plus a cipher mode and an optional provider or
 * manager, and most check that the chosen provider supports it. Padding, nonce, tag size and
 * similar settings are cached in fields until InitializeEncryption or InitializeDecryption builds
 * a provider context from them; after that the accessors read and write the context directly.
 * Callers then feed data through EncryptUpdate or DecryptUpdate and end with the matching Finalize
 * call, or use the stream, buffer and AEAD helpers, which run that sequence in chunks and report
 * progress through OnProgress. The nested MetaClass singleton provides factory methods and static
 * queries for default key and block lengths and for algorithm support.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBConstants;
using SBUtils;
using SBCustomCrypto;
using SBRandom;
using SBCryptoProv;
using SBBlockCiphers;
using SBRC6Prov;
using SBRC5Prov;
using SBMD;
using SBGOST;
using SBSHA;
using SBCryptoProvUtils;
using SBDiffusers;
using SBChaCha20;
using SBCryptoProvDepMan;
using SBCryptoProvManager;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBCryptoProvManager.__Global;
using static SBSymmetricCrypto.__Global;

namespace SBSymmetricCrypto
{
    public class TElSymmetricCrypto : TElCustomCrypto
	{
		
		/// <summary>
		/// Must be set before either Initialize call. Its FKey is handed to the provider, and its
		/// FProvider can steer the choice made in GetSuitableCryptoProvider.
		/// </summary>
		internal TElSymmetricKeyMaterial FKeyMaterial;
		internal TSBProgressEvent FOnProgress;
		/// <summary>
		/// An explicit provider here takes priority over the manager, the key material's provider
		/// and the global default.
		/// </summary>
		internal TElCustomCryptoProvider FCryptoProvider;
		internal TElCustomCryptoProviderManager FCryptoProviderManager;
		/// <summary>
		/// Used only when FAlgOID is empty, because every branch below prefers a non-empty OID. The
		/// OID and mode-only constructors store 32767 here.
		/// </summary>
		internal int FAlgID;
		/// <summary>
		/// Its length decides between the OID form and the numeric-id form of each provider call.
		/// The id and mode-only constructors set it to EmptyBuffer.
		/// </summary>
		internal byte[] FAlgOID;
		internal TSBSymmetricCryptoMode FMode;
		/// <summary>
		/// Null until InitializeEncryption or InitializeDecryption runs. Once it exists, every
		/// Get/Set pair below switches from the cached fields to this context.
		/// </summary>
		internal TElCustomCryptoContext FContext;
		internal TSBSymmetricCipherPadding FPadding;
		/// <summary>
		/// These cached values reach the provider only when a context is created, through init
		/// parameters or context properties set right after creation.
		/// </summary>
		internal bool FCTRLittleEndian;
		internal byte[] FNonce;
		internal int FTagSize;
		internal int FAssociatedDataSize;
		internal int FPayloadSize;
		/// <summary>
		/// Read from the context once one exists; before that, the mode the constructor stored.
		/// </summary>
		internal TSBSymmetricCryptoMode GetMode()
		{
			if (FContext != null)
				return ConvertSymmetricCryptoMode(FContext.Mode);
			else
				return FMode;
		}
		
		/// <summary>
		/// Answers from the live context when there is one. Otherwise it asks the provider for the
		/// block-size property of the configured algorithm under the stored mode, using 0 as the
		/// fallback passed to GetIntegerPropFromBuffer.
		/// </summary>
		internal int GetBlockSize()
		{
			byte[] algOID = FAlgOID;
			int oidLength;
			// A null OID counts as length 0, so it falls through to the numeric-id form just as an
			// empty one does.
			int algOIDLen = algOID != null ? algOID.Length : 0;
			int oidLengthValue = algOIDLen;
			oidLength = oidLengthValue;
			if (FContext != null)
				return FContext.BlockSize;
			else
				if (oidLength > 0)
					return GetIntegerPropFromBuffer(
						GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, EmptyBuffer,
                        ConvertSymmetricCryptoMode(FMode), SB_ALGPROP_BLOCK_SIZE), 0);
				else
					return GetIntegerPropFromBuffer(
						GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, ConvertSymmetricCryptoMode(FMode),
                        SB_ALGPROP_BLOCK_SIZE), 0);
		}
		
		/// <summary>
		/// Before a context exists, this reports the provider's default key size for the algorithm,
		/// not the length of the key in FKeyMaterial. Afterwards it reports the context's key size.
		/// </summary>
		internal int GetKeySize()
		{
			byte[] algOID = FAlgOID;
			int oidLength;
			int algOIDLen = algOID != null ? algOID.Length : 0;
			int oidLengthValue = algOIDLen;
			oidLength = oidLengthValue;
			if (FContext != null)
				return FContext.KeySize;
			else
				if (oidLength > 0)
					return GetIntegerPropFromBuffer(
						GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, EmptyBuffer, 
                        ConvertSymmetricCryptoMode(FMode), SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
				else
					return GetIntegerPropFromBuffer(
						GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, 
						ConvertSymmetricCryptoMode(FMode), SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
		}
		
		internal TSBSymmetricCipherPadding GetPadding()
		{
			if (FContext != null)
				return ConvertSymmetricCipherPadding(FContext.Padding);
			else
				return FPadding;
		}
		
		/// <summary>
		/// While a context exists, the new value goes only to the context and FPadding keeps its
		/// old value. The next InitializeEncryption or InitializeDecryption rebuilds the context
		/// from FPadding. The other setters below split the same way.
		/// </summary>
		internal void SetPadding(TSBSymmetricCipherPadding Value)
		{
			if (FContext != null)
				FContext.Padding = ConvertSymmetricCipherPadding(Value);
			else
				FPadding = Value;
		}
		
		internal bool GetCTRLittleEndian()
		{
			if (FContext != null)
				return GetBoolFromBuffer(FContext.GetContextProp(SB_CTXPROP_CTR_LITTLE_ENDIAN, null), false);
			else
				return FCTRLittleEndian;
		}
		
		internal void SetCTRLittleEndian(bool Value)
		{
			if (FContext != null)
				FContext.SetContextProp(SB_CTXPROP_CTR_LITTLE_ENDIAN, GetBufferFromBool(Value));
			else
				FCTRLittleEndian = Value;
		}
		
		internal byte[] GetNonce()
		{
			if (FContext != null)
				return FContext.GetContextProp(SB_CTXPROP_AEAD_NONCE, null);
			else
				return FNonce;
		}
		
		/// <summary>
		/// Without a context, the nonce is cloned, so later changes to the caller's array do not
		/// reach FNonce. With a context, the array is passed to SetContextProp as given.
		/// </summary>
		internal void SetNonce(byte[] Value)
		{
			if (FContext != null)
				FContext.SetContextProp(SB_CTXPROP_AEAD_NONCE, Value);
			else
				FNonce = CloneArray(Value);
		}
		
		/// <summary>
		/// Context properties are byte buffers. Integers and booleans are converted with
		/// GetBufferFromInteger or GetBufferFromBool on write, and decoded with a 0 or false
		/// fallback on read.
		/// </summary>
		internal int GetTagSize()
		{
			if (FContext != null)
				return GetIntegerPropFromBuffer(FContext.GetContextProp(SB_CTXPROP_AEAD_TAG_SIZE, null), 0);
			else
				return FTagSize;
		}
		
		internal void SetTagSize(int Value)
		{
			if (FContext != null)
				FContext.SetContextProp(SB_CTXPROP_AEAD_TAG_SIZE, GetBufferFromInteger(Value));
			else
				FTagSize = Value;
		}
		
		/// <summary>
		/// Both CCM sizes only matter in CCM mode, because InitializeEncryption and
		/// InitializeDecryption add them to the parameters only for cmCCM.
		/// </summary>
		internal int GetAssociatedDataSize()
		{
			if (FContext != null)
				return GetIntegerPropFromBuffer(FContext.GetContextProp(SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE, null), 0);
			else
				return FAssociatedDataSize;
		}
		
		internal void SetAssociatedDataSize(int Value)
		{
			if (FContext != null)
				FContext.SetContextProp(SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE, GetBufferFromInteger(Value));
			else
				FAssociatedDataSize = Value;
		}
		
		internal int GetPayloadSize()
		{
			if (FContext != null)
				return GetIntegerPropFromBuffer(FContext.GetContextProp(SB_CTXPROP_CCM_PAYLOAD_SIZE, null), 0);
			else
				return FPayloadSize;
		}
		
		internal void SetPayloadSize(int Value)
		{
			if (FContext != null)
				FContext.SetContextProp(SB_CTXPROP_CCM_PAYLOAD_SIZE, GetBufferFromInteger(Value));
			else
				FPayloadSize = Value;
		}
		
		/// <summary>
		/// This flag has no cached field. Without a context it always reads false, and
		/// SetAssociatedData does nothing. EncryptAEAD and DecryptAEAD clear it after feeding the
		/// associated data and before the payload.
		/// </summary>
		internal bool GetAssociatedData()
		{
			if (FContext != null)
				return GetBoolFromBuffer(FContext.GetContextProp(SB_CTXPROP_AEAD_ASSOCIATED_DATA, null), false);
			else
				return false;
		}
		
		internal void SetAssociatedData(bool Value)
		{
			if (FContext != null)
				FContext.SetContextProp(SB_CTXPROP_AEAD_ASSOCIATED_DATA, GetBufferFromBool(Value));
		}
		
		
		/// <summary>
		/// Returns true to continue; a handler cancels by setting Cancel. With no handler attached
		/// it always returns true. Every caller turns a false result into an Interrupted by user
		/// error.
		/// </summary>
		protected bool DoProgress(long Total, long Current)
		{
			TSBBoolean Cancel = false;
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref Cancel);
			return Cancel == false;
		}
		
		/// <summary>
		/// Only stores the reference. An existing context keeps the key it was created with until
		/// the next Initialize call.
		/// </summary>
		protected virtual void SetKeyMaterial(TElSymmetricKeyMaterial Material)
		{
			FKeyMaterial = Material;
		}
		
		/// <summary>
		/// Returns true only when the algorithm class reported by the context, or by the provider
		/// for the OID or the id, equals 2.
		/// </summary>
		protected virtual bool GetNetIsStreamCipher()
		{
			if (FContext != null)
				return FContext.AlgorithmClass == 2;
			else
			{
				byte[] algOID = FAlgOID;
				int oidLength;
				int algOIDLen = algOID != null ? algOID.Length : 0;
				int oidLengthValue = algOIDLen;
				oidLength = oidLengthValue;
				if (oidLength > 0)
					return GetSuitableCryptoProvider().GetAlgorithmClass(FAlgOID, EmptyBuffer) == 2;
				else
					return GetSuitableCryptoProvider().GetAlgorithmClass(FAlgID) == 2;
			}
		}
		
		/// <summary>
		/// Computes the output size that the byte-array Encrypt and Decrypt require. Stream ciphers
		/// and CFB8/CTR modes keep the size unchanged. Otherwise the block size comes from the
		/// context, or from a provider query made with mode 0.
		/// </summary>
		protected int EstimatedOutputSize(int InputSize, bool Encrypt)
		{
			TElSymmetricCrypto self = this;
			int res;
			int blockSize;
			
			if (self.IsStreamCipher)
			{
				res = InputSize;
				return res;
			}
			
			// CFB8 and CTR turn each input byte into one output byte, so no room for padding is
			// needed.
			if (FMode == TSBSymmetricCryptoMode.cmCFB8 || FMode == TSBSymmetricCryptoMode.cmCTR)
			{
				res = InputSize;
				return res;
			}
			
			if (FContext != null)
				blockSize = FContext.BlockSize;
			else
			{
				byte[] algOID = FAlgOID;
				int oidLength;
				int algOIDLen = algOID != null ? algOID.Length : 0;
				int oidLengthValue = algOIDLen;
				oidLength = oidLengthValue;
				if (oidLength > 0)
					blockSize = GetIntegerPropFromBuffer(
						GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgOID, EmptyBuffer, 0, SB_ALGPROP_BLOCK_SIZE), 
                        0);
				else
					blockSize = GetIntegerPropFromBuffer(
						GetSuitableCryptoProvider().GetAlgorithmProperty(FAlgID, 0, SB_ALGPROP_BLOCK_SIZE), 0);
			}

            // PKCS5 encryption always adds between 1 and blockSize bytes. With blockSize 16, input
            // 20 gives 20 + 16 - 4 = 32, and input 32 gives 32 + 16 - 0 = 48, a whole extra block.
            // Decryption estimates the input size for both paddings, and any other padding throws.
            // self.Padding reads the context's padding once a context exists.
            if (Encrypt)
			
            if (self.Padding == TSBSymmetricCipherPadding.cpPKCS5)
				res = InputSize + blockSize - InputSize % blockSize;
			else
				if (self.Padding == TSBSymmetricCipherPadding.cpNone)
					res = InputSize;
				else
					throw new EElSymmetricCryptoError("Internal exception");
			else
				if (self.Padding == TSBSymmetricCipherPadding.cpPKCS5)
					res = InputSize;
				else
					if (self.Padding == TSBSymmetricCipherPadding.cpNone)
						res = InputSize;
					else
						throw new EElSymmetricCryptoError("Internal exception");

            return res;
        }
		
		
		/// <summary>
		/// Runs last in every constructor except the parameterless one, so an override sees the
		/// algorithm fields already set. The defaults are PKCS5 padding and a counter that is not
		/// little-endian.
		/// </summary>
		protected virtual void Init()
		{
			FPadding = TSBSymmetricCipherPadding.cpPKCS5;
            FCTRLittleEndian = false;
		}
		
		/// <summary>
		/// The context is released through the provider that created it, not through
		/// GetSuitableCryptoProvider. base.Dispose sits in finally, so it still runs if the release
		/// throws. The whole body is skipped when em is true.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!em)
			{
				try
				{
					if (Disposing)
					{
						if (FContext != null && FContext.CryptoProvider != null)
							FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
						FAlgOID = null;
						FNonce = null;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Chooses the provider for every call, in this order: the explicit CryptoProvider; with a
		/// manager, the key material's provider if the manager allows it, else the manager's
		/// default; without a manager, the key material's provider; finally the global default
		/// manager's default provider. It is re-evaluated on each call, so changing CryptoProvider,
		/// CryptoProviderManager or KeyMaterial between Initialize and Update routes later calls to
		/// a different provider than the one that created FContext.
		/// </summary>
		protected virtual TElCustomCryptoProvider GetSuitableCryptoProvider()
		{
			if (FCryptoProvider != null)
				return FCryptoProvider;
			else
				if (FCryptoProviderManager != null)
				if (FKeyMaterial != null && FKeyMaterial.FProvider != null && FCryptoProviderManager.IsProviderAllowed(FKeyMaterial.FProvider))
					return FKeyMaterial.FProvider;
				else
					return FCryptoProviderManager.DefaultCryptoProvider;
			else
				if (FKeyMaterial != null && FKeyMaterial.FProvider != null)
					return FKeyMaterial.FProvider;
				else
					return DefaultCryptoProviderManager().DefaultCryptoProvider;
		}

        /// <summary>
        /// Always throws, so a usable instance needs one of the constructors below.
        /// MetaClass.@new() with no arguments reaches this one.
        /// </summary>
        public TElSymmetricCrypto()
        {
            throw new EElSymmetricCryptoError("This constructor is pure virtual, please use another one");
		}
		
		
/// <summary>
/// The support check runs before any field other than FCryptoProvider is set. The provider is
/// therefore chosen from CryptoProvider alone, or from the global default when that is null.
/// </summary>
public TElSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgID, ConvertSymmetricCryptoMode(Mode)))
			{
                string errorFormat = "Unsupported algorithm {0}";
                object[] errorArgs = new object[1];
				errorArgs[0] = AlgID;
				throw new EElSymmetricCryptoError(string.Format(errorFormat, errorArgs));
			}
			
			FContext = null;
			FAlgID = AlgID;
			FMode = Mode;
			FAlgOID = EmptyBuffer;
			// Only this constructor seeds the AEAD fields, with an empty nonce and a 16-byte tag.
			// The other constructors leave FNonce null and FTagSize 0 unless a setter is called.
			FNonce = EmptyArray;
			FTagSize = 16;
			FPayloadSize = 0;
			FAssociatedDataSize = 0;
			
			Init();
		}
		
/// <summary>
/// OID form. The id field gets 32767 and FAlgOID keeps the caller's array, so every later query
/// takes the OID branch. Errors show the OID through OIDToStr.
/// </summary>
public TElSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgOID, EmptyBuffer, ConvertSymmetricCryptoMode(Mode)))
			{
                string errorFormat = "Unsupported algorithm ({0})";
                object[] errorArgs = new object[1];
				errorArgs[0] = OIDToStr(AlgOID);
				throw new EElSymmetricCryptoError(string.Format(errorFormat, errorArgs));
			}
			
			FContext = null;
			FAlgID = 32767;
			FMode = Mode;
			FAlgOID = AlgOID;
			
			Init();
		}

/// <summary>
/// Stream ciphers get cmDefault, and block ciphers turn cmDefault into cmCBC. No support check is
/// made. IsStreamCipher is read before FAlgOID and FAlgID are assigned, so the answer comes from a
/// GetNetIsStreamCipher override or from a provider query with the id still 0.
/// </summary>
public TElSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			TElSymmetricCrypto self = this;
			FCryptoProvider = CryptoProvider;
			if (self.IsStreamCipher)
				FMode = TSBSymmetricCryptoMode.cmDefault;
			else
			{
				if (Mode == TSBSymmetricCryptoMode.cmDefault)
					Mode = TSBSymmetricCryptoMode.cmCBC;
				FMode = Mode;
			}
			FContext = null;
			FKeyMaterial = null;
			FAlgOID = EmptyBuffer;
			FAlgID = 32767;
			Init();
		}
		
/// <summary>
/// The manager is stored before the support check, so the check already uses the manager's provider
/// choice.
/// </summary>
public TElSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
			
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgID, ConvertSymmetricCryptoMode(Mode)))
			{
                string errorFormat = "Unsupported algorithm {0}";
                object[] errorArgs = new object[1];
				errorArgs[0] = AlgID;
				throw new EElSymmetricCryptoError(string.Format(errorFormat, errorArgs));
			}
			
			FContext = null;
			FAlgID = AlgID;
			FMode = Mode;
			FAlgOID = EmptyBuffer;
			
			Init();
		}
		
/// <summary>
/// OID form with a manager. The caller's OID array is stored by reference, not cloned.
/// </summary>
public TElSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
			
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(AlgOID, EmptyBuffer, ConvertSymmetricCryptoMode(Mode)))
			{
                string errorFormat = "Unsupported algorithm ({0})";
                object[] errorArgs = new object[1];
				errorArgs[0] = OIDToStr(AlgOID);
				throw new EElSymmetricCryptoError(string.Format(errorFormat, errorArgs));
			}
			
			FContext = null;
			FAlgID = 32767;
			FMode = Mode;
			FAlgOID = AlgOID;
			
			Init();
		}
		
/// <summary>
/// Manager variant of the mode-only constructor. The manager is stored first, so the stream check
/// already sees it.
/// </summary>
public TElSymmetricCrypto(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			TElSymmetricCrypto self = this;
			FCryptoProvider = CryptoProvider;
			FCryptoProviderManager = Manager;
			
			if (self.IsStreamCipher)
				FMode = TSBSymmetricCryptoMode.cmDefault;
			else
			{
				if (Mode == TSBSymmetricCryptoMode.cmDefault)
					Mode = TSBSymmetricCryptoMode.cmCBC;
				FMode = Mode;
			}

            FContext = null;
			FKeyMaterial = null;
			FAlgOID = EmptyBuffer;
			FAlgID = 32767;
			Init();
		}
		
		/// <summary>
		/// Discards any earlier context, then builds a fresh one from the cached fields, so calling
		/// it again restarts an operation. It throws before reaching the provider if no key
		/// material is set.
		/// </summary>
		public virtual void InitializeEncryption()
		{
			if (FContext != null && FContext.CryptoProvider != null)
				FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			if (FKeyMaterial == null)
				throw new EElSymmetricCryptoError("Key material is not set");
			TElCPParameters Params = new  TElCPParameters();
            try
            {
                // CCM and GCM receive the nonce and tag size at creation. CCM also needs the
                // associated-data and payload lengths in advance, which is why EncryptAEAD fills
                // those fields before calling here.
                if (FMode == TSBSymmetricCryptoMode.cmCCM || FMode == TSBSymmetricCryptoMode.cmGCM)
                {
                    Params.Add(SB_CTXPROP_AEAD_NONCE, FNonce, 0);
                    Params.Add(SB_CTXPROP_AEAD_TAG_SIZE, GetBufferFromInteger(FTagSize), 0);
                    if (FMode == TSBSymmetricCryptoMode.cmCCM)
                    {
                        Params.Add(SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE, GetBufferFromInteger(FAssociatedDataSize), 0);
                        Params.Add(SB_CTXPROP_CCM_PAYLOAD_SIZE, GetBufferFromInteger(FPayloadSize), 0);
                    }
                }
                // This parameter is added only for an RC4 subclass instance with a positive skip
                // count.
                if ((this is TElRC4SymmetricCrypto) && (this as TElRC4SymmetricCrypto).SkipKeystreamBytes > 0)
                    Params.Add(SB_CTXPROP_SKIP_KEYSTREAM_BYTES, GetBufferFromInteger((this as TElRC4SymmetricCrypto).SkipKeystreamBytes), 0);
                byte[] algOID = FAlgOID;
                int oidLength;
                int algOIDLen = algOID != null ? algOID.Length : 0;
                int oidLengthValue = algOIDLen;
                oidLength = oidLengthValue;
                if (oidLength == 0)
                    FContext = GetSuitableCryptoProvider().EncryptInit(FAlgID, ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey,
                        Params, null, null);
                else
                    FContext = GetSuitableCryptoProvider().EncryptInit(FAlgOID, EmptyBuffer, ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, Params, null, null);
            }
            finally
            {
                // Params is freed in finally, whether or not EncryptInit succeeds.
                object paramsObj = Params;
                FreeAndNil(ref paramsObj);
                Params = paramsObj as TElCPParameters;
            }
            // Padding and counter byte order come from the fields, not from values set on a
            // previous context. They are applied as context properties once the context exists.
            FContext.Padding = ConvertSymmetricCipherPadding(FPadding);
			FContext.SetContextProp(SB_CTXPROP_CTR_LITTLE_ENDIAN, GetBufferFromBool(FCTRLittleEndian));
		}
		
		/// <summary>
		/// Mirror of InitializeEncryption using DecryptInit, with the same AEAD and RC4 parameters.
		/// </summary>
		public virtual void InitializeDecryption()
		{
			if (FContext != null && FContext.CryptoProvider != null)
				FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			if (FKeyMaterial == null)
				throw new EElSymmetricCryptoError("Key material is not set");
			TElCPParameters Params = new TElCPParameters();
            try
            {
                if (FMode == TSBSymmetricCryptoMode.cmCCM || FMode == TSBSymmetricCryptoMode.cmGCM)
                {
                    Params.Add(SB_CTXPROP_AEAD_NONCE, FNonce, 0);
                    Params.Add(SB_CTXPROP_AEAD_TAG_SIZE, GetBufferFromInteger(FTagSize), 0);
                    if (FMode == TSBSymmetricCryptoMode.cmCCM)
                    {
                        Params.Add(SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE, GetBufferFromInteger(FAssociatedDataSize), 0);
                        Params.Add(SB_CTXPROP_CCM_PAYLOAD_SIZE, GetBufferFromInteger(FPayloadSize), 0);
                    }
                }
                if ((this is TElRC4SymmetricCrypto) && (this as TElRC4SymmetricCrypto).SkipKeystreamBytes > 0)
                    Params.Add(SB_CTXPROP_SKIP_KEYSTREAM_BYTES, GetBufferFromInteger((this as TElRC4SymmetricCrypto).SkipKeystreamBytes), 0);
                byte[] algOID = FAlgOID;
                int oidLength;
                int algOIDLen = algOID != null ? algOID.Length : 0;
                int oidLengthValue = algOIDLen;
                oidLength = oidLengthValue;
                if (oidLength == 0)
                    FContext = GetSuitableCryptoProvider().DecryptInit(FAlgID, ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey,
                        Params, null, null);
                else
                    FContext = GetSuitableCryptoProvider().DecryptInit(FAlgOID, EmptyBuffer, ConvertSymmetricCryptoMode(FMode), FKeyMaterial.FKey, Params, null, null);
            }
            finally
            {
                object paramsObj = Params;
                FreeAndNil(ref paramsObj);
                Params = paramsObj as TElCPParameters;
            }
            FContext.Padding = ConvertSymmetricCipherPadding(FPadding);
			FContext.SetContextProp(SB_CTXPROP_CTR_LITTLE_ENDIAN, GetBufferFromBool(FCTRLittleEndian));
		}
		
		/// <summary>
		/// Encrypts from InStream's current position to its end and writes to OutStream in
		/// 16384-byte chunks, so InStream must support Length and Position. The progress total is
		/// the number of bytes left at the start, and Current counts the bytes read.
		/// </summary>
		public void Encrypt(Stream InStream, Stream OutStream)
		{
			TElSymmetricCrypto self = this;
			int count;
			int Result;
			long Total;
			long Current;
            byte[] TempInBuf, TempOutBuf;
            TempInBuf = null;
            TempOutBuf = null;

            try
            {
                Total = InStream.Length - InStream.Position;
                Current = 0;
                SetLength(ref TempInBuf, 16384);
                SetLength(ref TempOutBuf, 16384);
                InitializeEncryption();
                if (!self.DoProgress(Total + Current, Current))
                    throw new EElSymmetricCryptoError("Interrupted by user");
                while (Total > 0)
                {
                    // Read may return fewer bytes than asked. Total drops by the actual count, and
                    // the loop runs until the computed remainder is used up.
                    count = InStream.Read(TempInBuf, 0, (int)Min(16384L, Total));
                    Total -= count;
                    // Result is reset to the buffer capacity before each update, because the
                    // provider replaces it with the number of bytes produced, which is what gets
                    // written.
                    Result = 16384;
                    self.EncryptUpdate(TempInBuf, 0, count, ref TempOutBuf, 0, ref Result);
                    OutStream.Write(TempOutBuf, 0, Result);
                    Current += count;
                    if (!self.DoProgress(Total + Current, Current))
                        throw new EElSymmetricCryptoError("Interrupted by user");
                }
                // The final call flushes any output the provider held back. Nothing is written
                // when it returns 0.
                Result = 16384;
                FinalizeEncryption(ref TempOutBuf, 0, ref Result);
                if (Result > 0)
                    OutStream.Write(TempOutBuf, 0, Result);
                if (!self.DoProgress(Current, Current))
                    throw new EElSymmetricCryptoError("Interrupted by user");
            }
            finally
            {
                TempInBuf = null;
                TempOutBuf = null;
            }
		}
		
		/// <summary>
		/// InCount 0 means decrypt everything left in InStream. A positive value caps the bytes
		/// read; for example, InCount 100 with 60 bytes left reads 60.
		/// </summary>
		public void Decrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)]int InCount)
		{
			TElSymmetricCrypto self = this;
			int count;
			int Result;
			long Total;
			long Current;
            byte[] TempInBuf, TempOutBuf;
            TempInBuf = null;
            TempOutBuf = null;
            try
            {
                if (InCount == 0)
                    Total = InStream.Length - InStream.Position;
                else
                    Total = Min(InCount, InStream.Length - InStream.Position);
                SetLength(ref TempInBuf, 16384);
                SetLength(ref TempOutBuf, 16384);
                Current = 0;
                InitializeDecryption();
                if (!self.DoProgress(Total + Current, Current))
                    throw new EElSymmetricCryptoError("Interrupted by user");
                while (Total > 0)
                {
                    count = InStream.Read(TempInBuf, 0, (int)Min(16384L, Total));
                    Total -= count;
                    Result = 16384;
                    self.DecryptUpdate(TempInBuf, 0, count, ref TempOutBuf, 0, ref Result);
                    OutStream.Write(TempOutBuf, 0, Result);
                    Current += count;
                    if (!self.DoProgress(Total + Current, Current))
                        throw new EElSymmetricCryptoError("Interrupted by user");
                }
                Result = 16384;
                FinalizeDecryption(ref TempOutBuf, 0, ref Result);
                // A negative size from FinalizeDecryption becomes an authentication failure.
                // Plaintext already written by the loop stays in OutStream.
                if (Result < 0)
                    throw new EElSymmetricCryptoError("Authentication failed");
                if (Result > 0)
                    OutStream.Write(TempOutBuf, 0, Result);
                if (!self.DoProgress(Current, Current))
                    throw new EElSymmetricCryptoError("Interrupted by user");
            }
            finally
            {
                TempInBuf = null;
                TempOutBuf = null;
            }
		}
		
		/// <summary>
		/// OutSize 0 is a size query: the estimate is returned in OutSize and nothing is encrypted.
		/// Otherwise OutSize is the capacity from OutIndex onward and must reach the estimate, for
		/// example 32 for 20 input bytes with a 16-byte PKCS5 block.
		/// </summary>
		public void Encrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TElSymmetricCrypto self = this;
			int res = self.EstimatedOutputSize(InSize, true);
			if (OutSize == 0)
			{
				OutSize = res;
				return;
			}
			
			if (OutSize < res)
				throw new EElSymmetricCryptoError("Output buffer too small");
			InitializeEncryption();
			
			int PartInSize, PartOutSize;
			int CurrIn = InIndex;
			int CurrOut = OutIndex;
			int FullInSize = InSize;
			while (InSize > 0)
			{
				// Input is fed in pieces of at most 65536 bytes. Each piece gets the remaining
				// capacity as its output limit, and CurrOut and OutSize move by the bytes actually
				// written.
				PartInSize = (int)Min(65536L, InSize);
				PartOutSize = OutSize;
				self.EncryptUpdate(InBuffer, CurrIn, PartInSize, ref OutBuffer, CurrOut, ref PartOutSize);
				CurrIn += PartInSize;
				CurrOut += PartOutSize;
				InSize -= PartInSize;
				OutSize -= PartOutSize;
				if (!self.DoProgress(FullInSize, FullInSize - InSize))
					throw new EElSymmetricCryptoError("Interrupted by user");
			}
			
			// After the final call, OutSize becomes the total written. With OutIndex 10, updates
			// ending at CurrOut 42 and 16 final bytes, CurrOut is 58 and OutSize 48.
			FinalizeEncryption(ref OutBuffer, CurrOut, ref OutSize);
			CurrOut += OutSize;
			OutSize = CurrOut - OutIndex;
		}
		
		/// <summary>
		/// Needs InitializeEncryption first, because FContext is passed straight to the provider.
		/// OutSize goes in as capacity and comes back as the number of bytes written.
		/// </summary>
		public void EncryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().EncryptUpdate(FContext, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}
		
		/// <summary>
		/// Ends the operation but does not release the context, which stays until the next
		/// Initialize call or Dispose.
		/// </summary>
		public virtual void FinalizeEncryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().EncryptFinal(FContext, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}
		
		/// <summary>
		/// Valid only in CCM or GCM mode. The required size is payload plus tag; for example, 100
		/// bytes with a 16-byte tag need 116. OutSize 0 returns that figure without encrypting.
		/// </summary>
		public virtual void EncryptAEAD(byte[] AssociatedData, int ADataIndex, int ADataSize, byte[] InBuffer, int InIndex, 
			int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TElSymmetricCrypto self = this;
			if (FMode != TSBSymmetricCryptoMode.cmCCM && FMode != TSBSymmetricCryptoMode.cmGCM)
				throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
			
			int res = InSize + FTagSize;
			if (OutSize == 0)
			{
				OutSize = res;
				return;
			}
			
			if (OutSize < res)
				throw new EElSymmetricCryptoError("Output buffer too small");
			
			// CCM lengths must be known before the context exists, so they are stored now for
			// InitializeEncryption to pass on. This overwrites any AssociatedDataSize or
			// PayloadSize set earlier.
			if (FMode == TSBSymmetricCryptoMode.cmCCM)
			{
				FAssociatedDataSize = ADataSize;
				FPayloadSize = InSize;
			}
			
			InitializeEncryption();
			
			int PartInSize, PartOutSize;
			int CurrIn, CurrOut;
			int FullInSize = ADataSize + InSize;
			// Associated data goes through the same update call, but with output index 0 and
			// PartOutSize starting at 0. CurrOut is not advanced in this phase.
			if (ADataSize > 0)
			{
				CurrIn = ADataIndex;
                CurrOut = 0;
                PartOutSize = 0;
				while (ADataSize > 0)
				{
					PartInSize = (int)Min(65536L, ADataSize);
					self.EncryptUpdate(AssociatedData, CurrIn, PartInSize, ref OutBuffer, 0, ref PartOutSize);
					CurrIn += PartInSize;
					ADataSize -= PartInSize;
					// Progress counts associated data and payload together against FullInSize; for
					// example, 10 + 100 gives 110.
					if (!self.DoProgress(FullInSize, FullInSize - ADataSize))
						throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
			// Clearing the flag on the context switches it from associated data to payload input
			// before the payload loop writes from OutIndex.
			self.AssociatedData = false;
			CurrIn = InIndex;
			CurrOut = OutIndex;
			while (InSize > 0)
			{
				PartInSize = (int)Min(65536L, InSize);
				PartOutSize = OutSize;
				self.EncryptUpdate(InBuffer, CurrIn, PartInSize, ref OutBuffer, CurrOut, ref PartOutSize);
				CurrIn += PartInSize;
				CurrOut += PartOutSize;
				InSize -= PartInSize;
				OutSize -= PartOutSize;
				if (!self.DoProgress(FullInSize, FullInSize - InSize))
					throw new EElSymmetricCryptoError("Interrupted by user");
			}
			
			// The final call writes whatever output remains into the capacity left. OutSize then
			// becomes the span from OutIndex to the end of that output.
			FinalizeEncryption(ref OutBuffer, CurrOut, ref OutSize);
			CurrOut += OutSize;
			OutSize = CurrOut - OutIndex;
		}
		
		/// <summary>
		/// Unlike Encrypt, the whole input goes to a single DecryptUpdate call, with no chunking
		/// and no progress events. The estimate equals InSize, so the capacity must cover the full
		/// ciphertext length.
		/// </summary>
		public void Decrypt(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TElSymmetricCrypto self = this;
			int res = self.EstimatedOutputSize(InSize, false);
			if (OutSize == 0)
			{
				OutSize = res;
				return;
			}
			if (OutSize < res)
				throw new EElSymmetricCryptoError("Output buffer too small");
			InitializeDecryption();
			// Update gets the full capacity. Finalize gets what is left after the update's output
			// and writes right behind it, and the two counts are added; for example, 32 from the
			// update and 12 from the final give OutSize 44.
			int PartOutSize = OutSize;
			self.DecryptUpdate(InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref PartOutSize);
			OutSize -= PartOutSize;
			FinalizeDecryption(ref OutBuffer, OutIndex + PartOutSize, ref OutSize);
			OutSize += PartOutSize;
		}
		
		/// <summary>
		/// Required capacity is the input minus the tag; for example, 116 bytes with a 16-byte tag
		/// need 100. For CCM, the stored payload size is InSize itself, the full input length.
		/// </summary>
		public virtual void DecryptAEAD(byte[] AssociatedData, int ADataIndex, int ADataSize, byte[] InBuffer, 
			int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			TElSymmetricCrypto self = this;
			if (FMode != TSBSymmetricCryptoMode.cmCCM && FMode != TSBSymmetricCryptoMode.cmGCM)
				throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
			
			int res = InSize - FTagSize;
			if (OutSize == 0)
			{
				OutSize = res;
				return;
			}
			if (OutSize < res)
				throw new EElSymmetricCryptoError("Output buffer too small");
			
			if (FMode == TSBSymmetricCryptoMode.cmCCM)
			{
				FAssociatedDataSize = ADataSize;
				FPayloadSize = InSize;
			}
			
			InitializeDecryption();
			
			int PartInSize, PartOutSize;
			int CurrIn, CurrOut;
			int FullInSize = ADataSize + InSize;
			// Associated data is fed through DecryptUpdate in pieces of at most 65536 bytes, with
			// no output position advanced, mirroring EncryptAEAD.
			if (ADataSize > 0)
			{
				CurrIn = ADataIndex;
                CurrOut = 0;
                PartOutSize = 0;
				while (ADataSize > 0)
				{
					PartInSize = (int)Min(65536L, ADataSize);
					self.DecryptUpdate(AssociatedData, CurrIn, PartInSize, ref OutBuffer, 0, ref PartOutSize);
					CurrIn += PartInSize;
					ADataSize -= PartInSize;
					if (!self.DoProgress(FullInSize, FullInSize - ADataSize))
						throw new EElSymmetricCryptoError("Interrupted by user");
				}
			}
            self.AssociatedData = false;
			CurrIn = InIndex;
			CurrOut = OutIndex;
			while (InSize > 0)
			{
				PartInSize = (int)Min(65536L, InSize);
				PartOutSize = OutSize;
				self.DecryptUpdate(InBuffer, CurrIn, PartInSize, ref OutBuffer, CurrOut, ref PartOutSize);
				CurrIn += PartInSize;
				CurrOut += PartOutSize;
				InSize -= PartInSize;
				OutSize -= PartOutSize;
				
				if (!self.DoProgress(FullInSize, FullInSize - InSize))
					throw new EElSymmetricCryptoError("Interrupted by user");
			}
			
			// The final call writes from CurrOut into the capacity left, and OutSize becomes the
			// span from OutIndex to the end of that output.
			FinalizeDecryption(ref OutBuffer, CurrOut, ref OutSize);
			CurrOut += OutSize;
			OutSize = CurrOut - OutIndex;
		}
		
		/// <summary>
		/// Needs InitializeDecryption first. As with EncryptUpdate, OutSize is the capacity on
		/// entry and the number of bytes written on return.
		/// </summary>
		public void DecryptUpdate(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().DecryptUpdate(FContext, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}
		
		/// <summary>
		/// Decrypt(Stream) treats a negative OutSize from this call as an authentication failure.
		/// </summary>
		public virtual void FinalizeDecryption(ref byte[] OutBuffer, int OutIndex, ref int OutSize)
		{
			GetSuitableCryptoProvider().DecryptFinal(FContext, ref OutBuffer, OutIndex, ref OutSize, null, null, null);
		}

		/// <summary>
		/// Returns the shared MetaClass singleton. Being virtual, it can be overridden to return
		/// another instance.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <summary>
		/// These static helpers forward to the virtual methods of the MetaClass singleton and add
		/// no logic of their own.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, 
            TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen, Manager, CryptoProvider);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, 
            TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen, Manager, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgOID, Manager, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(int AlgID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgID, Manager, CryptoProvider);
		}

		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen, CryptoProvider);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProvider CryptoProvider)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgOID, CryptoProvider);
		}

		protected static bool IsAlgorithmSupported(int AlgID, TElCustomCryptoProvider CryptoProvider)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgID, CryptoProvider);
		}

/// <summary>
/// Class-level companion: one shared instance, factory methods that mirror the constructors, and
/// provider queries that need no object.
/// </summary>
public class MetaClass
{
        protected internal MetaClass()
        {
        }

        public static MetaClass Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Created once when the type is initialized and exposed through Instance.
        /// </summary>
        internal static readonly MetaClass instance = new MetaClass();

public virtual Type ActualType
        {
			get
			{
				return typeof(TElSymmetricCrypto);
			}
		}
		
public virtual object @new(TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			return new  TElSymmetricCrypto(Mode, Manager, CryptoProvider);
		}
		
public virtual object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			return new  TElSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
		}
		
public virtual object @new(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			return new  TElSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
		}
		
public virtual object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			return new  TElSymmetricCrypto(Mode, CryptoProvider);
		}
		
public virtual object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			return new  TElSymmetricCrypto(AlgOID, Mode, CryptoProvider);
		}
		
public virtual object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			return new  TElSymmetricCrypto(AlgID, Mode, CryptoProvider);
		}
		
/// <summary>
/// Reaches the parameterless constructor, which always throws.
/// </summary>
public virtual object @new()
		{
			return new  TElSymmetricCrypto();
		}

		/// <summary>
		/// Without an explicit provider, this asks the given manager, or the global default
		/// manager, for a suitable provider for the OID with mode 0. It then reads the default key
		/// size and the block size. Both ref values are overwritten, so their incoming values are
		/// ignored.
		/// </summary>
		protected internal virtual void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, 
            TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
			{
				if (Manager == null)
					Manager = DefaultCryptoProviderManager();
				CryptoProvider = Manager.GetSuitableProvider(OID, EmptyBuffer, 0);
			}
			KeyLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, EmptyBuffer, 0, 
                SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			BlockLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, EmptyBuffer, 0, 
                SB_ALGPROP_BLOCK_SIZE), 0);
		}
		
/// <summary>
/// Numeric-id version of the same lookup, also made with mode 0.
/// </summary>
protected internal virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, TElCustomCryptoProviderManager Manager, 
            TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
			{
				if (Manager == null)
					Manager = DefaultCryptoProviderManager();
				CryptoProvider = Manager.GetSuitableProvider(AlgID, 0);
			}
			KeyLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			BlockLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, SB_ALGPROP_BLOCK_SIZE), 0);
		}
		
/// <summary>
/// An explicit provider answers for itself; otherwise the manager, or the global default manager,
/// answers. Checks use mode 0, so support under a specific mode is not tested.
/// </summary>
protected internal virtual bool IsAlgorithmSupported(byte[] AlgOID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
				if (Manager != null)
					return Manager.IsAlgorithmSupported(AlgOID, EmptyBuffer, 0);
				else
					return DefaultCryptoProviderManager().IsAlgorithmSupported(AlgOID, EmptyBuffer, 0);
			else
				return CryptoProvider.IsAlgorithmSupported(AlgOID, EmptyBuffer, 0);
		}

		protected internal virtual bool IsAlgorithmSupported(int AlgID, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
				if (Manager != null)
					return Manager.IsAlgorithmSupported(AlgID, 0);
				else
					return DefaultCryptoProviderManager().IsAlgorithmSupported(AlgID, 0);
			else
				return CryptoProvider.IsAlgorithmSupported(AlgID, 0);
		}
		
/// <summary>
/// Provider-only overload. With no provider, the global default manager picks a suitable one for
/// the OID.
/// </summary>
protected internal virtual void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
				CryptoProvider = DefaultCryptoProviderManager().GetSuitableProvider(OID, EmptyBuffer, 0);
			KeyLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, EmptyBuffer, 0, 
				SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			BlockLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, EmptyBuffer, 0, SB_ALGPROP_BLOCK_SIZE), 
				0);
		}
		
protected internal virtual void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
				CryptoProvider = DefaultCryptoProviderManager().GetSuitableProvider(AlgID, 0);
			KeyLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			BlockLen = GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(AlgID, 0, SB_ALGPROP_BLOCK_SIZE), 0);
		}
		
/// <summary>
/// Without a provider, the global default manager answers; again only mode 0 is checked.
/// </summary>
protected internal virtual bool IsAlgorithmSupported(byte[] AlgOID, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
				return DefaultCryptoProviderManager().IsAlgorithmSupported(AlgOID, EmptyBuffer, 0);
			else
				return CryptoProvider.IsAlgorithmSupported(AlgOID, EmptyBuffer, 0);
		}

protected internal virtual bool IsAlgorithmSupported(int AlgID, [DefaultParameterValue(null)]TElCustomCryptoProvider CryptoProvider)
		{
			if (CryptoProvider == null)
				return DefaultCryptoProviderManager().IsAlgorithmSupported(AlgID, 0);
			else
				return CryptoProvider.IsAlgorithmSupported(AlgID, 0);
		}
    }

		/// <summary>
		/// Handlers combine into one multicast delegate. DoProgress passes the same Cancel by ref
		/// to each handler in turn, so the value left by the last handler decides.
		/// </summary>
		public event TSBProgressEvent OnProgress
		{
			add
			{
				FOnProgress = (TSBProgressEvent)Delegate.Combine(FOnProgress, value);
			}
			remove
			{
				FOnProgress = (TSBProgressEvent)Delegate.Remove(FOnProgress, value);
			}
		}
		
		/// <summary>
		/// Holds 32767 for instances built from an OID or from a mode only.
		/// </summary>
		public int AlgID
		{
			get
			{
				return FAlgID;
			}
		}
		
		/// <summary>
		/// Setting goes through the virtual SetKeyMaterial, and takes effect at the next Initialize
		/// call.
		/// </summary>
		public TElSymmetricKeyMaterial KeyMaterial
		{
			get
			{
				return FKeyMaterial;
			}
			set
			{
				SetKeyMaterial(value);
			}
		}
		
		/// <summary>
		/// Read-only. It returns the constructor's mode until a context exists, then the context's
		/// mode.
		/// </summary>
		public TSBSymmetricCryptoMode Mode
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetMode();
			}
		}
		
		/// <summary>
		/// Computed on each read, which queries the provider when no context exists yet.
		/// </summary>
		public int BlockSize
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetBlockSize();
			}
		}
		
		public int KeySize
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetKeySize();
			}
		}
		
		/// <summary>
		/// A value set before initialization is what the next context receives. Once a context
		/// exists, see SetPadding for how the two copies diverge.
		/// </summary>
		public TSBSymmetricCipherPadding Padding
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetPadding();
			}
			set
			{
				TElSymmetricCrypto self = this;
				self.SetPadding(value);
			}
		}
		
		public bool CTRLittleEndian
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetCTRLittleEndian();
			}
			set
			{
				TElSymmetricCrypto self = this;
				self.SetCTRLittleEndian(value);
			}
		}
		
		public byte[] Nonce
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetNonce();
			}
			set
			{
				TElSymmetricCrypto self = this;
				self.SetNonce(value);
			}
		}
		
		public int TagSize
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetTagSize();
			}
			set
			{
				TElSymmetricCrypto self = this;
				self.SetTagSize(value);
			}
		}
		
		public int AssociatedDataSize
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetAssociatedDataSize();
			}
			set
			{
				TElSymmetricCrypto self = this;
				self.SetAssociatedDataSize(value);
			}
		}
		
		public int PayloadSize
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetPayloadSize();
			}
			set
			{
				TElSymmetricCrypto self = this;
				self.SetPayloadSize(value);
			}
		}
		
		public bool AssociatedData
		{
			get
			{
				TElSymmetricCrypto self = this;
				return self.GetAssociatedData();
			}
			set
			{
				TElSymmetricCrypto self = this;
				self.SetAssociatedData(value);
			}
		}
		
		/// <summary>
		/// Re-evaluated on each read. EstimatedOutputSize and the mode-only constructors depend on
		/// it.
		/// </summary>
		public bool IsStreamCipher
		{
			get
			{
				return GetNetIsStreamCipher();
			}
		}
		
		/// <summary>
		/// Changing this does not move FContext. Subsequent Update and Finalize calls go to
		/// whichever provider GetSuitableCryptoProvider now picks.
		/// </summary>
		public TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
			set
			{
				FCryptoProvider = value;
			}
		}
		
		/// <summary>
		/// Consulted by GetSuitableCryptoProvider only when CryptoProvider is null.
		/// </summary>
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				FCryptoProviderManager = value;
			}
		}

    }

}
