/*
 * Implements a software crypto provider that creates keys and operation contexts for symmetric
 * ciphers, hashes, MACs and public-key algorithms, and owns one shared random generator. Each new
 * key or context is built by its matching class, added to FKeys or FContexts under FLock, and
 * passed to DoCreateObject; release and Deinit remove it, call DoDestroyObject and free it. Work
 * follows an Init, Update, Final sequence: symmetric and hash contexts forward to their engines,
 * while public-key encryption and decryption collect input in the context spool and process it
 * only at Final. Calls that produce output use a size-query step, where a null buffer returns a
 * needed size of at least 1 and a second call with a buffer does the work. Init must run before
 * anything else, since it creates the lists, the generator and both locks.
 */
using System;

using SBCryptoProv;
using SBCryptoProvBuiltInHash;
using SBCryptoProvBuiltInPKI;
using SBCryptoProvBuiltInSym;
using SBCryptoProvUtils;
using SBRandom;
using SBSharedResource;
using SBUtils;

namespace SBCryptoProvBuiltIn
{
    /// <summary>
    /// Sits on the blackbox provider base class, whose shown members it overrides and whose
    /// Decrypt, DoCreateObject and DoDestroyObject it calls.
    /// </summary>
    public class TElBuiltInCryptoProvider : TElBlackboxCryptoProvider
    {
        /// <summary>
        /// Local copies of algorithm identifiers, compared with values returned by the SBUtils
        /// lookups such as GetAlgorithmByOID; ALGORITHM_UNKNOWN is also the result those lookups
        /// are checked against.
        /// </summary>
        private const int ALGORITHM_UNKNOWN = 32767;
        private const int ALGORITHM_SYM_DES = 28673;
        private const int ALGORITHM_SYM_ARC4 = 28682;
        private const int ALGORITHM_SYM_XORDATA = 28706;
        private const int ALGORITHM_MAC_MACDATA = 29448;
        private const int ALGORITHM_PKI_RSA = 29697;
        private const int ALGORITHM_PKI_DSA = 29698;
        private const int ALGORITHM_PKI_ELGAMAL = 29699;
        private const int ALGORITHM_PKI_ECDSA = 29701;
        private const int ALGORITHM_PKI_ECGDSA = 29702;
        private const int ALGORITHM_PKI_DH = 29703;
        private const int ALGORITHM_PKI_ECIES = 29705;

        /// <summary>
        /// Operation codes tested in IsOperationSupported and passed by DecryptKey; only the ones
        /// this class names are declared.
        /// </summary>
        private const int CRYPTOOPERATION_SIGN = 1;
        private const int CRYPTOOPERATION_VERIFY = 2;
        private const int CRYPTOOPERATION_DERIVE = 3;
        private const int CRYPTOOPERATION_AGREE = 5;
        private const int CRYPTOOPERATION_DECRYPT_KEY = 9;
        private const int CRYPTOOPERATION_GENERATE_RANDOM = 12;

        /// <summary>
        /// Mode used by SignInit, VerifyInit, HashInit and DecryptKey, none of which take a mode
        /// from the caller.
        /// </summary>
        private const int CRYPTOKEYMODE_NONE = 0;

        /// <summary>
        /// Values returned by GetAlgorithmClass; the OID overload returns 0 for an unknown OID,
        /// which matches CRYPTOALGORITHMCLASS_UNKNOWN.
        /// </summary>
        private const int CRYPTOALGORITHMCLASS_UNKNOWN = 0;
        private const int CRYPTOALGORITHMCLASS_BLOCK_CIPHER = 1;
        private const int CRYPTOALGORITHMCLASS_SIMPLE_CIPHER = 2;
        private const int CRYPTOALGORITHMCLASS_ASYMMETRIC = 3;
        private const int CRYPTOALGORITHMCLASS_HASH = 4;

        /// <summary>
        /// Returned by VerifyFinal when it is only asked for a size, so that probe reports success
        /// without verifying anything.
        /// </summary>
        private const int SB_CERT_VERIFY_OK = 3;

        /// <summary>
        /// Message templates; {0} receives the numeric algorithm id, or the OID text from OIDToStr
        /// in the OID overloads.
        /// </summary>
        private const string SInvalidAlgorithm = "Unsupported algorithm ({0})";
        private const string SInvalidAlgorithmForContext = "Invalid algorithm";
        private const string SInvalidHashAlgorithm = "Unsupported hash algorithm ({0})";
        private const string SAlgorithmPropUnknown = "Unknown algorithm property ({0})";
        private const string SInvalidKeyMaterial = "Invalid key material";
        private const string SDecryptionFailed = "Decryption failed";
        private const string SInvalidContext = "Invalid context";
        private const string SOutputBufferSize = "Buffer too small";

        /// <summary>
        /// Every key made by CreateKey, DecryptKey or CloneKey is added here, and CloneKey accepts
        /// only keys found in this list; guarded by FLock.
        /// </summary>
        private ArrayList FKeys; // of TElCustomCryptoKey
        /// <summary>
        /// Every context returned by the Init methods is added here, and ReleaseCryptoContext frees
        /// only contexts found in it; guarded by FLock.
        /// </summary>
        private ArrayList FContexts; //of TElCustomCryptoContext
        /// <summary>
        /// Single generator shared by the RandomInit, RandomSeed and RandomGenerate calls;
        /// RandomInit replaces it with a new instance.
        /// </summary>
        private TElRandom FRandom;
        /// <summary>
        /// Write lock held around every use of FRandom, including in RandomGenerate, because
        /// generating also changes the generator state.
        /// </summary>
        private TElSharedResource FRandomAccess;
        /// <summary>
        /// Guards FKeys and FContexts; reads take it for reading (CloneKey lookup) and every add or
        /// remove takes it for writing.
        /// </summary>
        private TElSharedResource FLock;

        /// <summary>
        /// Passes each tracked key to DoDestroyObject and then empties the list; the list is
        /// cleared only after all of them are handled, under one write lock.
        /// </summary>
        private void ClearKeys()
        {
            FLock.WaitToWrite();
            try
            {

                // The bound is computed once before the loop; if the list is empty, _to_ is -1 and
                // the body never runs.
                for (int i = 0, _to_ = (FKeys.Count) - (1); i <= _to_; i++)
                {
                    DoDestroyObject(FKeys[i]);
                }
                FKeys.Clear();
            }
            finally { FLock.Done(); }

        }
        /// <summary>
        /// Same as ClearKeys but for FContexts; Deinit calls both before freeing the lists.
        /// </summary>
        private void ClearContexts()
        {
            FLock.WaitToWrite();
            try
            {

                for (int i = 0, _to_ = (FContexts.Count) - (1); i <= _to_; i++)
                {
                    DoDestroyObject(FContexts[i]);
                }
                FContexts.Clear();
            }
            finally { FLock.Done(); }

        }
        /// <summary>
        /// Central key factory for both CreateKey overloads and DecryptKey. It picks the key class
        /// from the algorithm, sets Mode, applies each Params entry through SetKeyProp, and only
        /// then adds the key to FKeys and calls DoCreateObject. Any algorithm that matches no
        /// branch throws EElBuiltInCryptoProviderError before anything is registered.
        /// </summary>
        private TElCustomCryptoKey InternalCreateKey(int Algorithm, int Mode, byte[] AlgOID, byte[] AlgParams, TElCPParameters Params = null)
        {
            TElCustomCryptoKey ResultVal = default(TElCustomCryptoKey);
            int i = 0;

            // The OID overload of CreateKey passes ALGORITHM_UNKNOWN, so the numeric id is
            // resolved from AlgOID here before the class is chosen.
            if (Algorithm == ALGORITHM_UNKNOWN)
                Algorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);

