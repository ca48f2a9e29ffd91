/*
 * Wraps one built-in cryptographic engine (a symmetric cipher, a public-key scheme, or a hash or
 * MAC function) behind the generic crypto-context interface. The engine is chosen from a numeric
 * algorithm id or an OID when the context is constructed. Both constructors store the provider and
 * then call Init. Init builds the engine, records FContextType and FAlgorithm, and then replays
 * any supplied parameters through SetContextProp. Later getters, setters, size estimates and
 * property calls branch on FContextType to reach the engine field that Init filled. Properties
 * travel as byte buffers keyed by id buffers and are converted to and from integers, booleans and
 * OIDs along the way, while Dispose frees only the engine that matches FContextType.
 */
using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltInHash;
using SBCryptoProvBuiltInSym;
using SBCryptoProvBuiltInPKI;
using SBCryptoProvUtils;
using static SBUtils.__Global;
using static SBCryptoProv.__Global;
using static SBCryptoProvUtils.__Global;
using static SBConstants.__Global;
using static SBCryptoProvBuiltIn.__Global;

namespace SBCryptoProvBuiltIn
{
    /// <summary>
    /// One instance serves a single algorithm for its whole life. Key size, block size, digest size
    /// and mode cannot be changed after Init. Only the padding and the id-keyed properties stay
    /// writable.
    /// </summary>
    internal class TElBuiltInCryptoContext : TElCustomCryptoContext
    {


        /// <summary>
        /// Records which kind of engine Init created: symmetric, public key or hash. Nearly every
        /// member branches on it. It stays cctUndefined if Init throws before any branch sets it.
        /// </summary>
        protected internal TSBBuiltInCryptoContextType FContextType;

        /// <summary>
        /// Hash or MAC engine, assigned by Init only in the hash and MAC branches. Clone replaces
        /// it in the new context, and Dispose frees it only when FContextType is cctHash.
        /// </summary>
        protected internal TElBuiltInHashFunction FHashFunction;

        /// <summary>
        /// Symmetric engine, obtained from a provider factory in Init. Dispose frees it when
        /// FContextType is cctSymCrypto.
        /// </summary>
        protected internal TElBuiltInSymmetricCrypto FSymCrypto;

        /// <summary>
        /// Public-key engine whose concrete subclass Init picks from the algorithm id. Several
        /// properties only work when it is the RSA, ElGamal or ECDSA subclass, so the property code
        /// tests its runtime type.
        /// </summary>
        protected internal TElBuiltInPublicKeyCrypto FPKICrypto;

        protected internal byte[] FSpool;

        /// <summary>
        /// Algorithm id as resolved by Init, also in the OID constructor, where it is the looked-up
        /// id rather than the OID. Clone reuses it to ask the provider for a fresh hash context.
        /// </summary>
        protected internal int FAlgorithm;

        /// <summary>
        /// Current operation. Init sets ccoHash for hash and MAC contexts and ccoUndefined for all
        /// others. EstimateOutputSize reads it to decide extra padding room and which public-key
        /// operation to size.
        /// </summary>
        protected internal TSBBuiltInCryptoContextOperation FOperation;

        /// <summary>
        /// Rejects public keys longer than the provider's MaxPublicKeySize option. A limit of 0 or
        /// less disables the check, and so does a missing provider. Example: with a limit of 2048,
        /// a 3072-bit key fails because 3072 &gt; 2048, while a 2048-bit key passes because the
        /// test is strictly greater than.
        /// </summary>
        protected internal void CheckKeyLength(TElCustomCryptoKey Key)
        {
            if (FProvider != null)
            {
                if (FProvider.Options.MaxPublicKeySize > 0 && Key.Bits > FProvider.Options.MaxPublicKeySize)
                    throw new EElBuiltInCryptoProviderError("Public key is too long");
            }
        }

        /// <summary>
        /// Returns the id stored at the end of Init, so it matches whichever family branch built
        /// the engine.
        /// </summary>
        protected internal override int GetAlgorithm()
        {
            return FAlgorithm;
        }

        /// <summary>
        /// Delegates to the provider, so FProvider must already be set. Both constructors assign it
        /// before calling Init.
        /// </summary>
        protected internal override int GetAlgorithmClass()
        {
            return FProvider.GetAlgorithmClass(FAlgorithm);
        }

        /// <summary>
        /// Resets type and operation, then tries the algorithm families in a fixed order:
        /// symmetric, public key, hash, MAC. The first match builds the engine, and an id in no
        /// family throws. FAlgorithm is written only after a branch succeeds. Parameters are
        /// applied last because SetContextProp needs FContextType and the engine already in place.
        /// </summary>
        protected internal void Init(int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
        {
            // Cleared first so that a failure partway through leaves the context marked undefined
            // rather than carrying a type from before.
            FContextType = TSBBuiltInCryptoContextType.cctUndefined;
            FOperation = TSBBuiltInCryptoContextOperation.ccoUndefined;
            if (IsSymmetricKeyAlgorithm(Algorithm))
            {
                // The symmetric factory is only reachable through the built-in provider class, so
                // any other provider object is refused before the cast.
                if (!(FProvider is TElBuiltInCryptoProvider))
                    throw new EElBuiltInCryptoProviderError("Invalid cryptographic provider");
                TElBuiltInSymmetricCryptoFactory vFactory = (FProvider as TElBuiltInCryptoProvider).CreateSymmetricCryptoFactory() as TElBuiltInSymmetricCryptoFactory;
                // The factory is needed only to create the cipher. The finally frees it whether
                // CreateInstance succeeds or throws, and the local is nulled afterwards.
                try
                {
                    // The generic mode number is converted to the built-in cipher-mode enum before
                    // the factory sees it. GetMode performs the reverse conversion.
                    FSymCrypto = vFactory.CreateInstance(Algorithm, ConvertSymmetricCipherMode(Mode));
                    FContextType = TSBBuiltInCryptoContextType.cctSymCrypto;
                    // Symmetric keys do not pass through CheckKeyLength; only public-key
                    // algorithms are size-checked in this method.
                    FSymCrypto.KeyMaterial = Key;
                }
                finally
                {
                    object vFactoryObj = vFactory;
                    SBUtils.__Global.FreeAndNil(ref vFactoryObj);
                    vFactory = null;
                }
            }
            else if (IsPublicKeyAlgorithm(Algorithm))
            {
                // The size limit is checked before any engine is created, so an oversize key fails
                // without allocating a public-key object.
                CheckKeyLength(Key);

                // Each of the six recognised numeric ids gets its own implementation class. An id
                // that IsPublicKeyAlgorithm accepted but that is not listed here still throws in
                // the default branch.
                switch (Algorithm)
                {
                    case 29697:
                        {
                            FPKICrypto = new TElBuiltInRSAPublicKeyCrypto();
                            break;
                        }
                    case 29698:
                        {
                            FPKICrypto = new TElBuiltInDSAPublicKeyCrypto();
                            break;
                        }
                    case 29699:
                        {
                            FPKICrypto = new TElBuiltInElgamalPublicKeyCrypto();
                            break;
                        }
                    case 29703:
                        {
                            FPKICrypto = new TElBuiltInDHPublicKeyCrypto();
                            break;
                        }
                    case 29702:
                        {
                            FPKICrypto = new TElBuiltInECDSAPublicKeyCrypto();
                            break;
                        }
                    case 29705:
                        {
                            FPKICrypto = new TElBuiltInECDHPublicKeyCrypto();
                            break;
                        }
                    default:
                        {
                            // Cleared before throwing so the field does not keep pointing at an
                            // engine from an earlier Init call.
                            FPKICrypto = null;
                            object[] vArgs = new object[]
                            {
                                (object)Algorithm
                            };
                            throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", vArgs));
                        }
                }

                // Applies to every public-key algorithm handled by the switch above.
                FContextType = TSBBuiltInCryptoContextType.cctPKICrypto;
                // The key is attached after FContextType is set. GetKeySize later reads its Bits
                // through this KeyMaterial, and CheckKeyLength has already examined the same key.
                FPKICrypto.KeyMaterial = Key;
            }
            else if (IsHashAlgorithm(Algorithm))
            {
                // Plain hashes get neither parameters nor key. The MAC branch below passes both.
                FHashFunction = new TElBuiltInHashFunction(Algorithm, null, null);
                FContextType = TSBBuiltInCryptoContextType.cctHash;
                FOperation = TSBBuiltInCryptoContextOperation.ccoHash;
            }
            else if (IsMACAlgorithm(Algorithm))
            {
                // A MAC needs a key of the built-in MAC key class. A null key, or a key of any
                // other class, fails this type test and throws.
                if (!(Key is TElBuiltInMACKey))
                    throw new EElBuiltInCryptoProviderError("Invalid key material");
                // Params reach the hash function twice: here through the constructor, and again
                // after the branch through SetContextProp. For hash contexts SetContextProp
                // forwards each pair to SetHashFunctionProp.
                FHashFunction = new TElBuiltInHashFunction(Algorithm, Params, Key);
                // MAC contexts share the hash type, so every hash-only path also applies to them:
                // digest size, Clone, size estimation and property forwarding.
                FContextType = TSBBuiltInCryptoContextType.cctHash;
                FOperation = TSBBuiltInCryptoContextOperation.ccoHash;
            }
            else
            {
                object[] vArgs = new object[]
                {
                    (object)Algorithm
                };
                // Algorithms outside all four families are rejected with their numeric id in the
                // message.
                throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", vArgs));
            }

            // Reached only when a branch succeeded, since every failure above throws first.
            FAlgorithm = Algorithm;
            // Each parameter is an OID–value pair, applied in list order. A later pair can change
            // what an earlier one set; for RSA, a hash-algorithm pair after a scheme pair resets
            // the scheme.
            if (Params != null)
            {
                var vLast = Params.Count - 1;
                int vIndex = 0;
                // The guard skips the loop for an empty list, where vLast is -1. Otherwise the
                // loop covers indices 0 to Count-1 inclusive; for example, Count 3 gives 0, 1, 2,
                // and the loop stops when vIndex reaches 3.
                if (vIndex <= vLast)
                {
                    var vEnd = vLast + 1;
                    do
                    {
                        SetContextProp(Params.get_OIDs(vIndex), Params[vIndex]);
                        vIndex++;
                    }
                    while (vIndex != vEnd);
                }
            }
        }

        /// <summary>
        /// Symmetric contexts report the cipher's key size, and public-key contexts report the
        /// attached key's Bits. Hash and MAC contexts report 0, as do public-key contexts whose
        /// engine has no key material.
        /// </summary>
        protected internal override int GetKeySize()
        {
            if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                return FSymCrypto.KeySize;
            else if ((FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) && (FPKICrypto.KeyMaterial != null))
                return FPKICrypto.KeyMaterial.Bits;
            else
                return 0;
        }

        /// <summary>
        /// Key size comes from the key and engine chosen in Init, so this setter always throws,
        /// like the block-size, digest-size and mode setters.
        /// </summary>
        protected internal override void SetKeySize(int Value)
        {
            throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
        }

        protected internal override int GetBlockSize()
        {
            // Only symmetric contexts have a block size. A hash or public-key context throws here
            // rather than returning 0.
            if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                return FSymCrypto.BlockSize;
            else
                throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
        }

        protected internal override void SetBlockSize(int Value)
        {
            throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
        }

        protected internal override int GetDigestSize()
        {
            // Digest size is looked up from the hash algorithm and given in bits.
            // EstimateOutputSize shifts the same value into bytes.
            if (FContextType == TSBBuiltInCryptoContextType.cctHash)
                return TElBuiltInHashFunction.GetDigestSizeBits(FHashFunction.Algorithm);
            else
                throw new EElBuiltInCryptoProviderError("Not a hash context");
        }

        protected internal override void SetDigestSize(int Value)
        {
            throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
        }

        protected internal override int GetMode()
        {
            // Converts the cipher's mode enum back into the generic mode number, reversing the
            // conversion made in Init.
            if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                return ConvertSymmetricCipherMode(FSymCrypto.Mode);
            else
                throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
        }

        protected internal override void SetMode(int Value)
        {
            throw new EElBuiltInCryptoProviderError("Cannot change read-only property");
        }

        protected internal override int GetPadding()
        {
            // Converts the cipher's own padding enum into the generic padding value. SetPadding
            // and the padding-type property both end up at this same cipher setting.
            if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                return ConvertSymmetricCipherPadding(FSymCrypto.Padding);
            else
                throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
        }

        /// <summary>
        /// Padding is the only cipher setting that can change after Init. The generic value is
        /// converted to the cipher's enum before it is stored.
        /// </summary>
        protected internal override void SetPadding(int Value)
        {
            if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                FSymCrypto.Padding = ConvertSymmetricCipherPadding(Value);
            else
                throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
        }

        /// <summary>
        /// The em flag turns repeated calls into no-ops once disposal has completed. base.Dispose
        /// runs in the finally, so the base class is released even if freeing the engine throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em)
            {
                try
                {
                    // Engines are freed only when Disposing is true, and only the one matching
                    // FContextType. Each field is nulled explicitly because FreeAndNil receives a
                    // local copy by ref, not the field itself.
                    if (Disposing)
                    {
                        if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                        {
                            object vSymCrypto = FSymCrypto;
                            SBUtils.__Global.FreeAndNil(ref vSymCrypto);
                            FSymCrypto = null;
                        }
                        else if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                        {
                            object vPKICrypto = FPKICrypto;
                            SBUtils.__Global.FreeAndNil(ref vPKICrypto);
                            FPKICrypto = null;
                        }
                        else if (FContextType == TSBBuiltInCryptoContextType.cctHash)
                        {
                            object vHashFunction = FHashFunction;
                            SBUtils.__Global.FreeAndNil(ref vHashFunction);
                            FHashFunction = null;
                        }
                    }

                    // Set only after freeing finished. If freeing throws, em stays false and a
                    // later call will try again.
                    em = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElBuiltInCryptoContext(int Algorithm, int Mode, TElCustomCryptoKey Key,
            TElCustomCryptoProvider Prov, TElCPParameters Params)
        {
            // FProvider is set before Init because Init reads it for the symmetric factory, the
            // provider type check and the key-size limit.
            FProvider = Prov;
            Init(Algorithm, Mode, Key, Params);
        }

        public TElBuiltInCryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key,
            TElCustomCryptoProvider Prov, TElCPParameters Params)
        {
            FProvider = Prov;
            // The OID is resolved to a numeric id. A result of 32767 is treated as not found and
            // reported with the OID converted to text.
            int vAlgorithm = GetAlgorithmByOID(AlgOID, true);
            if (vAlgorithm != 32767)
            {
                Init(vAlgorithm, Mode, Key, Params);
            }
            else
            {
                object[] vArgs = new object[]
                {
                    OIDToStr(AlgOID)
                };
                throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", vArgs));
            }
        }

        /// <summary>
        /// Returns a buffer size in bytes for processing InSize input bytes. The calculation
        /// depends on the context type; undefined contexts throw.
        /// </summary>
        public override long EstimateOutputSize(long InSize)
        {
            TSBBuiltInPublicKeyOperation vOperation;

            if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
            {
                // Rounds up to whole blocks. With 16-byte blocks, InSize 20 gives (19/16+1)*16 =
                // 32, and InSize 32 gives (31/16+1)*16 = 32.
                long Result = ((InSize - 1) / FSymCrypto.BlockSize + 1) * FSymCrypto.BlockSize;
                // Encryption with PKCS#5 padding reserves one extra full block, so the 20-byte
                // example becomes 48. Decryption and unpadded contexts keep the rounded size.
                if (
                    (FOperation == TSBBuiltInCryptoContextOperation.ccoEncrypt) &&
                    (Padding == SB_SYMMETRIC_PADDING_PKCS5)
                   )
                    Result += FSymCrypto.BlockSize;
                return Result;
            }
            else if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
            {
                // The context operation maps one-to-one onto the public-key engine's own operation
                // enum. Undefined and hash operations have no counterpart and throw.
                switch (FOperation)
                {
                    case TSBBuiltInCryptoContextOperation.ccoEncrypt:
                    {
                        vOperation = TSBBuiltInPublicKeyOperation.pkoEncrypt;
                        break;
                    }
                    case TSBBuiltInCryptoContextOperation.ccoDecrypt:
                    {
                        vOperation = TSBBuiltInPublicKeyOperation.pkoDecrypt;
                        break;
                    }
                    case TSBBuiltInCryptoContextOperation.ccoSign:
                    {
                        vOperation = TSBBuiltInPublicKeyOperation.pkoSign;
                        break;
                    }
                    case TSBBuiltInCryptoContextOperation.ccoVerify:
                    {
                        vOperation = TSBBuiltInPublicKeyOperation.pkoVerify;
                        break;
                    }
                    case TSBBuiltInCryptoContextOperation.ccoSignDetached:
                    {
                        vOperation = TSBBuiltInPublicKeyOperation.pkoSignDetached;
                        break;
                    }
                    case TSBBuiltInCryptoContextOperation.ccoVerifyDetached:
                    {
                        vOperation = TSBBuiltInPublicKeyOperation.pkoVerifyDetached;
                        break;
                    }
                    default:
                        throw new EElBuiltInCryptoProviderError("Invalid context");
                }

                // The public-key engine sizes the result from its key and the mapped operation.
                // The hash branch below ignores InSize and returns the digest length in bytes; for
                // example, 256 bits >> 3 = 32.
                return FPKICrypto.EstimateOutputSize(InSize, vOperation);
            }
            else if (FContextType == TSBBuiltInCryptoContextType.cctHash)
                return TElBuiltInHashFunction.GetDigestSizeBits(FHashFunction.Algorithm) >> 3;
            else
                throw new EElBuiltInCryptoProviderError("Invalid context");
        }

        /// <summary>
        /// Only hash and MAC contexts can be cloned; every other type throws. The provider builds a
        /// fresh context for the same algorithm and key material. That context's newly created hash
        /// function is then freed and replaced with FHashFunction.Clone(), so the copy does not
        /// keep the function HashInit made.
        /// </summary>
        public override TElCustomCryptoContext Clone(TElCPParameters Params = null)
        {
            TElCustomCryptoContext Result;
            TElBuiltInCryptoContext ctx;
            if (FContextType == TSBBuiltInCryptoContextType.cctHash)
            {
                Result = FProvider.HashInit(FAlgorithm, FHashFunction.KeyMaterial, null, null, null);
                // HashInit may return a context of another class. Only a built-in context has an
                // FHashFunction to replace, so any other class throws.
                if (Result is TElBuiltInCryptoContext)
                {
                    ctx = Result as TElBuiltInCryptoContext;
                    object vOldHash = ctx.FHashFunction;
                    SBUtils.__Global.FreeAndNil(ref vOldHash);
                    ctx.FHashFunction = FHashFunction.Clone();
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else
                throw new EElBuiltInCryptoProviderError("Cannot clone a context");

            return Result;
        }

        /// <summary>
        /// Hash and MAC contexts pass every property id, known or not, to the hash function
        /// together with the caller's Default. For other contexts the id is compared with each
        /// known constant in turn. An unrecognised id returns Default, while a known id on the
        /// wrong context or engine type mostly throws.
        /// </summary>
        public override byte[] GetContextProp(byte[] PropID, byte[] Default = null)
        {
            byte[] Result = default(byte[]);
            if (FContextType == TSBBuiltInCryptoContextType.cctHash)
            {
                Result = FHashFunction.GetHashFunctionProp(PropID, Default);
                return Result;
            }
            
            // RC4 only: the number of skipped keystream bytes, returned as an integer buffer.
            // Every other symmetric cipher and every non-symmetric context throws.
            if (CompareContent(PropID, SB_CTXPROP_SKIP_KEYSTREAM_BYTES))
            {
                if (
                    (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                    && (FSymCrypto is TElBuiltInRC4SymmetricCrypto)
                   )
                    Result = GetBufferFromInteger((FSymCrypto as TElBuiltInRC4SymmetricCrypto).SkipKeystreamBytes);
                else
                    throw new EElBuiltInCryptoProviderError("Not a RC4 context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_CTR_LITTLE_ENDIAN))
            {
                // Readable for any symmetric cipher, whatever its mode, because only the context
                // type is checked.
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                    Result = GetBufferFromBool(FSymCrypto.CTRLittleEndian);
                else
                    throw new EElBuiltInCryptoProviderError("Not a RC4 context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_PADDING_TYPE))
            {
                // Reports padding as text: "pkcs#5" for PKCS#5, and an empty buffer for every
                // other padding value. SetContextProp reads an empty buffer back as no padding, so
                // the round trip is consistent.
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if (Padding == SB_SYMMETRIC_PADDING_PKCS5)
                        Result = (byte[])(TBufferTypeConst)"pkcs#5";
                    else
                        Result = EmptyBuffer;
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_AEAD_NONCE))
            {
                // The nonce, tag size and associated-data flag exist only in CCM and GCM modes.
                // Other modes throw even on read, and non-symmetric contexts throw with a
                // different message.
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if ((FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM) ||
                        (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmGCM))
                        Result = FSymCrypto.Nonce;
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_AEAD_TAG_SIZE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if ((FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM) ||
                        (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmGCM))
                        Result = GetBufferFromInteger(FSymCrypto.TagSize);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_AEAD_ASSOCIATED_DATA))
            {
                // Returned as a boolean buffer of the cipher's AssociatedData flag, not as any
                // associated data bytes.
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if ((FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM) ||
                        (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmGCM))
                        Result = GetBufferFromBool(FSymCrypto.AssociatedData);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE))
            {
                // The associated-data size and payload size are accepted only in CCM mode; GCM
                // throws here. Both are cast to int before they are packed into an integer buffer.
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM)
                        Result = GetBufferFromInteger((int) FSymCrypto.AssociatedDataSize);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_CCM_PAYLOAD_SIZE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM)
                        Result = GetBufferFromInteger((int) FSymCrypto.PayloadSize);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_USE_ALGORITHM_PREFIX))
            {
                // RSA only. Other public-key engines and non-public-key contexts throw.
                if (
                    (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                    && (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                   )
                    Result = GetBufferFromBool((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).UseAlgorithmPrefix);
                else
                    throw new EElBuiltInCryptoProviderError("Not a RSA context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_INPUT_IS_HASH))
            {
                // InputIsHash is shared by every public-key engine, so no subclass test is made.
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                    Result = GetBufferFromBool(FPKICrypto.InputIsHash);
                else
                    throw new EElBuiltInCryptoProviderError("Not a public key operation context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_HASH_ALGORITHM))
            {
                // RSA in SSL3 mode reports the SSL3 marker OID instead of its hash algorithm. RSA
                // in other modes, ElGamal and ECDSA map their hash algorithm to an OID. For any
                // other engine, or a non-public-key context, nothing is assigned and the result is
                // null rather than Default.
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                    {
                        if ((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3)
                            Result = (byte[])SB_OID_SSL3;
                        else
                            Result = GetOIDByHashAlgorithm((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).HashAlgorithm);
                    }
                    else if (FPKICrypto is TElBuiltInElgamalPublicKeyCrypto)
                        Result = GetOIDByHashAlgorithm((FPKICrypto as TElBuiltInElgamalPublicKeyCrypto).HashAlgorithm);
                    else if (FPKICrypto is TElBuiltInECDSAPublicKeyCrypto)
                        Result = GetOIDByHashAlgorithm((FPKICrypto as TElBuiltInECDSAPublicKeyCrypto).HashAlgorithm);
                }
            }
            else if (CompareContent(PropID, SB_CTXPROP_HASH_FUNC_OID))
            {
                // Returns the RSA engine's stored OID buffer. In a non-public-key context no
                // branch assigns, and the result stays null.
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        Result = (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).HashFuncOID;
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
            }
            else if (CompareContent(PropID, SB_CTXPROP_ALGORITHM_SCHEME))
            {
                // Only OAEP and PSS have their own scheme constants. PKCS#1 and SSL3 both report
                // the PKCS#1 scheme, so the scheme alone does not reveal SSL3 mode; the
                // hash-algorithm property does.
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                    {
                        if ((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType == TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP)
                            Result = (byte[])SB_ALGSCHEME_OAEP;
                        else if ((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType ==
                                 TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS)
                            Result = (byte[])SB_ALGSCHEME_PSS;
                        else
                            Result = (byte[])SB_ALGSCHEME_PKCS1;
                    }
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_SALT_SIZE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    // The salt size is read from the RSA engine as an integer buffer whatever the
                    // current scheme. The trailer field below is handled the same way.
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        Result = GetBufferFromInteger((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).SaltSize);
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_TRAILER_FIELD))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        Result = GetBufferFromInteger((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).TrailerField);
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_MGF_ALGORITHM))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    // The mask generation algorithm is stored as a numeric id and converted to its
                    // OID here. SetContextProp converts the other way.
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        Result = GetOIDByAlgorithm((FPKICrypto as TElBuiltInRSAPublicKeyCrypto).MGFAlgorithm);
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_EC_PLAIN_ECDSA))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    // ECDSA only: the engine's PlainECDSA flag as a boolean buffer.
                    if (FPKICrypto is TElBuiltInECDSAPublicKeyCrypto)
                        Result = GetBufferFromBool((FPKICrypto as TElBuiltInECDSAPublicKeyCrypto).PlainECDSA);
                    else
                        throw new EElBuiltInCryptoProviderError("Not a ECDSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else
                Result = Default;

            return Result;
        }

        /// <summary>
        /// Mirror of GetContextProp. Hash and MAC contexts forward every pair to the hash function.
        /// Other contexts match the id against the known constants and parse the value into the
        /// engine. An unrecognised id is ignored without error, and Init relies on this method to
        /// apply its parameter list.
        /// </summary>
        public override void SetContextProp(byte[] PropID, byte[] Value)
        {
            if (FContextType == TSBBuiltInCryptoContextType.cctHash)
            {
                FHashFunction.SetHashFunctionProp(PropID, Value);
                return;
            }
            
            if (CompareContent(PropID, SB_CTXPROP_SKIP_KEYSTREAM_BYTES))
            {
                if (
                    (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                    && (FSymCrypto is TElBuiltInRC4SymmetricCrypto)
                   )
                {
                    // The buffer is parsed as an integer before it is stored on the RC4 engine.
                    int intValue = GetIntegerPropFromBuffer(Value, 0);
                    (FSymCrypto as TElBuiltInRC4SymmetricCrypto).SkipKeystreamBytes = intValue;
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a RC4 context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_CTR_LITTLE_ENDIAN))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    // Parsed as a boolean and stored for any symmetric cipher; the mode is not
                    // checked.
                    bool boolValue = GetBoolFromBuffer(Value, false);
                    FSymCrypto.CTRLittleEndian = boolValue;
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a RC4 context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_AEAD_NONCE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    // Writes are refused outside CCM and GCM, matching the checks on the read
                    // side.
                    if ((FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM) ||
                        (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmGCM))
                        FSymCrypto.Nonce = CloneArray(Value);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_AEAD_TAG_SIZE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if ((FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM) ||
                        (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmGCM))
                        FSymCrypto.TagSize = GetIntegerPropFromBuffer(Value, 0);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_AEAD_ASSOCIATED_DATA))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    // Only a boolean flag is parsed from Value. The associated data itself is not
                    // passed through this property.
                    if ((FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM) ||
                        (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmGCM))
                        FSymCrypto.AssociatedData = GetBoolFromBuffer(Value, false);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_CCM_ASSOCIATED_DATA_SIZE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    // Both CCM sizes can be set only while the cipher is in CCM mode; GCM throws.
                    if (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM)
                        FSymCrypto.AssociatedDataSize = GetIntegerPropFromBuffer(Value, 0);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_CCM_PAYLOAD_SIZE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    if (FSymCrypto.Mode == TSBBuiltInSymmetricCryptoMode.cmCCM)
                        FSymCrypto.PayloadSize = GetIntegerPropFromBuffer(Value, 0);
                    else
                        throw new EElBuiltInCryptoProviderError("Invalid cipher mode of operation");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_PADDING_TYPE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                {
                    // Exactly "pkcs#5" selects PKCS#5. Null or a zero-length value selects no
                    // padding. Any other value throws with its bytes shown as text.
                    if (CompareContent(Value, "pkcs#5"))
                        Padding = SB_SYMMETRIC_PADDING_PKCS5;
                    else if ((Value == null) || (Value.Length == 0))
                        Padding = SB_SYMMETRIC_PADDING_NONE;
                    else
                    {
                        object[] vArgs = new object[]
                        {
                            StringOfBytes(Value)
                        };
                        throw new EElBuiltInCryptoProviderError(string.Format("Unsupported property value ({0})",
                            vArgs));
                    }
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a symmetric cipher context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_USE_ALGORITHM_PREFIX))
            {
                // RSA only, like the read side. The value is parsed as a boolean.
                if ((FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) &&
                    (FPKICrypto is TElBuiltInRSAPublicKeyCrypto))
                {
                    bool boolValue = GetBoolFromBuffer(Value, false);
                    (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).UseAlgorithmPrefix = boolValue;
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a RSA context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_INPUT_IS_HASH))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    bool boolValue = GetBoolFromBuffer(Value, false);
                    // Accepted by every public-key engine, matching the read side.
                    FPKICrypto.InputIsHash = boolValue;
                }
                else
                    throw new EElBuiltInCryptoProviderError("Not a public key operation context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_HASH_ALGORITHM))
            {
                // For RSA, setting the hash algorithm also sets the scheme. The SSL3 OID selects
                // SSL3 mode, and any other OID selects PKCS#1 and stores the hash. An OAEP or PSS
                // scheme set earlier is overwritten, so the hash OID must come before the scheme.
                // Other engine types and non-public-key contexts ignore this id.
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                    {
                        if (CompareContent(Value, SB_OID_SSL3))
                            (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType =
                                TSBBuiltInRSAPublicKeyCryptoType.rsapktSSL3;
                        else
                        {
                            (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType =
                                TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
                            (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).HashAlgorithm = GetHashAlgorithmByOID(Value);
                        }
                    }
                    else if (FPKICrypto is TElBuiltInElgamalPublicKeyCrypto)
                        (FPKICrypto as TElBuiltInElgamalPublicKeyCrypto).HashAlgorithm = GetHashAlgorithmByOID(Value);
                    else if (FPKICrypto is TElBuiltInECDSAPublicKeyCrypto)
                        (FPKICrypto as TElBuiltInECDSAPublicKeyCrypto).HashAlgorithm = GetHashAlgorithmByOID(Value);
                }
            }
            else if (CompareContent(PropID, SB_CTXPROP_HASH_FUNC_OID))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    // The OID buffer is stored as given. In a non-public-key context the call has
                    // no effect.
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).HashFuncOID = Value;
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
            }
            else if (CompareContent(PropID, SB_CTXPROP_ALGORITHM_SCHEME))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                    {
                        // Accepts only the PKCS#1, OAEP and PSS scheme constants. Any other value
                        // throws with its bytes shown, and non-RSA engines throw as well.
                        if (CompareContent(Value, SB_ALGSCHEME_PKCS1))
                            (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType =
                                TSBBuiltInRSAPublicKeyCryptoType.rsapktPKCS1;
                        else if (CompareContent(Value, SB_ALGSCHEME_OAEP))
                            (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType =
                                TSBBuiltInRSAPublicKeyCryptoType.rsapktOAEP;
                        else if (CompareContent(Value, SB_ALGSCHEME_PSS))
                            (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).CryptoType =
                                TSBBuiltInRSAPublicKeyCryptoType.rsapktPSS;
                        else
                        {
                            object[] vArgs = new object[]
                            {
                                (object) StringOfBytes(Value)
                            };
                            throw new EElBuiltInCryptoProviderError(string.Format("Unsupported property value ({0})",
                                vArgs));
                        }
                    }
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_SALT_SIZE))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    // The salt size is parsed as an integer and stored on the RSA engine whatever
                    // the current scheme. The trailer field below is handled the same way.
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).SaltSize = GetIntegerPropFromBuffer(Value, 0);
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_TRAILER_FIELD))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).TrailerField =
                            GetIntegerPropFromBuffer(Value, 0);
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_MGF_ALGORITHM))
            {
                if (FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                {
                    // Converted from an OID to the numeric algorithm id that GetContextProp later
                    // turns back into an OID.
                    if (FPKICrypto is TElBuiltInRSAPublicKeyCrypto)
                        (FPKICrypto as TElBuiltInRSAPublicKeyCrypto).MGFAlgorithm = GetAlgorithmByOID(Value, false);
                    else
                        throw new EElBuiltInCryptoProviderError("Not a RSA context");
                }
                else
                    throw new EElBuiltInCryptoProviderError("Invalid context");
            }
            else if (CompareContent(PropID, SB_CTXPROP_EC_PLAIN_ECDSA))
            {
                // No context-type test is made. Init fills FPKICrypto only for public-key
                // algorithms, so in other contexts this type test fails and the call throws.
                if (FPKICrypto is TElBuiltInECDSAPublicKeyCrypto)
                    (FPKICrypto as TElBuiltInECDSAPublicKeyCrypto).PlainECDSA = GetBoolFromBuffer(Value, false);
                else
                    throw new EElBuiltInCryptoProviderError("Not a ECDSA context");
            }
        }
    }
}