            // ECGDSA and ECIES use the same EC key class as ECDSA.
            if (Algorithm == ALGORITHM_PKI_RSA)
                ResultVal = new TElBuiltInRSACryptoKey(this);
            else if (Algorithm == ALGORITHM_PKI_DSA)
                ResultVal = new TElBuiltInDSACryptoKey(this);
            else if (Algorithm == ALGORITHM_PKI_ELGAMAL)
               ResultVal = new TElBuiltInElgamalCryptoKey(this); 
            else if (Algorithm == ALGORITHM_PKI_DH)
                ResultVal = new TElBuiltInDHCryptoKey(this);
            else if ((Algorithm == ALGORITHM_PKI_ECDSA) || (Algorithm == ALGORITHM_PKI_ECGDSA) || (Algorithm == ALGORITHM_PKI_ECIES))
                ResultVal = new TElBuiltInECCryptoKey(this);
            else if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
            {
                // Symmetric keys are built from an OID, so one is needed even when the caller
                // supplied only a numeric id.
                byte[] alg_oid;
                // A non-empty caller OID is used as it stands; when AlgOID is null or empty, the
                // OID is looked up from the numeric Algorithm.
                if ((AlgOID != null ? AlgOID.Length : 0) > 0)
                    alg_oid = AlgOID;
                else
                    alg_oid = SBUtils.__Global.GetOIDByAlgorithm(Algorithm);

                // AlgParams goes to the symmetric key unchanged; other key classes here are
                // constructed without it.
                ResultVal = new TElBuiltInSymmetricCryptoKey(this, alg_oid, AlgParams); 

            }
            else if (SBUtils.__Global.IsMACAlgorithm(Algorithm))
                ResultVal = new TElBuiltInMACKey(this);
            else
                throw (new EElBuiltInCryptoProviderError(String.Format(SInvalidAlgorithm, Algorithm)));

            (ResultVal as TElBuiltInCryptoKey).Mode = Mode;

            // i is still 0 from its declaration, so entries are applied in order from index 0,
            // each OID paired with the value at the same index.
            if (Params != null)
                for (int _to_ = (Params.Count) - 1; i <= _to_; i++)
                    (ResultVal as TElCustomCryptoKey).SetKeyProp(Params.get_OIDs(i), Params[i]);

            // Registration happens last, so a key whose construction or property setting throws is
            // never added to FKeys.
            FLock.WaitToWrite();
            try
            {
                FKeys.Add(ResultVal);

                DoCreateObject(ResultVal);
            }
            finally { FLock.Done(); }

            return ResultVal;
        }

        /// <summary>
        /// Prepares a freshly built context for encryption: a symmetric context initializes its
        /// cipher, and a public-key context empties its spool so EncryptUpdate starts collecting
        /// from zero. Any other context type, such as a hash context, throws.
        /// </summary>
        private void InternalEncryptInit(TElCustomCryptoContext Context)
        {
            TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
            if (c.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                c.FSymCrypto.InitializeEncryption();
            else if (c.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                SBUtils.__Global.SetLength(ref c.FSpool, 0);
            else
                throw (new EElBuiltInCryptoProviderError(SInvalidAlgorithmForContext));
            // The operation is recorded only after initialization succeeded, since a throw above
            // skips this line.
            c.FOperation = TSBBuiltInCryptoContextOperation.ccoEncrypt;
        }

        /// <summary>
        /// Mirror of InternalEncryptInit for decryption; the spool is emptied in the same way so
        /// DecryptFinal sees only data from this run.
        /// </summary>
        private void InternalDecryptInit(TElCustomCryptoContext Context)
        {
            TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
            if (c.FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)
                c.FSymCrypto.InitializeDecryption();
            else if (c.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                SBUtils.__Global.SetLength(ref c.FSpool, 0);
            else
                throw (new EElBuiltInCryptoProviderError(SInvalidAlgorithmForContext));
            c.FOperation = TSBBuiltInCryptoContextOperation.ccoDecrypt;
        }

        /// <summary>
        /// Signing is accepted only for public-key contexts; the Detached flag is forwarded to the
        /// engine and also decides which operation value is stored.
        /// </summary>
        private void InternalSignInit(TElCustomCryptoContext Context, bool Detached)
        {
            TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
            if (c.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                c.FPKICrypto.SignInit(Detached);
            else
                throw (new EElBuiltInCryptoProviderError(SInvalidAlgorithmForContext));
            // ccoSignDetached versus ccoSign follows the caller's flag directly.
            if (Detached)
                c.FOperation = TSBBuiltInCryptoContextOperation.ccoSignDetached;
            else
                c.FOperation = TSBBuiltInCryptoContextOperation.ccoSign;
        }

        /// <summary>
        /// A SigSize of zero means no signature was supplied at start; the engine receives that
        /// fact as its first argument together with the buffer range.
        /// </summary>
        private void InternalVerifyInit(TElCustomCryptoContext Context, byte[] SigBuffer, int SigStartIndex, int SigSize)
        {
            TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
            // Example: SigSize 0 passes true and leads to ccoVerify; SigSize 64 passes false with
            // the 64 bytes at SigStartIndex and leads to ccoVerifyDetached.
            if (c.FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)
                c.FPKICrypto.VerifyInit(SigSize == 0, SigBuffer, SigStartIndex, SigSize);
            else
                throw (new EElBuiltInCryptoProviderError(SInvalidAlgorithmForContext));
            if (SigSize == 0)
                c.FOperation = TSBBuiltInCryptoContextOperation.ccoVerify;
            else
                c.FOperation = TSBBuiltInCryptoContextOperation.ccoVerifyDetached;
        }

        /// <summary>
        /// Virtual factory hook used by IsAlgorithmSupported and GetAlgorithmProperty; each caller
        /// frees the object it gets, so an override must return a new instance each time.
        /// </summary>
        protected internal virtual Object CreateSymmetricCryptoFactory()
        {
            return new TElBuiltInSymmetricCryptoFactory();
        }

        /// <summary>
        /// Creates all state used elsewhere; every other member dereferences these fields, so this
        /// must run first.
        /// </summary>
        public override void Init()
        {
            FKeys = new ArrayList();
            FContexts = new ArrayList();
            FRandom = new TElRandom();
            FRandomAccess = new TElSharedResource();
            FLock = new TElSharedResource();
        }

        /// <summary>
        /// Releases tracked keys and contexts first because ClearKeys and ClearContexts need both
        /// the lists and FLock.
        /// </summary>
        public override void Deinit()
        {
            ClearKeys();
            ClearContexts();
            // Each field goes through a temporary object because FreeAndNil takes an object by
            // reference; the field is then set from the result.
            object Temp = FKeys; SBUtils.__Global.FreeAndNil(ref Temp); FKeys = Temp as ArrayList;
            Temp = FContexts; SBUtils.__Global.FreeAndNil(ref Temp); FContexts = Temp as ArrayList;
            Temp = FRandom; SBUtils.__Global.FreeAndNil(ref Temp); FRandom = Temp as TElRandom;
            Temp = FRandomAccess; SBUtils.__Global.FreeAndNil(ref Temp); FRandomAccess = Temp as TElSharedResource;
            // FLock is freed last, after the two Clear calls that take it have finished.
            Temp = FLock; SBUtils.__Global.FreeAndNil(ref Temp); FLock = Temp as TElSharedResource;
        }

        /// <summary>
        /// Answers by algorithm family. XORDATA is always supported, and other symmetric ids are
        /// checked by a temporary factory. MACDATA is always supported, and other hash and MAC ids
        /// are checked by TElBuiltInHashFunction. Public-key ids are supported only for the seven
        /// named in the final test, and anything else returns false.
        /// </summary>
        public override bool IsAlgorithmSupported(int Algorithm, int Mode)
        {
            // The nested if/else binds to this symmetric test, so XORDATA is answered before any
            // factory is created.
            if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
                if (Algorithm == ALGORITHM_SYM_XORDATA)
                    return true;
                else
                {
                    // Created through the virtual hook so a subclass factory decides which
                    // symmetric algorithms count as supported.
                    TElBuiltInSymmetricCryptoFactory CryptoFactory = CreateSymmetricCryptoFactory() as TElBuiltInSymmetricCryptoFactory;
                    try
                    {
                        return CryptoFactory.IsAlgorithmSupported(Algorithm);
                    }
                    finally
                    {
                        // Runs after the return value is computed, so the temporary factory is
                        // freed on both the normal and the throwing path.
                        object Temp = CryptoFactory; SBUtils.__Global.FreeAndNil(ref Temp); CryptoFactory = Temp as TElBuiltInSymmetricCryptoFactory;
                    }
                }
            else if (SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm))
                if (Algorithm == ALGORITHM_MAC_MACDATA)
                    return true;
                else
                    return TElBuiltInHashFunction.IsAlgorithmSupported(Algorithm);
            else if (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm))
                return ((((((Algorithm == ALGORITHM_PKI_RSA) || (Algorithm == ALGORITHM_PKI_DSA) || (Algorithm == ALGORITHM_PKI_ELGAMAL) || (Algorithm == ALGORITHM_PKI_DH)) || (Algorithm == ALGORITHM_PKI_ECGDSA)) || (Algorithm == ALGORITHM_PKI_ECIES))) || (Algorithm == ALGORITHM_PKI_ECDSA));
            else
                return false;
        }

        /// <summary>
        /// Converts the OID to a numeric id and reuses the numeric overload; an unknown OID returns
        /// false without further checks. AlgParams is not consulted.
        /// </summary>
        public override bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
        {
            // This and other query methods pass true as the lookup's second argument, while
            // InternalCreateKey passes false.
            int alg_id = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
            if (alg_id != ALGORITHM_UNKNOWN)
                return IsAlgorithmSupported(alg_id, Mode);
            else
                return false;

        }

        /// <summary>
        /// Algorithm-independent operations are reported as supported except random generation.
        /// Derive and agree are never supported. Key-driven operations need a key. Secret-key
        /// operations also need that key to be both secret and exportable. Signing and verifying
        /// are refused for ECGDSA, even though it counts as a supported algorithm.
        /// </summary>
        public override bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
        {
            bool ResultVal = default(bool);

            // Operations that need no algorithm are answered before the algorithm is checked.
            if (SBCryptoProvUtils.__Global.IsAlgorithmIndependentOperation(Operation))      
            {
                // Every algorithm-independent operation is reported as supported except
                // CRYPTOOPERATION_GENERATE_RANDOM.
                ResultVal = (Operation != CRYPTOOPERATION_GENERATE_RANDOM);
                return ResultVal;
            }                                                    
            else                                                 
            {
                // Example: a signing request for RSA with a non-null key that is not a secret-key
                // operation gives true from the key check, then stays true in the inner switch
                // because the algorithm is not ECGDSA.
                switch (Operation)                       
                {
                    // Checked before the algorithm, so these are refused even for supported
                    // algorithms.
                    case CRYPTOOPERATION_DERIVE:
                    case CRYPTOOPERATION_AGREE:
                        ResultVal = false;
                        break;
                    default:
                        // A supported algorithm with an operation that is not key-driven is
                        // accepted without looking at Key.
                        if (IsAlgorithmSupported(Algorithm, Mode))
                        {
                            if (SBCryptoProvUtils.__Global.IsKeyDrivenOperation(Operation)) 
                            {
                                if (Key != null) 
                                {
                                    // Secret-key operations need a key that is both secret and
                                    // exportable; other key-driven operations accept any non-null
                                    // key.
                                    if (SBCryptoProvUtils.__Global.IsSecretKeyOperation(Operation))
                                        ResultVal = (Key.IsSecret && Key.IsExportable);
                                    else
                                        ResultVal = true;
                                    // The inner switch can only turn a true result false;
                                    // operations other than sign and verify keep the result from
                                    // the key check.
                                    if (ResultVal)                                        
                                    {
                                        switch (Operation)                               
                                        {
                                            case CRYPTOOPERATION_SIGN:
                                            case CRYPTOOPERATION_VERIFY:
                                                ResultVal = (Algorithm != ALGORITHM_PKI_ECGDSA);    
                                                break;
                                        }
                                    }
                                }
                                else                                                 
                                    ResultVal = false;     
                            }
                            else
                                ResultVal = true;  
                        }
                        else                                                 
                            ResultVal = false;
                        break;
                }
            }
            return ResultVal;
        }

        /// <summary>
        /// Unlike the other OID overloads, an unknown OID is not tested here; the resolved id,
        /// possibly ALGORITHM_UNKNOWN, goes straight to the numeric overload, whose algorithm check
        /// decides the outcome.
        /// </summary>
        public override bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
        {
            bool ResultVal = default(bool);
            int alg_id = 0;
            alg_id = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
            ResultVal = IsOperationSupported(Operation, alg_id, Mode, Key, Params);
            return ResultVal;
        }

        /// <summary>
        /// Returns a property as an integer encoded by GetBufferFromInteger. Hash and MAC
        /// algorithms support only the digest size in bits; symmetric algorithms support the
        /// default key size and block size from a temporary factory. An unknown property of a hash
        /// or MAC throws, but an unknown property of a symmetric algorithm returns null.
        /// </summary>
        public override byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
        {
            byte[] ResultVal = default(byte[]);
            TElBuiltInSymmetricCryptoFactory factory = default(TElBuiltInSymmetricCryptoFactory);

            int key_size = 0; 
            int block_bits = 0;
            // PropID is compared by content with the SB_ALGPROP_* constants, so an equal byte
            // sequence from any source matches.
            if (SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm))      
            {
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE))           
                    ResultVal = SBCryptoProvUtils.__Global.GetBufferFromInteger(SBUtils.__Global.GetDigestSizeBits(Algorithm));
                else                                                 
                    throw (new EElCryptoProviderError(String.Format(SAlgorithmPropUnknown, PropID)));
            }
            else                                                 
            {
                // Algorithms that are neither hash, MAC nor symmetric, including public-key ones,
                // throw here.
                if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))           
                {

                    factory = CreateSymmetricCryptoFactory() as TElBuiltInSymmetricCryptoFactory;
                    try
                    {
                        // GetDefaultKeyAndBlockLengths fills both values on every call; each
                        // branch keeps only the one it was asked for.
                        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))    
                        {
                            factory.GetDefaultKeyAndBlockLengths(Algorithm, ref key_size, ref block_bits);
                            ResultVal = SBCryptoProvUtils.__Global.GetBufferFromInteger(key_size);
                        }
                        else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))            
                        {
                            // block_bits comes from the same call and is returned as it stands.
                            factory.GetDefaultKeyAndBlockLengths(Algorithm, ref key_size, ref block_bits);
                            ResultVal = SBCryptoProvUtils.__Global.GetBufferFromInteger(block_bits);
                        }                
                    }
                    finally
                    {
                        object Temp = factory; SBUtils.__Global.FreeAndNil(ref Temp); factory = Temp as TElBuiltInSymmetricCryptoFactory;
                    }
                }
                else                                                 
                    throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, Algorithm)));
           }
            // Stays null when a symmetric algorithm was queried with an unrecognized PropID.
            return ResultVal;
        }

        /// <summary>
        /// Resolves the OID first and throws with the OID text when it is unknown; AlgParams is not
        /// used in the lookup.
        /// </summary>
        public override byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
        {
            byte[] ResultVal = default(byte[]);
            int alg_id = 0;
            alg_id = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
            // Only a known id reaches the numeric overload, which can still throw for unsupported
            // families or properties.
            if (alg_id != ALGORITHM_UNKNOWN)
                ResultVal = GetAlgorithmProperty(alg_id, Mode, PropID);
            else
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, SBUtils.__Global.OIDToStr(AlgOID))));
            return ResultVal;
        }

        /// <summary>
        /// Classifies by family: DES and ARC4 are reported as simple ciphers and every other
        /// symmetric id as a block cipher; public-key ids are asymmetric, and hash and MAC ids
        /// share the hash class.
        /// </summary>
        public override int GetAlgorithmClass(int Algorithm)
        {
            int ResultVal = 0;
            // The nested if/else binds to this symmetric test, so the DES/ARC4 check applies only
            // to symmetric ids.
            if (SBUtils.__Global.IsSymmetricKeyAlgorithm(Algorithm))
                if ((Algorithm == ALGORITHM_SYM_DES) || (Algorithm == ALGORITHM_SYM_ARC4))
                    ResultVal = CRYPTOALGORITHMCLASS_SIMPLE_CIPHER;
                else
                    ResultVal = CRYPTOALGORITHMCLASS_BLOCK_CIPHER;
            else if (SBUtils.__Global.IsPublicKeyAlgorithm(Algorithm))
                ResultVal = CRYPTOALGORITHMCLASS_ASYMMETRIC;
            else if (SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm))
                ResultVal = CRYPTOALGORITHMCLASS_HASH;
            else
                ResultVal = CRYPTOALGORITHMCLASS_UNKNOWN;
            return ResultVal;
        }

        /// <summary>
        /// Returns CRYPTOALGORITHMCLASS_UNKNOWN (0) for an unknown OID instead of throwing.
        /// </summary>
        public override int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
        {
            int ResultVal = 0;

            int alg_id = 0;
            alg_id = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
            // ResultVal keeps its initial 0 when the lookup fails.
            if (alg_id != ALGORITHM_UNKNOWN)
                ResultVal = GetAlgorithmClass(alg_id);

            return ResultVal;

        }
        
         /// <summary>
         /// Lazily creates one shared instance in __Global.BuiltInCryptoProv and registers it with
         /// RegisterGlobalObject on first use; later calls return that same instance. The check and
         /// the assignment run without taking any lock.
         /// </summary>
         public override TElCustomCryptoProvider GetDefaultInstance()
        {
            // Only the first call reaches the constructor; this does not depend on which instance
            // GetDefaultInstance is called on.
            if (__Global.BuiltInCryptoProv == null)
            {
                __Global.BuiltInCryptoProv = new TElBuiltInCryptoProvider();
                SBUtils.__Global.RegisterGlobalObject(__Global.BuiltInCryptoProv);
            }
            return __Global.BuiltInCryptoProv ;
        }
        
        /// <summary>
        /// Numeric path: no OID or parameters are given, so a symmetric key gets its OID from the
        /// numeric algorithm in InternalCreateKey.
        /// </summary>
        public override TElCustomCryptoKey CreateKey(int Algorithm, int Mode, TElCPParameters Params = null)
        {
            return InternalCreateKey(Algorithm, Mode, SBUtils.__Global.EmptyBuffer, SBUtils.__Global.EmptyBuffer, Params);                        
        }

        /// <summary>
        /// OID path: ALGORITHM_UNKNOWN makes InternalCreateKey resolve the id from AlgOID, and Mode
        /// is 0 because this overload takes none.
        /// </summary>
        public override TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, TElCPParameters Params = null)
        {

            return InternalCreateKey(ALGORITHM_UNKNOWN, 0, AlgOID, AlgParams, Params);
        }

        /// <summary>
        /// Clones only keys this provider tracks; others throw EElBuiltInCryptoProviderError with
        /// SInvalidKeyMaterial. The clone is added to FKeys and passed to DoCreateObject, so it
        /// must later be released separately.
        /// </summary>
        public override TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key)
        {
            int index = 0;

            // A read lock is enough for the lookup; the lock is released before cloning, so Clone
            // runs without holding FLock.
            FLock.WaitToRead();
            try
            {
                index = FKeys.IndexOf(Key);
            }
            finally { FLock.Done(); }

            // A key from another provider, or one already released, fails here.
            if (index < 0)
                throw (new EElBuiltInCryptoProviderError(SInvalidKeyMaterial));

            // Clone receives null here.
            TElCustomCryptoKey result = Key.Clone(null);
            FLock.WaitToWrite();
            try
            {
                // Guards against adding the same object twice if Clone returned an object already
                // in the list; DoCreateObject is still called either way.
                if (FKeys.IndexOf(result) < 0)
                    FKeys.Add(result);
                DoCreateObject(result);
            }
            finally { FLock.Done(); }

            return result;
        }

        /// <summary>
        /// Frees only keys found in FKeys; an unknown key is ignored and Key is left as passed. For
        /// a tracked key, DoDestroyObject runs before it is removed and freed, and the caller's
        /// variable is updated through ref.
        /// </summary>
        public override void ReleaseKey(ref TElCustomCryptoKey  Key)
        {
            FLock.WaitToWrite();
            try
            {
                int i = FKeys.IndexOf(Key);
                // IndexOf runs under the write lock so no other thread can shift indices between
                // the lookup and RemoveAt.
                if (i >= 0)
                {
                    DoDestroyObject(Key);
                    FKeys.RemoveAt(i);

                    // FreeAndNil works on the temporary, and Key is then set from it so the
                    // caller's reference reflects the freed object.
                    object Temp = Key; SBUtils.__Global.FreeAndNil(ref Temp); Key = Temp as TElCustomCryptoKey;
                }
            }
            finally { FLock.Done(); }

        }

        /// <summary>
        /// Deleting and releasing are the same here, since this provider keeps no key storage.
        /// </summary>
        public override void DeleteKey(ref TElCustomCryptoKey  Key)
        {
            ReleaseKey(ref Key);
        }
        
        /// <summary>
        /// Decrypts a wrapped key with Key under the KeyAlgOID algorithm and returns a new key of
        /// the EncKeyAlgOID algorithm holding the recovered bytes. Support is checked first with
        /// CRYPTOOPERATION_DECRYPT_KEY, and a refusal throws SDecryptionFailed. The returned key is
        /// created by CreateKey, so it is tracked in FKeys like any other.
        /// </summary>
        public override TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams, TElCustomCryptoKey Key, byte[] KeyAlgOID, byte[] KeyAlgParams, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoKey ResultVal = default(TElCustomCryptoKey);
            int tmp_br;
            byte[] sym_key = null;
           
            // Passes the caller's Key so the key-driven and secret-key rules in
            // IsOperationSupported apply to it.
            if (IsOperationSupported(CRYPTOOPERATION_DECRYPT_KEY, KeyAlgOID, KeyAlgParams, CRYPTOKEYMODE_NONE, Key, Params))
            {
                // The first Decrypt call starts with sym_key null and tmp_br 0; the length it
                // reports in tmp_br sizes sym_key for the second call.
                tmp_br = 0;
                Decrypt(KeyAlgOID, KeyAlgParams, CRYPTOKEYMODE_NONE, Key, EncKey, EncKeyStartIndex, EncKeySize, ref sym_key, 0, ref tmp_br, Params, null, null); 
                SBUtils.__Global.SetLength(ref sym_key, tmp_br);
                // The second call writes into the sized buffer and gets the caller's progress
                // callback; the first does not.
                Decrypt(KeyAlgOID, KeyAlgParams, CRYPTOKEYMODE_NONE, Key, EncKey, EncKeyStartIndex, EncKeySize, ref sym_key, 0, ref tmp_br, Params, ProgressFunc, ProgressData);
                SBUtils.__Global.SetLength(ref sym_key, tmp_br);
                // The new key uses EncKeyAlgOID and EncKeyAlgParams, not the algorithm of the
                // decrypting key.
                ResultVal = CreateKey(EncKeyAlgOID, EncKeyAlgParams, Params);
                // The value is set after CreateKey, so any Params applied as key properties are in
                // place before the key material.
                ResultVal.Value = sym_key;
            }
            else
                throw (new EElBuiltInCryptoProviderError(SDecryptionFailed));
            
            return ResultVal;
        }

        /// <summary>
        /// Creates, initializes and registers an encryption context. The context is added to
        /// FContexts only after InternalEncryptInit succeeds; on failure it is freed and the
        /// exception rethrown, so no half-built context stays tracked. The OID, decrypt, sign and
        /// verify Init overloads below repeat this shape.
        /// </summary>
        public override TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);
            // An unsupported algorithm throws EElCryptoProviderError, while a context of the wrong
            // type throws EElBuiltInCryptoProviderError from InternalEncryptInit.
            if (IsAlgorithmSupported(Algorithm, Mode))                        
            {
                ResultVal = new TElBuiltInCryptoContext(Algorithm, Mode, Key, this, Params);
                try
                {
                    // This is where a hash-only algorithm is rejected, since its context type is
                    // neither symmetric nor public-key.
                    InternalEncryptInit(ResultVal);
                }
                catch
                {                                           
                    // The context was never registered, so it is freed directly rather than
                    // through ReleaseCryptoContext.
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext; 
                    throw;
                }
                // Registration comes last; ProgressFunc and ProgressData are not used by this
                // method.
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, Algorithm)));
            
            return ResultVal;
        }

        /// <summary>
        /// OID form of EncryptInit; support is decided by resolving the OID to a numeric id, and an
        /// unknown OID fails with its text in the message.
        /// </summary>
        public override TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);
            if (IsAlgorithmSupported(AlgOID, AlgParams, Mode))                        
            {
                ResultVal = new TElBuiltInCryptoContext(AlgOID, AlgParams, Mode, Key, this, Params);
                try
                {
                    InternalEncryptInit(ResultVal);
                }
                catch
                {                                                
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext; 
                    throw;
                }
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, SBUtils.__Global.OIDToStr(AlgOID))));
            return ResultVal;                                    
        }

        /// <summary>
        /// Decryption counterpart of EncryptInit with the same create, initialize, free-on-failure
        /// and register order.
        /// </summary>
        public override TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);
            if (IsAlgorithmSupported(Algorithm, Mode))                        
            {
                ResultVal = new TElBuiltInCryptoContext(Algorithm, Mode, Key, this, Params);
                try
                {
                    InternalDecryptInit(ResultVal);
                }
                catch
                {                                                
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext; 

                    throw;
                }
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, Algorithm)));
            
            return ResultVal;
        }

        /// <summary>
        /// OID form of DecryptInit with the same order and the OID text in the failure message.
        /// </summary>
        public override TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);

            if (IsAlgorithmSupported(AlgOID, AlgParams, Mode))                        
            {
                ResultVal = new TElBuiltInCryptoContext(AlgOID, AlgParams, Mode, Key, this, Params);
                try
                {
                    InternalDecryptInit(ResultVal);
                }
                catch
                {                                                
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext; 
                    throw;
                }
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, SBUtils.__Global.OIDToStr(AlgOID))));
            
            return ResultVal;
        }

        /// <summary>
        /// Signing contexts always use CRYPTOKEYMODE_NONE; the Detached flag reaches the engine
        /// through InternalSignInit, which rejects any context that is not public-key.
        /// </summary>
        public override TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);

            // Only algorithm support is checked here, not IsOperationSupported, so the key and
            // ECGDSA rules of that method do not apply on this path.
            if (IsAlgorithmSupported(Algorithm, CRYPTOKEYMODE_NONE))                        
            {
                ResultVal = new TElBuiltInCryptoContext(Algorithm, CRYPTOKEYMODE_NONE, Key, this, Params);
                try
                {
                    InternalSignInit(ResultVal, Detached);
                }
                catch
                {                                                
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext; 
                    throw;
                }
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, Algorithm)));
            
            return ResultVal;
        }

        /// <summary>
        /// OID form of SignInit with the same mode, checks and registration order.
        /// </summary>
        public override TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, bool Detached, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);

            if (IsAlgorithmSupported(AlgOID, AlgParams, CRYPTOKEYMODE_NONE))                        
            {
                ResultVal = new TElBuiltInCryptoContext(AlgOID, AlgParams, CRYPTOKEYMODE_NONE, Key, this, Params);
                try
                {
                    InternalSignInit(ResultVal, Detached);
                }
                catch
                {                                                
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext; 
                    throw;
                }
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, SBUtils.__Global.OIDToStr(AlgOID))));
            return ResultVal;
        }

        /// <summary>
        /// Verification context; whether a signature range is given (SigSize non-zero) decides the
        /// operation recorded by InternalVerifyInit. Like SignInit, it checks only algorithm
        /// support and uses CRYPTOKEYMODE_NONE.
        /// </summary>
        public override TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);

            if (IsAlgorithmSupported(Algorithm, CRYPTOKEYMODE_NONE))                        
            {
                ResultVal = new TElBuiltInCryptoContext(Algorithm, CRYPTOKEYMODE_NONE, Key, this, Params);
                try
                {
                    InternalVerifyInit(ResultVal, SigBuffer, SigStartIndex, SigSize);
                }
                catch
                {                                                
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext; 
                    throw;
                }
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, Algorithm)));
            
            return ResultVal;
        }

        /// <summary>
        /// OID form of VerifyInit; SigBuffer, SigStartIndex and SigSize are passed through
        /// unchanged.
        /// </summary>
        public override TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);


            if (IsAlgorithmSupported(AlgOID, AlgParams, CRYPTOKEYMODE_NONE))                        
            {
                ResultVal = new TElBuiltInCryptoContext(AlgOID, AlgParams, CRYPTOKEYMODE_NONE, Key, this, Params);
                try
                {
                    InternalVerifyInit(ResultVal, SigBuffer, SigStartIndex, SigSize);
                }
                catch
                {                                                
                    object Temp = ResultVal; SBUtils.__Global.FreeAndNil(ref Temp); ResultVal = Temp as TElCustomCryptoContext;
                    throw;
                }
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, SBUtils.__Global.OIDToStr(AlgOID))));
            
            return ResultVal;
        }

        /// <summary>
        /// Symmetric contexts forward straight to their cipher, which sets OutSize. Public-key
        /// contexts produce no output here: they append the input to FSpool, and EncryptFinal
        /// encrypts the whole spool at once. Any other context type, or a context not made by this
        /// provider, throws SInvalidContext.
        /// </summary>
        public override void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            if (Context is TElBuiltInCryptoContext)            
            {
                if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctSymCrypto) 
                    (Context as TElBuiltInCryptoContext).FSymCrypto.EncryptUpdate(InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize);
                else if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) 
                {
                    TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
                    int tmp_int;
                    // A null OutBuffer is treated as a size query: nothing is appended and OutSize
                    // is set to 1, so the caller must call again with a non-null buffer for the
                    // data to be kept.
                    if (OutBuffer != null)
                    {                        
                        // Example: a spool of 5 bytes with InSize 3 grows to 8, and the new bytes
                        // land at offsets 5 to 7, after the earlier data.
                        tmp_int = (c.FSpool != null ? c.FSpool.Length : 0);
                        SBUtils.__Global.SetLength(ref c.FSpool, tmp_int + InSize);
                                                     
                        SBUtils.__Global.Move(InBuffer, InStartIndex, c.FSpool, tmp_int, InSize);
                        // No ciphertext is produced until EncryptFinal, so the caller always gets
                        // zero output bytes here.
                        OutSize = 0;
                    }
                    else                                             
                        OutSize = 1;
                }
                else
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }                                                     
            else                                                  
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
        }

        /// <summary>
        /// Same buffering as EncryptUpdate for public-key contexts: input is appended to FSpool and
        /// decrypted as a whole in DecryptFinal, while symmetric contexts decrypt at once.
        /// </summary>
        public override void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            if (Context is TElBuiltInCryptoContext)            
            {
                if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctSymCrypto) 
                    (Context as TElBuiltInCryptoContext).FSymCrypto.DecryptUpdate(InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize);
                else if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) 
                {
                    // As in EncryptUpdate, a null OutBuffer only reports a size of 1 and drops the
                    // input.
                    if (OutBuffer != null)
                    {                        
                        TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
                        var tmp_int = (c.FSpool != null ? c.FSpool.Length : 0);
                        SBUtils.__Global.SetLength(ref c.FSpool, tmp_int + InSize);
                                                     
                        SBUtils.__Global.Move(InBuffer, InStartIndex, c.FSpool, tmp_int, InSize);
                        OutSize = 0;
                    }
                    else                                             
                        OutSize = 1;
                }
                else
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }                                                     
            else                                                  
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
        }

        /// <summary>
        /// Only public-key contexts can sign. With a non-null OutBuffer the input goes to the
        /// engine's SignUpdate and OutSize is 0; with a null OutBuffer it reports 1 and the input
        /// is not passed on.
        /// </summary>
        public override void SignUpdate(TElCustomCryptoContext  Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            if (Context is TElBuiltInCryptoContext)
            {
                if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)      
                {
                    // OutBuffer is never written to; it only selects between feeding data and the
                    // size query.
                    if (OutBuffer  != null)
                    {
                        (Context as TElBuiltInCryptoContext).FPKICrypto.SignUpdate(InBuffer, InStartIndex, InSize);
                        OutSize = 0;
                    }
                    else
                        OutSize = 1;
                }
                else
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            else
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
        }

        /// <summary>
        /// Same pattern as SignUpdate for verification: data reaches the engine only when OutBuffer
        /// is non-null.
        /// </summary>
        public override void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            if (Context is TElBuiltInCryptoContext)
            {
                if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)      
                {
                    // OutBuffer only selects between feeding data and the size query; nothing is
                    // written to it.
                    if (OutBuffer != null)
                    {
                        (Context as TElBuiltInCryptoContext).FPKICrypto.VerifyUpdate(InBuffer, InStartIndex, InSize);
                        OutSize = 0;
                    }
                    else
                        OutSize = 1;
                }
                else
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            else
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
        }

        /// <summary>
        /// Symmetric contexts finish through the cipher. Public-key contexts encrypt the whole
        /// spool once into a scratch buffer to learn the output length br. A null Buffer only
        /// reports that length; otherwise the spool is encrypted again directly into Buffer, which
        /// must already hold at least br bytes at StartIndex.
        /// </summary>
        public override void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            int br;
            byte[] dst = default(byte[]);
            try
            {
                if (Context is TElBuiltInCryptoContext)
                {
                    if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctSymCrypto) 
                        (Context as TElBuiltInCryptoContext).FSymCrypto.FinalizeEncryption(ref Buffer, StartIndex, ref Size);
                    else if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) 
                    {
                        TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
                        br = 0;
                        // The scratch result in dst is discarded; this call is used for the length
                        // it leaves in br.
                        c.FPKICrypto.Encrypt(c.FSpool, 0, (c.FSpool != null ? c.FSpool.Length : 0), ref dst, 0, ref br);
                        // FSpool is left untouched by the size query, so a second EncryptFinal
                        // with a real buffer encrypts the same collected data.
                        if (Buffer == null)                          
                        {
                            Size = br;
                            // A zero length is reported as 1, so a size query never returns 0.
                            if (Size == 0)
                                Size = 1;
                        }
                        else
                        {                                            
                            // Size is the room the caller has; example: br 256 with Size 128
                            // throws SOutputBufferSize before anything is written.
                            if (Size < br)
                                throw (new EElBuiltInCryptoProviderError(SOutputBufferSize));
                            (Context as TElBuiltInCryptoContext).FPKICrypto.Encrypt(c.FSpool, 0, (c.FSpool != null ? c.FSpool.Length : 0), ref Buffer, StartIndex, ref Size);
                        }
                    }
                    else
                        throw (new EElBuiltInCryptoProviderError(SInvalidContext));
                }
                else
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            finally
            {
                // Drops the reference to the scratch output whether or not an exception was
                // thrown.
                dst = null;
            }
        }

        /// <summary>
        /// Mirror of EncryptFinal: the spool is decrypted once to learn the plaintext length, a
        /// null Buffer only reports it, and a buffer of at least that size receives a second
        /// decryption.
        /// </summary>
        public override void DecryptFinal(TElCustomCryptoContext  Context, ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            int br;
            byte[] dst = default(byte[]);
            try
            {
                if (Context is TElBuiltInCryptoContext)
                {
                    if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctSymCrypto)      
                        (Context as TElBuiltInCryptoContext).FSymCrypto.FinalizeDecryption(ref Buffer, StartIndex, ref Size);
                    else if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) 
                    {
                        TElBuiltInCryptoContext c = Context as TElBuiltInCryptoContext;
                        br = 0;
                        // br becomes the plaintext length from the scratch decryption into dst.
                        c.FPKICrypto.Decrypt(c.FSpool, 0, (c.FSpool != null ? c.FSpool.Length : 0), ref dst, 0, ref br);
                        if (Buffer == null)                          
                        {
                            Size = br;
                            if (Size == 0)
                                Size = 1;
                        }
                        else
                        {                                            
                            if (Size < br)
                                throw (new EElBuiltInCryptoProviderError(SOutputBufferSize));
                            // Size enters as the caller's capacity and is passed by reference to
                            // the engine for this second decryption.
                            c.FPKICrypto.Decrypt(c.FSpool, 0, (c.FSpool != null ? c.FSpool.Length : 0), ref Buffer, StartIndex, ref Size);
                        }
                    }
                    else
                        throw (new EElBuiltInCryptoProviderError(SInvalidContext));
                }
                else                                 
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            finally
            {
                dst = null;
            }
        }

        /// <summary>
        /// Produces the signature through the engine's SignFinal in two steps: once into a scratch
        /// buffer to learn the length, then, when Buffer is non-null and large enough, into Buffer
        /// itself. A null Buffer only reports the length, with 0 reported as 1.
        /// </summary>
        public override void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            int br;
            byte[] dst = default(byte[]);
            try
            {
                if (Context is TElBuiltInCryptoContext)
                {
                    if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto) 
                    {
                        // br starts at 0 and receives the signature length from the scratch call.
                        br = 0;
                        (Context as TElBuiltInCryptoContext).FPKICrypto.SignFinal(ref dst, 0, ref br);
                        if (Buffer == null)                          
                        {
                            Size = br;
                            if (Size == 0)
                                Size = 1;
                        }
                        else
                        {                                            
                            // Example: a br of 256 with a caller Size of 256 passes and the
                            // signature is written at StartIndex; a Size of 255 throws
                            // SOutputBufferSize.
                            if (Size < br)
                                throw (new EElBuiltInCryptoProviderError(SOutputBufferSize));
                            (Context as TElBuiltInCryptoContext).FPKICrypto.SignFinal(ref Buffer, StartIndex, ref Size);
                        }
                    }
                    else
                        throw (new EElBuiltInCryptoProviderError(SInvalidContext));
                }
                else
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            finally
            {
                dst = null;
            }
        }

        /// <summary>
        /// Returns the engine's verification result only when Buffer is non-null, with Size set to
        /// 0. A null Buffer is the size query: it returns SB_CERT_VERIFY_OK and Size 1 without
        /// calling the engine. Buffer's contents are not read either way.
        /// </summary>
        public override int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            int ResultVal = 0;
            if (Context is TElBuiltInCryptoContext)
            {
                if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctPKICrypto)                  
                {
                    // The caller has to pass some non-null Buffer to get a real verification
                    // result.
                    if (Buffer != null)
                    {
                        ResultVal = (Context as TElBuiltInCryptoContext).FPKICrypto.VerifyFinal();
                        Size = 0;
                    }
                    else
                    {
                        // This value comes from the size-query branch, not from checking a
                        // signature.
                        ResultVal = SB_CERT_VERIFY_OK;
                        Size = 1;

                    }
                }
                else
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            else
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            return ResultVal;
        }

        /// <summary>
        /// Hash contexts skip the internal Init step used by the cipher and signature contexts and
        /// are registered right after construction. The id must be supported and also be a hash or
        /// MAC, so a supported cipher id is refused here with SInvalidHashAlgorithm.
        /// </summary>
        public override TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);

            if (IsAlgorithmSupported(Algorithm, CRYPTOKEYMODE_NONE))                        
            {
                // Runs only after IsAlgorithmSupported succeeded, so this separates supported
                // non-hash ids from hash and MAC ones.
                if (!(SBUtils.__Global.IsHashAlgorithm(Algorithm) || SBUtils.__Global.IsMACAlgorithm(Algorithm)))                            
                    throw (new EElBuiltInCryptoProviderError(String.Format(SInvalidHashAlgorithm, Algorithm)));
                
                // Key may be null or not; it is passed to the context unchanged.
                ResultVal = new TElBuiltInCryptoContext(Algorithm, CRYPTOKEYMODE_NONE, Key, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, Algorithm)));
            
            return ResultVal;
        }

        /// <summary>
        /// OID form of HashInit. The support check and the hash/MAC check both use the id resolved
        /// from the OID, and a supported non-hash id throws SInvalidHashAlgorithm.
        /// </summary>
        public override TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey  Key, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            TElCustomCryptoContext ResultVal = default(TElCustomCryptoContext);
            var alg_id = 0;

            if (IsAlgorithmSupported(AlgOID, AlgParams, CRYPTOKEYMODE_NONE))                        
            {
                // The OID is resolved again here because the support check does not return the id
                // it found.
                alg_id = SBUtils.__Global.GetAlgorithmByOID(AlgOID, true);
                if (!(SBUtils.__Global.IsHashAlgorithm(alg_id) || SBUtils.__Global.IsMACAlgorithm(alg_id)) && !(alg_id == ALGORITHM_UNKNOWN))
                    throw (new EElBuiltInCryptoProviderError(String.Format(SInvalidHashAlgorithm, alg_id)));
                ResultVal = new TElBuiltInCryptoContext(AlgOID, AlgParams, CRYPTOKEYMODE_NONE, Key, this, Params);
                FLock.WaitToWrite();
                try
                {
                    FContexts.Add(ResultVal);
                    DoCreateObject(ResultVal);
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElCryptoProviderError(String.Format(SInvalidAlgorithm, SBUtils.__Global.OIDToStr(AlgOID))));
            
            return ResultVal;
        }

        /// <summary>
        /// Feeds data to the context's hash function; only hash contexts made by this provider are
        /// accepted, and every other context throws SInvalidContext.
        /// </summary>
        public override void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            if (Context is TElBuiltInCryptoContext)            
            {
                // The type test stops a cipher or signature context from being used for hashing.
                if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctHash)  
                    (Context as TElBuiltInCryptoContext).FHashFunction.Update(Buffer, StartIndex, Size);
                else                                                 
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            else                                                     
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
        }

        /// <summary>
        /// Returns the digest from the context's hash function Finish; the same context-type rules
        /// as HashUpdate apply.
        /// </summary>
        public override byte[] HashFinal(TElCustomCryptoContext Context, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, Object ProgressData = null)
        {
            byte[] ResultVal = default(byte[]);

            if (Context is TElBuiltInCryptoContext)            
            {
                if ((Context as TElBuiltInCryptoContext).FContextType == TSBBuiltInCryptoContextType.cctHash)  
                    ResultVal = (Context as TElBuiltInCryptoContext).FHashFunction.Finish();
                else                                                 
                    throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            }
            else                                                     
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
            return ResultVal;
        }

        /// <summary>
        /// Frees a context only if FContexts tracks it; DoDestroyObject runs first, then the entry
        /// is removed and the object freed, all under the write lock. A context of another class
        /// throws, while an untracked built-in context is left alone.
        /// </summary>
        public override void ReleaseCryptoContext(ref TElCustomCryptoContext Context)
        {
            // The type check happens before taking the lock, so a foreign context is refused
            // without touching FContexts.
            if (Context is TElBuiltInCryptoContext)            
            {
                FLock.WaitToWrite();
                try
                {
                    int i = FContexts.IndexOf(Context);
                    // A negative index means the context was already released or belongs to
                    // another provider instance.
                    if (i >= 0)
                    {
                        DoDestroyObject(Context);
                        FContexts.RemoveAt(i);
                        // The freed result is written back through the ref parameter so the
                        // caller's variable reflects the release.
                        object Temp = Context;
                        SBUtils.__Global.FreeAndNil(ref Temp);             
                        Context = Temp as TElCustomCryptoContext;
                    }
                }
                finally { FLock.Done(); }
            }
            else                                                 
                throw (new EElBuiltInCryptoProviderError(SInvalidContext));
        }

        /// <summary>
        /// This provider offers no key storage, so callers always get null.
        /// </summary>
        public override TElCustomCryptoKeyStorage CreateKeyStorage(bool Persistent, TElCPParameters Params = null)
        {
            return null;
        }

        /// <summary>
        /// Nothing to release, since CreateKeyStorage never hands out an object.
        /// </summary>
        public override void ReleaseKeyStorage(ref TElCustomCryptoKeyStorage  KeyStorage)
        {
        }

        public override void DeleteKeyStorage(ref TElCustomCryptoKeyStorage  KeyStorage)
        {
        }
        
        /// <summary>
        /// Resets the generator: the old FRandom is freed and replaced, then seeded first with the
        /// caller's bytes and then with timing data. All of this runs while FRandomAccess is held
        /// for writing.
        /// </summary>
        public override void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, TElCPParameters Params = null)
        {
            FRandomAccess.WaitToWrite();
            try
            {
                // The old generator is freed before the new one is assigned, so no earlier seed
                // state carries over.
                object Temp = FRandom;
                SBUtils.__Global.FreeAndNil(ref Temp);
                FRandom = Temp as TElRandom; 
                FRandom = new TElRandom();
                                
                // RandomSeed takes FRandomAccess again for writing while this method already holds
                // it.
                RandomSeed(BaseData, BaseStartIndex, BaseDataSize);
                RandomSeedTime();
            }
            finally { FRandomAccess.Done(); }
        }

        /// <summary>
        /// Builds a 48-byte seed from the tick count and the current time and feeds it through
        /// RandomSeed. The 4-byte tick value and the 8-byte date value are written as one 12-byte
        /// group, repeated four times.
        /// </summary>
        private void RandomSeedTime()
        {
            uint t = default(uint);
            double dt = 0.0D;
            // Layout: tick count at offsets 0, 12, 24 and 36, and the OLE date at 4, 16, 28 and
            // 40; each group is 4 + 8 = 12 bytes and 4 × 12 = 48 fills the array.
            byte[] pt = new byte[48];
            byte[] b = default(byte[]);
            try
            {
                // The signed tick count is cast to uint, so a negative TickCount keeps its bit
                // pattern.
                t = (uint)(System.Environment.TickCount);
                dt = DateTime.Now.ToOADate();
                // BitConverter uses the machine's byte order, so the byte layout in pt follows the
                // platform.
                b = BitConverter.GetBytes(t);
                SBUtils.__Global.Move(b, 0, pt, 0, 4);
                SBUtils.__Global.Move(b, 0, pt, 12, 4);
                SBUtils.__Global.Move(b, 0, pt, 24, 4);
                SBUtils.__Global.Move(b, 0, pt, 36, 4);
                b = BitConverter.GetBytes(dt);
                // ToOADate gives a double, so BitConverter returns 8 bytes, matching each 8-byte
                // slot.
                SBUtils.__Global.Move(b, 0, pt, 4, 8);
                SBUtils.__Global.Move(b, 0, pt, 16, 8);
                SBUtils.__Global.Move(b, 0, pt, 28, 8);
                SBUtils.__Global.Move(b, 0, pt, 40, 8);
                // Seeding goes through the public RandomSeed, which takes the FRandomAccess lock
                // itself.
                RandomSeed(pt, 0, (pt != null ? pt.Length : 0));
            }
            finally
            {
                pt = null;
                b = null;
            }
            
        }

        /// <summary>
        /// Adds entropy to the current generator without replacing it; the DataSize bytes at
        /// DataStartIndex are taken out through CloneBuffer before being passed to Seed.
        /// </summary>
        public override void RandomSeed(byte[] Data, int DataStartIndex, int DataSize)
        {
            FRandomAccess.WaitToWrite();
            try
            {
                // Runs under the write lock so seeding cannot interleave with Generate calls on
                // the same generator.
                FRandom.Seed(SBUtils.__Global.CloneBuffer(Data, DataStartIndex, DataSize));
            }
            finally { FRandomAccess.Done(); }
        }

        /// <summary>
        /// Size bytes are requested from the generator and copied into Buffer at StartIndex.
        /// </summary>
        public override void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size)
        {
            FRandomAccess.WaitToWrite();
            try
            {
                // A scratch array of exactly Size bytes is filled first, so the generator never
                // writes into the caller's buffer directly.
                byte[] tmp = new byte[Size];
                FRandom.Generate(ref tmp, Size);
                // Buffer must already hold at least StartIndex + Size bytes; this method does not
                // resize it.
                SBUtils.__Global.Move(tmp, 0, Buffer, StartIndex, Size);
            }
            finally { FRandomAccess.Done(); }
        }

        /// <summary>
        /// Draws 4 random bytes and reads them as an unsigned 32-bit value, then keeps the low 31
        /// bits before casting it to int, so the value and its remainder are never negative.
        /// </summary>
        public override int RandomGenerate(int MaxValue)
        {
            // Example: bytes that read as 0xFFFFFFFF are masked to 2147483647; with MaxValue 10
            // the result is 2147483647 % 10 = 7. With MaxValue 0 the masked 31-bit value is
            // returned unchanged.
            int ResultVal = 0;

            FRandomAccess.WaitToWrite();
            byte[] b = default(byte[]);
            try
            {
                b = new byte[4];
                FRandom.Generate(ref b, 4);
                // ToUInt32 reads the four bytes in the machine's byte order.
                ResultVal = (int)(BitConverter.ToUInt32(b, 0) & 0x7FFFFFFFu);
                // Zero is excluded because it would cause a division by zero in the remainder.
                if (MaxValue != 0)
                    ResultVal = (ResultVal) % (MaxValue);
            }
            finally 
            { 
                FRandomAccess.Done();
                b = null;
            }
            return ResultVal;
        }

        /// <summary>
        /// Class-level descriptor: reports the provider type, creates new provider instances and
        /// makes this provider the default through the base class.
        /// </summary>
        public new class MetaClass : TElBlackboxCryptoProvider.MetaClass
        {
            /// <summary>
            /// The one descriptor instance, returned by Instance and GetMetaClass.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();
            
            /// <summary>
            /// The Type this descriptor stands for, used by code that works from the descriptor
            /// instead of the class.
            /// </summary>
            public override Type ActualType
            {
                get { return typeof(TElBuiltInCryptoProvider); }
            }

            /// <summary>
            /// Hands the single shared descriptor to the base class, not a new one.
            /// </summary>
            public override void SetAsDefault()
            {
                base.DoSetAsDefault(instance);
            }

            /// <summary>
            /// Returns a fresh, separate provider each time, unlike GetDefaultInstance, which
            /// reuses one.
            /// </summary>
            public override object @new()
            {
                return new TElBuiltInCryptoProvider();
            }

            /// <summary>
            /// Protected so outside code uses Instance instead of making more descriptors.
            /// </summary>
            protected internal MetaClass() { }

            /// <summary>
            /// Hides the base Instance so that callers through this class get the built-in
            /// descriptor.
            /// </summary>
            public static new MetaClass Instance
            {
                get { return instance; }
            }

        }
        
        /// <summary>
        /// Returns the shared descriptor, so every provider of this class reports the same one.
        /// </summary>
        public override TElCustomCryptoProvider.MetaClass GetMetaClass()
        {
            return TElBuiltInCryptoProvider.MetaClass.instance; 
        }
        
        /// <summary>
        /// Static shortcut that makes this provider type the default through the descriptor, with
        /// no provider object needed.
        /// </summary>
        public static new void SetAsDefault()
        {
            TElBuiltInCryptoProvider.MetaClass.instance.SetAsDefault();
        }
    }
}
