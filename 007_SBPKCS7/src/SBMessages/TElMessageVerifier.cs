/*
 * Checks PKCS#7 signed-data messages against their signers' public keys, and authenticated-data
 * messages against a MAC key unwrapped with a certificate from a caller-supplied storage, for both
 * enveloping and detached forms. Every Verify and VerifyDetached overload wraps its input in
 * streams and calls InternalVerify. InternalVerify first calls Reset, loads the message, records
 * the signer or recipient certificate IDs and raises OnCertIDs, then branches on the content type.
 * For signed data it hashes the content per signer, runs VerifyAllSignatures, which calls
 * VerifySingle per signer (including countersignatures and timestamps), and finally
 * VerifyMessageDigests. For authenticated data it calls ExtractMACKey and compares MACs and
 * digests. The outcome is kept in instance fields that the public properties expose until the next
 * run resets them.
 */
namespace SBMessages
{
    using System;
    using SBUtils;
    using SBConstants;
    using System.IO;
    using SBASN1;
    using SBASN1Tree;
    using SBX509;
    using SBPublicKeyCrypto;
    using SBHashFunction;
    using SBPKCS7;
    using SBPKCS7Utils;
    using SBTSPClient;
    using SBCustomCertStorage;
    using System.ComponentModel;
    
	/// <summary>
	/// Handler signature for OnCertIDs. When InternalVerify calls ExtractCertificateIDs, the
	/// handler receives this verifier and the live FCertIDs list, holding one issuer/serial entry
	/// per signer or recipient, before any signature or MAC is checked.
	/// </summary>
	public delegate void TSBCertIDsEvent(object Sender, ArrayList IDs);
    
    /// <summary>
    /// The <c>TElMessageVerifier</c> class is used to verify message signatures.
    /// </summary>
    /// <remarks>
    /// The <c>TElMessageVerifier</c> class is used to verify
    /// message signatures.
    /// </remarks>
    public class TElMessageVerifier : TElMessageProcessor    
    {
        /// <summary>
        /// RESULT_SUCCESS is the only value the verification methods treat as success. Every other
        /// code they return marks a failure, and callers compare against 0.
        /// </summary>
        private const int RESULT_SUCCESS = 0;
        /// <summary>
        /// Value the algorithm lookup helpers give for an OID they do not recognise. Reset also
        /// puts it into FAlgorithm and FMacAlgorithm, so it doubles as "no algorithm determined
        /// yet".
        /// </summary>
        private const int ALGORITHM_UNKNOWN = 32767;

        /// <summary>
        /// Signature algorithm codes compared with the result of GetSigAlgorithmByOID in
        /// VerifySingle. The ranges are inclusive: SHA224..SHA512 with RSA covers the four codes 7,
        /// 8, 9 and 10, and the two ECDSA ranges cover 15..21 and 27..32.
        /// </summary>
        private const int SIG_ALG_RSA = 0;
        private const int SIG_ALG_MD5_RSA = 2;
        private const int SIG_ALG_SHA1_RSA = 3;
        private const int SIG_ALG_DSA = 4;
        private const int SIG_ALG_SHA1_DSA = 5;
        private const int SIG_ALG_SHA224_RSA = 7;
        private const int SIG_ALG_SHA512_RSA = 10;
        private const int SIG_ALG_RSAPSS = 11;
        private const int SIG_ALG_ECDSA_FIRST = 15;
        private const int SIG_ALG_ECDSA_LAST = 21;
        private const int SIG_ALG_ECDSA_EXT_FIRST = 27;
        private const int SIG_ALG_ECDSA_EXT_LAST = 32;

        /// <summary>
        /// Public key algorithm codes compared with TElX509Certificate.PublicKeyAlgorithm, so the
        /// certificate's key type must fit the signature algorithm. An RSA-PSS signature accepts
        /// either a plain RSA key or an RSA-PSS key.
        /// </summary>
        private const int PK_ALG_RSA = 0;
        private const int PK_ALG_DSA = 4;
        private const int PK_ALG_RSAPSS = 11;
        private const int PK_ALG_EC = 21;

        /// <summary>
        /// Error codes returned by the verification methods. GetCountersignatureVerificationResults
        /// also returns ERROR_VERIFICATION_FAILED for an index outside the stored results.
        /// </summary>
        private const int ERROR_NO_CERTIFICATE = 8194;
        private const int ERROR_KEY_DECRYPTION_FAILED = 8195;
        private const int ERROR_BUFFER_TOO_SMALL = 8196;
        private const int ERROR_INVALID_FORMAT = 8198;
        private const int ERROR_UNSUPPORTED_ALGORITHM = 8200;
        private const int ERROR_UNKNOWN_CONTENT_TYPE = 8203;
        private const int ERROR_INVALID_SIGNATURE = 8204;
        private const int ERROR_INVALID_DIGEST = 8205;
        private const int ERROR_DIGEST_COUNT_MISMATCH = 8207;
        private const int ERROR_INVALID_MAC = 8208;
        private const int ERROR_INVALID_COUNTERSIGNATURE = 8210;
        private const int ERROR_DIGEST_NOT_FOUND = 8211;
        private const int ERROR_UNSUPPORTED_DIGEST_ALGORITHM = 8212;
        private const int ERROR_VERIFICATION_FAILED = 8214;
        private const int ERROR_BAD_TIMESTAMP = 8218;

        /// <summary>
        /// Bit flags held in FVerificationOptions and tested with a mask, e.g. (options &amp;
        /// VO_VERIFY_TIMESTAMPS) == VO_VERIFY_TIMESTAMPS. The constructor's default 1|2|4|8 = 15
        /// enables embedded certificates, the cert storage, message digest checks and timestamp
        /// checks. It leaves NO_OUTER_CONTENT_INFO (16) and LIBERAL_ALGORITHMS (32) off.
        /// </summary>
        private const int VO_USE_EMBEDDED_CERTS = 1;
        private const int VO_USE_CERT_STORAGE = 2;
        private const int VO_VERIFY_MESSAGE_DIGESTS = 4;
        private const int VO_VERIFY_TIMESTAMPS = 8;
        private const int VO_NO_OUTER_CONTENT_INFO = 16;
        private const int VO_LIBERAL_ALGORITHMS = 32;

        /// <summary>
        /// ASN.1 universal tags: 0x30 is SEQUENCE and 4 is OCTET STRING, both used with CheckType.
        /// 23 and 24 are the UTCTime and GeneralizedTime types reported by UnformatAttributeValue.
        /// </summary>
        private const byte ASN1_SEQUENCE_TAG = 0x30;
        private const byte ASN1_OCTETSTRING_TAG = 4;
        private const int ASN1_UTCTIME = 23;
        private const int ASN1_GENERALIZEDTIME = 24;

        /// <summary>
        /// Value of TElClientTSPInfo.LastValidationResult that makes VerifyTimestamps retry a token
        /// through its alternative encoding.
        /// </summary>
        private const int TSP_VR_INVALID_CONTENT_TYPE = 81921;

        /// <summary>
        /// Set to true by VerifySingle when a signer uses RSA-PSS, and reported through UsePSS.
        /// Only the constructor sets it to false; Reset leaves it alone, so once set it stays true
        /// for later runs on the same instance.
        /// </summary>
        private bool FUsePSS;

        /// <summary>
        /// Storage searched by FindSignerCertificate when VO_USE_CERT_STORAGE is set. It is also
        /// required for authenticated data, where ExtractMACKey looks in it for a recipient
        /// certificate with a private key. It may be null, and Dispose does not free it.
        /// </summary>
        private TElCustomCertStorage FCertStorage;
        /// <summary>
        /// Certificates embedded in the last signed-data message. InternalVerify adds them, Reset
        /// removes them all and Dispose frees the collection.
        /// </summary>
        private TElMemoryCertStorage FCertificates;

        /// <summary>
        /// Attributes of the signers, or of the authenticated data, copied in during a run.
        /// ExtractValuesFromAttributes reads the signing time from here.
        /// </summary>
        private TElPKCS7Attributes FAttributes;

        /// <summary>
        /// Hash algorithm code of the most recent VerifySingle call. Because countersignature
        /// checks call VerifySingle again, it can end up as a countersigner's algorithm. It holds
        /// ALGORITHM_UNKNOWN after Reset.
        /// </summary>
        private int FAlgorithm;
        /// <summary>
        /// MAC algorithm code of authenticated data, taken from its MacAlgorithm OID. It stays
        /// ALGORITHM_UNKNOWN for signed data.
        /// </summary>
        private int FMacAlgorithm;

        /// <summary>
        /// When true (the default), VerifySingle checks counter-signature attributes after a
        /// successful main signature.
        /// </summary>
        private bool FVerifyCountersignatures;
        /// <summary>
        /// When true, the detached source bytes are taken as the precomputed content digest instead
        /// of being hashed.
        /// </summary>
        private bool FInputIsDigest;

        /// <summary>
        /// One issuer/serial copy per signer or recipient, in message order, rebuilt by
        /// ExtractCertificateIDs.
        /// </summary>
        private ArrayList FCertIDs;
        /// <summary>
        /// One entry per parsed countersignature, collected across all signers of a run. It is
        /// filled in the same order as FCSAttributes.
        /// </summary>
        private ArrayList FCSCertIDs;
        /// <summary>
        /// Combined authenticated and unauthenticated attributes of each parsed countersigner, at
        /// the same index as FCSCertIDs.
        /// </summary>
        private ArrayList FCSAttributes;
        /// <summary>
        /// TElClientTSPInfo objects for every timestamp token seen, valid or not. The list owns
        /// them, and ClearTimestamps disposes them.
        /// </summary>
        private ArrayList FTimestamps;
        /// <summary>
        /// Per-countersigner result codes. VerifySingle resizes the array for each signer it
        /// checks, so it holds the results of the last signer that reached the countersignature
        /// step.
        /// </summary>
        private int[] FCSVerificationResults;

        /// <summary>
        /// mstPublicKey for signed data and mstMAC for authenticated data. It is set when
        /// InternalVerify recognises the content type and is not changed by Reset.
        /// </summary>
        private TSBMessageSignatureType FSignatureType; 
    
        /// <summary>
        /// Combination of the VO_* flags. It is read at the start of each step, so changes take
        /// effect on the next verification.
        /// </summary>
        private short FVerificationOptions;

        /// <summary>
        /// Multicast delegate built by the OnCertIDs add and remove accessors. It is null when
        /// there are no handlers.
        /// </summary>
        TSBCertIDsEvent FOnCertIDs;
	    /// <summary>
	    /// Signing time found in FAttributes, or DateTime.FromOADate(0.0) when none was found.
	    /// </summary>
	    protected DateTime FSigningTime;

	    /// <summary>
	    /// Scans FAttributes for the signing-time attribute and converts its first value to
	    /// FSigningTime. Each match overwrites the previous one, so with several signers'
	    /// attributes the last match wins. An attribute with no values, or a value of any type
	    /// other than UTCTime or GeneralizedTime, leaves FSigningTime unchanged.
	    /// </summary>
	    private void ExtractValuesFromAttributes()
	    {
		    int Cnt = FAttributes.Count - 1;
        
		    for (int I = 0; I <= Cnt; I++)
		    {
			    if ((SBUtils.__Global.CompareContent(FAttributes[I], SBConstants.__Global.SB_OID_SIGNING_TIME)) && (FAttributes.get_Values(I).Count > 0))  
			    {
				    byte[] Value = new byte[0];
				    int ValType;
				    
					Value = FAttributes.get_Values(I)[0] as byte[];
					// UnformatAttributeValue returns the value's content and reports its ASN.1
					// type in ValType. The type chooses which time parser reads the bytes as text.
					Value = SBASN1Tree.__Global.UnformatAttributeValue(Value, out ValType);
				    if (ValType == ASN1_UTCTIME)
					    FSigningTime = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(Value), false);                                                               
				    else if (ValType == ASN1_GENERALIZEDTIME)
					    FSigningTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(Value));  
			    }
		    }
	    }
    
	    /// <summary>
	    /// Verifies one signer. It finds the certificate, checks that the signature and key
	    /// algorithms fit, and derives the digest that was signed. It then checks the signature
	    /// with the routine for that algorithm and, unless Countersign is set, goes on to
	    /// countersignatures and timestamps. Digest is the content digest computed by the caller.
	    /// Returns RESULT_SUCCESS or an error code; a failing countersignature turns success into
	    /// ERROR_INVALID_COUNTERSIGNATURE.
	    /// </summary>
	    protected int VerifySingle(TElPKCS7Signer Signer, TElPKCS7SignedData Data, byte[] Digest, TElASN1DataSource DataSource, bool Countersign = false)        
        {        
            int i;
            int Result;
            byte[] Hash = null;
            int SaltSize = 0, MGFAlgorithm = 0, MGFHashAlgorithm = 0, TrailerField = 0;

            // FindSignerCertificate searches the embedded certificates, then the storage, as
            // VerificationOptions allow. A null result ends the check with ERROR_NO_CERTIFICATE
            // before any algorithm is looked at.
            SBX509.TElX509Certificate Cert = FindSignerCertificate(Signer);
            // find signer certificate
            if (Cert == null)
            {
                return ERROR_NO_CERTIFICATE;           
            }

            // FAlgorithm briefly holds the signature algorithm code here. It is replaced by the
            // hash code before the actual verification.
            int SigAlg = SBUtils.__Global.GetSigAlgorithmByOID(Signer.DigestEncryptionAlgorithm);
            FAlgorithm = SigAlg;
            // The RSA PKCS#1 codes (0, 2, 3, 7..10) need a plain RSA key. DecryptRSAForSigner
            // fills Hash from the signature value, and that Hash is compared with the computed
            // digest further down; false gives ERROR_INVALID_SIGNATURE at once. An RSA code on a
            // DSA key matches nothing in the else branch and returns ERROR_UNSUPPORTED_ALGORITHM.
            if ((SigAlg == SIG_ALG_RSA ||
                SigAlg == SIG_ALG_MD5_RSA ||
                SigAlg == SIG_ALG_SHA1_RSA ||
                (SIG_ALG_SHA224_RSA <= SigAlg && SigAlg <= SIG_ALG_SHA512_RSA)) &&
                (Cert.PublicKeyAlgorithm == PK_ALG_RSA))
            {
                if (!DecryptRSAForSigner(Cert, Signer, ref Hash))
                    return ERROR_INVALID_SIGNATURE;
            }
            else
            {
                // The other signature algorithms are accepted only with a matching key: RSA-PSS
                // with an RSA or RSA-PSS key, DSA with a DSA key, ECDSA with an EC key. The actual
                // check for these happens after the digest is known.
                if ((SigAlg == SIG_ALG_RSAPSS &&
                    (Cert.PublicKeyAlgorithm == PK_ALG_RSA || Cert.PublicKeyAlgorithm == PK_ALG_RSAPSS)) ||
                    ((SigAlg == SIG_ALG_DSA ||
                      SigAlg == SIG_ALG_SHA1_DSA) &&
                    Cert.PublicKeyAlgorithm == PK_ALG_DSA) ||
                    (((SIG_ALG_ECDSA_FIRST <= SigAlg && SigAlg <= SIG_ALG_ECDSA_LAST) ||
                      (SIG_ALG_ECDSA_EXT_FIRST <= SigAlg && SigAlg <= SIG_ALG_ECDSA_EXT_LAST)) &&
                     Cert.PublicKeyAlgorithm == PK_ALG_EC))
                {
                    // okay
                }
                else
                    return ERROR_UNSUPPORTED_ALGORITHM;
            }


            // determine if hash algorithm is supported
            int HashAlg = SBUtils.__Global.GetHashAlgorithmByOID(Signer.DigestAlgorithm);

            // With VO_LIBERAL_ALGORITHMS, a digest OID that is not a known hash OID is looked up
            // as a general algorithm OID and mapped to its hash through
            // GetHashAlgorithmBySigAlgorithm. Without the flag, or if either lookup fails, HashAlg
            // stays ALGORITHM_UNKNOWN.
            if (HashAlg == ALGORITHM_UNKNOWN &&
                ((VerificationOptions & VO_LIBERAL_ALGORITHMS) == VO_LIBERAL_ALGORITHMS))
            {
                HashAlg = SBUtils.__Global.GetAlgorithmByOID(Signer.DigestAlgorithm, false);
                if (HashAlg != ALGORITHM_UNKNOWN)
                    HashAlg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(HashAlg);
            }
            
            
            // calc authenticated attrs (if any) digest if necessary
            byte[] tempDigest;
	        // When authenticated attributes exist, the signature covers their encoding, so the
	        // digest to check is the hash of AuthenticatedAttributesPlain. The content itself is
	        // then tied in through the message-digest attribute, checked by VerifyMessageDigests.
	        // Without attributes, a clone of the caller's digest is used.
	        if (Signer.AuthenticatedAttributes.Count > 0) 
            {   
                SBHashFunction.TElHashFunction fn;
                try
                {
                    // Any exception while creating the hash function for HashAlg is reported as
                    // ERROR_UNSUPPORTED_DIGEST_ALGORITHM.
                    fn = new SBHashFunction.TElHashFunction(HashAlg, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
                }
                catch
                {
                    return ERROR_UNSUPPORTED_DIGEST_ALGORITHM;
                }
                try 
                {
                    fn.Update(Signer.AuthenticatedAttributesPlain, 0, Signer.AuthenticatedAttributesPlain==null?0:Signer.AuthenticatedAttributesPlain.Length);
                    tempDigest = fn.Finish();
                }
                finally
                {
                    // FreeAndNil takes a ref object, so the reference goes through an object
                    // temporary and the nulled value is cast back. The same pattern frees objects
                    // throughout this class.
                    object fn_tmp = fn;
                    SBUtils.__Global.FreeAndNil(ref fn_tmp);
                    fn = fn_tmp as SBHashFunction.TElHashFunction;        
                }
            }
            else 
            {     
                tempDigest = SBUtils.__Global.CloneBuffer(Digest);
            }

            Digest = tempDigest;
            
            // now do the actual verification
            FAlgorithm = HashAlg;
            // From here FAlgorithm holds the digest algorithm exposed by HashAlgorithm. VerifyDSA
            // and VerifyECDSA get the digest and check it against the signer's signature value
            // themselves.
            if (SigAlg == SIG_ALG_DSA || SigAlg == SIG_ALG_SHA1_DSA)
            {
	            if (VerifyDSA(Cert, Signer, Digest))
		            Result = RESULT_SUCCESS;
	            else
		            Result = ERROR_INVALID_SIGNATURE;
            }
            else if (SigAlg == SIG_ALG_RSA ||
                     SigAlg == SIG_ALG_MD5_RSA ||
                     SigAlg == SIG_ALG_SHA1_RSA ||
                     (SIG_ALG_SHA224_RSA <= SigAlg && SigAlg <= SIG_ALG_SHA512_RSA))
            {
	            // For RSA PKCS#1 the check is a byte comparison of the digest computed above with
	            // the one taken from the signature. A mismatch gives ERROR_INVALID_DIGEST rather
	            // than ERROR_INVALID_SIGNATURE.
	            if (SBUtils.__Global.CompareContent(Digest, Hash))
		            Result = RESULT_SUCCESS;
	            else
		            Result = ERROR_INVALID_DIGEST;
            }
            else if (SigAlg == SIG_ALG_RSAPSS)
            {
	            // ReadPSSParams parses the algorithm parameters and overwrites FAlgorithm with the
	            // hash named there, along with the salt size, MGF and trailer values. Unreadable
	            // parameters reset FAlgorithm and fail as unsupported.
	            FUsePSS = true;

	            TElRSAKeyMaterial.MetaClass mi = TElRSAKeyMaterial.MetaClass.Instance;

	            if (!mi.ReadPSSParams(Signer.DigestEncryptionAlgorithmParams, 0, Signer.DigestEncryptionAlgorithmParams == null ? 0 : Signer.DigestEncryptionAlgorithmParams.Length,
                    ref FAlgorithm, ref SaltSize, ref MGFAlgorithm, ref MGFHashAlgorithm, ref TrailerField))
	            {
		            FAlgorithm = ALGORITHM_UNKNOWN;
		            return ERROR_UNSUPPORTED_ALGORITHM;
	            }

	            // Before the PSS check the digest is hashed once more with HashAlg. A null or
	            // empty result is treated as an unsupported algorithm.
	            Digest = CalculateDigest(Digest, 0, Digest == null ? 0 : Digest.Length, HashAlg, null, null, false);
	            if (Digest == null || Digest.Length == 0)
	            {
		            FAlgorithm = ALGORITHM_UNKNOWN;
		            return ERROR_UNSUPPORTED_ALGORITHM;
	            }

	            // Of the parsed PSS values, only the hash from the parameters (FAlgorithm) and the
	            // salt size go to VerifyRSAPSS.
	            if (VerifyRSAPSS(Cert, Signer, Digest, FAlgorithm, SaltSize))
		            Result = RESULT_SUCCESS;
	            else
		            Result = ERROR_INVALID_DIGEST;
            }
            else if ((SIG_ALG_ECDSA_FIRST <= SigAlg && SigAlg <= SIG_ALG_ECDSA_LAST) ||
                     (SIG_ALG_ECDSA_EXT_FIRST <= SigAlg && SigAlg <= SIG_ALG_ECDSA_EXT_LAST))
            {
	            if (VerifyECDSA(Cert, Signer, Digest))
		            Result = RESULT_SUCCESS;
	            else
		            Result = ERROR_INVALID_SIGNATURE;
            }
            else
	            Result = ERROR_UNSUPPORTED_ALGORITHM;
      
            // Countersignature checks call this method recursively with Countersign set and stop
            // here. Their own countersignatures and timestamps are therefore not examined.
            if (Countersign)
            {
                return Result;
            }

            // Countersignatures are looked at only when the main signature verified and
            // FVerifyCountersignatures is set. Each value of each counter-signature attribute is
            // parsed into a TElPKCS7Signer. A malformed value stops parsing of that attribute's
            // remaining values and sets ERROR_INVALID_COUNTERSIGNATURE. Other attributes and the
            // counter-signers already parsed are still processed below.
            if (Result == RESULT_SUCCESS && FVerifyCountersignatures)
            {
                ArrayList CSSigners = new ArrayList();

                for (i = 0; i <= Signer.UnauthenticatedAttributes.Count-1; i++)
                {
                    if (SBUtils.__Global.CompareContent(Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_COUNTER_SIGNATURE))
                    {
                        for (int j = 0; j <= Signer.UnauthenticatedAttributes.get_Values(i).Count-1; j++)
                        {
                            byte[] Value = Signer.UnauthenticatedAttributes.get_Values(i)[j] as byte[];
                            SBASN1Tree.TElASN1ConstrainedTag SigValue = new SBASN1Tree.TElASN1ConstrainedTag();

                            // SigValue is freed in the finally block, including when break leaves
                            // the value loop.
                            try                                
                            {
                                if (!SigValue.LoadFromBuffer(Value))                                    
                                {
                                    Result = ERROR_INVALID_COUNTERSIGNATURE;
                                    break;
                                }
                                // A valid value decodes to exactly one SEQUENCE element, which
                                // ProcessSignerInfo then reads as a SignerInfo.
                                if (SigValue.Count != 1 || !SigValue.GetField(0).CheckType(ASN1_SEQUENCE_TAG, true))
                                {
                                    Result = ERROR_INVALID_COUNTERSIGNATURE;
                                    break;
                                }

                                TElPKCS7Signer CSSigner = new TElPKCS7Signer();
                                // A SignerInfo rejected by ProcessSignerInfo is freed here,
                                // because it never reaches CSSigners.
                                if (SBPKCS7.__Global.ProcessSignerInfo(SigValue.GetField(0), CSSigner) != RESULT_SUCCESS)
                                {
                                    Result = ERROR_INVALID_COUNTERSIGNATURE;
                                    object CSSigner_tmp = CSSigner;
                                    SBUtils.__Global.FreeAndNil(ref CSSigner_tmp);
                                    CSSigner = CSSigner_tmp as SBPKCS7.TElPKCS7Signer;                        
                                    break;
                                }

                                CSSigners.Add(CSSigner);                                           

                                // extract CS cert id                                                                            
                                TElPKCS7FakedIssuer CSCertID = new TElPKCS7FakedIssuer();                
                                // The countersigner's serial and each issuer name entry (OID,
                                // value, tag and group) are copied into a new TElPKCS7FakedIssuer
                                // stored in FCSCertIDs.
                                CSCertID.SerialNumber = CSSigner.Issuer.SerialNumber;
                                CSCertID.Issuer.Count = CSSigner.Issuer.Issuer.Count;
                                for (int k = 0; k <= CSCertID.Issuer.Count-1; k++)
                                {
                                    CSCertID.Issuer.set_OIDs(k, CSSigner.Issuer.Issuer.get_OIDs(k));
                                    CSCertID.Issuer[k] = CSSigner.Issuer.Issuer[k];
                                    CSCertID.Issuer.set_Tags(k, CSSigner.Issuer.Issuer.get_Tags(k));
                                    CSCertID.Issuer.set_Groups(k, CSSigner.Issuer.Issuer.get_Groups(k));
                                }
                                FCSCertIDs.Add(CSCertID);                
                                
                                // The countersigner's authenticated and unauthenticated attributes
                                // are merged into one collection, kept at the same index as its
                                // cert ID.
                                TElPKCS7Attributes attr = new TElPKCS7Attributes();
                                CSSigner.AuthenticatedAttributes.Copy(attr);
                                CSSigner.UnauthenticatedAttributes.Copy(attr);
                                FCSAttributes.Add(attr);
                            }
                            finally
                            {
                                object SigValue_tmp = SigValue;
                                SBUtils.__Global.FreeAndNil(ref SigValue_tmp);
                                SigValue = SigValue_tmp as SBASN1Tree.TElASN1ConstrainedTag;                        
                            }
                        }
                    }
                }

                // The results array is sized to the counter-signers parsed for this signer. Index
                // i here matches CSSigners[i].
                SBUtils.__Global.SetLength(ref FCSVerificationResults, CSSigners.Count);
                for (i = 0; i <= CSSigners.Count-1; i++)
                {
                    int CSResult = 0;
                    TElPKCS7Signer CSSigner = CSSigners[i] as TElPKCS7Signer;

                    // verifying CS signer info
                    // 1. Calculate digest of the signature value
                    byte[] CSDigest = Signer.EncryptedDigest;
                    // A countersignature signs the main signature value. CSDigest is the hash of
                    // the signer's EncryptedDigest bytes under the countersigner's digest
                    // algorithm, and an empty result counts as an unsupported algorithm.
                    HashAlg = SBUtils.__Global.GetHashAlgorithmByOID(CSSigner.DigestAlgorithm);
                    CSDigest = CalculateDigest(CSDigest, 0, CSDigest == null ? 0 : CSDigest.Length, HashAlg, null, null, false);
                    
                    if (CSDigest == null || CSDigest.Length == 0)
                    {
                        CSResult = ERROR_UNSUPPORTED_ALGORITHM;
                    }

                    // 2. Verify related signature
                  
                    if (CSResult == 0)
                    {
                        // The recursive call finds the countersigner's certificate and checks its
                        // signature over CSDigest, or over the hash of its authenticated
                        // attributes when it has any. It also overwrites FAlgorithm with the
                        // countersigner's hash.
                        CSResult = VerifySingle(CSSigner, null, CSDigest, null, true);
                    }

                    // A failure is recorded per counter-signer and turns an overall success into
                    // ERROR_INVALID_COUNTERSIGNATURE. An error code already in Result is kept.
                    if (CSResult != 0)
                    {
                        FCSVerificationResults[i] = CSResult;
                        if (Result == RESULT_SUCCESS)
                        {
                            Result = ERROR_INVALID_COUNTERSIGNATURE;
                        }
                    }
                    else
                    {
                        // 3. Verify message digest
                        if (CSSigner.AuthenticatedAttributes.Count > 0)
                        {
                            // With authenticated attributes, the countersigner must also carry a
                            // message-digest attribute equal to CSDigest. Without one, or on a
                            // mismatch, the result stays ERROR_INVALID_DIGEST. Only the first such
                            // attribute is checked, and one with no values is compared as an empty
                            // buffer. A countersigner without authenticated attributes keeps
                            // CSResult 0.
                            CSResult = ERROR_INVALID_DIGEST;
                            for (int Attr = 0; Attr <= CSSigner.AuthenticatedAttributes.Count-1; Attr++)
                            {
                                if (SBUtils.__Global.CompareContent(CSSigner.AuthenticatedAttributes[Attr], SBConstants.__Global.SB_OID_MESSAGE_DIGEST))
                                {
                                    if (CSSigner.AuthenticatedAttributes.get_Values(Attr).Count > 0)
                                    {
                                        // Hash is reused here for the attribute's digest. Its RSA
                                        // value is no longer needed at this point.
                                        Hash = SBASN1Tree.__Global.UnformatAttributeValue(CSSigner.AuthenticatedAttributes.get_Values(Attr)[0] as byte[], out int ValType);
                                    }
                                    else
                                        Hash = SBUtils.__Global.EmptyBuffer;

                                    if (SBUtils.__Global.CompareContent(Hash, CSDigest))
                                        CSResult = 0;
                                    break;
                                }
                            }
                        }

                        FCSVerificationResults[i] = CSResult;
                        if ((CSResult != 0) && (Result == RESULT_SUCCESS))
                        {
                            Result = ERROR_INVALID_COUNTERSIGNATURE;
                        }
                    }
                }
            }

            // Timestamp tokens are checked only when everything before passed and
            // VO_VERIFY_TIMESTAMPS is set. Their result becomes the method's result.
            if (Result == RESULT_SUCCESS && ((VerificationOptions & VO_VERIFY_TIMESTAMPS) == VO_VERIFY_TIMESTAMPS))
            {
                Result = VerifyTimestamps(Signer);
            }

            return Result;
        }
         
         /// <summary>
         /// Checks the content against each signer's message-digest attribute when
         /// VO_VERIFY_MESSAGE_DIGESTS is set, and otherwise returns success at once. Signers
         /// without authenticated attributes are skipped. The first mismatch returns
         /// ERROR_INVALID_DIGEST. A signer with attributes but no message-digest attribute gives
         /// ERROR_DIGEST_NOT_FOUND, and any exception gives ERROR_UNSUPPORTED_ALGORITHM.
         /// </summary>
         protected int VerifyMessageDigests(TElPKCS7Message Msg, Stream Stream, long Offset, long Count)
         {
             int i = RESULT_SUCCESS;               
             if ((FVerificationOptions & VO_VERIFY_MESSAGE_DIGESTS) != VO_VERIFY_MESSAGE_DIGESTS)
                 return i;
             
             // Count 0 means "to the end of the stream". For example, a 1000-byte stream with
             // Offset 200 gives Count 800.
             if (Count == 0)
                 Count = Stream.Length - Offset;

             byte[] Digest = null;
             TElHashFunction Hash;
             byte[] AttrDigest;
             int j, k, HashAlg;
             bool Found;
             for (j = 0; j <= Msg.SignedData.SignerCount - 1; j++)
             {
                 if (Msg.SignedData[j].AuthenticatedAttributes.Count == 0)
                     continue;
				
                 Found = false;
                 try                  
                 {                
                    // calculate digest 
                        Stream.Position = Offset;
                        // The stream was rewound to Offset just above for each signer, since the
                        // previous pass consumed the range. With InputIsDigest the range is read
                        // verbatim as the digest, so Count must fit in an int. Otherwise it is
                        // hashed with the signer's digest algorithm.
                        if (FInputIsDigest)
                        {
                            SBUtils.__Global.SetLength(ref Digest, (int)(Count));
                            Stream.Read(Digest, 0, Digest == null ? 0 : Digest.Length);
                        }
                        else
                        {
                            // GetAlgorithmByOID maps the signer's digest OID to a code. An
                            // unusable code makes the TElHashFunction constructor's failure land
                            // in the catch below.
                            HashAlg = SBUtils.__Global.GetAlgorithmByOID(Msg.SignedData[j].DigestAlgorithm, false);
                            
                            Hash = new TElHashFunction(HashAlg, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
                            try
                            {
                                Hash.UpdateStream(Stream, Count);
                                Digest = Hash.Finish();                            
                            }
                            finally
                            {
                                object Hash_tmp = Hash;
                                SBUtils.__Global.FreeAndNil(ref Hash_tmp);
                                Hash = Hash_tmp as TElHashFunction;                        
                            }
                        }
                        
                        for (k = 0; k <= Msg.SignedData[j].AuthenticatedAttributes.Count - 1; k++)
                        {
                            if (SBUtils.__Global.CompareContent(Msg.SignedData[j].AuthenticatedAttributes[k], SBConstants.__Global.SB_OID_MESSAGE_DIGEST))
                            {
                                Found = true;
                                AttrDigest = Msg.SignedData[j].AuthenticatedAttributes.get_Values(k)[0] as byte[];
                                // The stored value must be OCTET STRING tag 4, a one-byte length
                                // equal to the digest size, then the digest. A 32-byte digest must
                                // therefore appear as 34 bytes starting 04 20. Because only one
                                // length byte is compared, this form matches digests shorter than
                                // 128 bytes.
                                if ((AttrDigest == null ? 0 : AttrDigest.Length) == (Digest == null ? 0 : Digest.Length) + 2 && AttrDigest[0] == 4 &&
                                    AttrDigest[1] == (Digest == null ? 0 : Digest.Length) &&
                                    SBUtils.__Global.CompareMem(AttrDigest, 2, Digest, 0, Digest == null ? 0 : Digest.Length))
                                    i = RESULT_SUCCESS;
                                else
                                {
                                    i = ERROR_INVALID_DIGEST;
                                    return i;
                                }
                            }
                        }                    

                    // A signer with authenticated attributes but no message-digest attribute stops
                    // the loop. Later signers are not checked.
                    if (!Found)
                    {
                        i = ERROR_DIGEST_NOT_FOUND;
                        break;
                    }
                }
                catch
                {
                    // Any exception here, such as an unknown digest OID, counts as an unsupported
                    // algorithm and ends the whole check at once.
                    i = ERROR_UNSUPPORTED_ALGORITHM;
                    return i;
                }
             }

             return i;
         }
                    
         /// <summary>
         /// For each timestamp-token attribute among the signer's unauthenticated attributes,
         /// parses the first value as a time-stamp token. It then checks that the token's message
         /// imprint is the hash of the signer's EncryptedDigest under the imprint's hash algorithm.
         /// Every token is appended to FTimestamps whether or not it passes. Returns the first
         /// error met, or RESULT_SUCCESS when all tokens pass or there are none.
         /// </summary>
         protected int VerifyTimestamps(TElPKCS7Signer Signer)
         {
             byte[] Value, HashValue, TSHashValue;
             byte[] MessageImprint = null;
             byte[] HashOID = null;
             byte[] AlgParams = null;
             int Result = RESULT_SUCCESS;
             
             SBUtils.__Global.SetLength(ref MessageImprint, 0);             

             for (int i = 0; i <= Signer.UnauthenticatedAttributes.Count-1; i++)
             {
                 if (!SBUtils.__Global.CompareContent(Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_TIMESTAMP_TOKEN) || Signer.UnauthenticatedAttributes.get_Values(i).Count <= 0)
                     continue;
				
                 Value = Signer.UnauthenticatedAttributes.get_Values(i)[0] as byte[];

                 SBTSPClient.TElClientTSPInfo TSP = new SBTSPClient.TElClientTSPInfo();
                 int err = TSP.ParseCMS(Value);    
                 // A token that fails with the invalid-content-type result is retried. If it
                 // decodes as one SEQUENCE holding two SEQUENCEs, the second inner SEQUENCE is
                 // re-encoded on its own and parsed again.
                 if (err != 0 && TSP.LastValidationResult == TSP_VR_INVALID_CONTENT_TYPE)
                // no content type - try the alternative encoding
                 {                        
                     TElASN1ConstrainedTag TSToken = new TElASN1ConstrainedTag();
                     try
                     {
                         if (TSToken.LoadFromBuffer(Value))
                         {
                             if (TSToken.Count == 1 && TSToken.GetField(0).CheckType(ASN1_SEQUENCE_TAG, true))
                             {
                                 TElASN1ConstrainedTag SigValue = TSToken.GetField(0) as TElASN1ConstrainedTag;
                                 if (SigValue.Count == 2 &&
                                     SigValue.GetField(0).CheckType(ASN1_SEQUENCE_TAG, true) &&
                                     SigValue.GetField(1).CheckType(ASN1_SEQUENCE_TAG, true))
                                 {
                                     int Index = 0;
                                     SigValue.GetField(1).SaveToBuffer(ref Value, 0, ref Index);
                                     SBUtils.__Global.SetLength(ref Value, Index);
                                     SigValue.GetField(1).SaveToBuffer(ref Value, 0, ref Index);
                                     SBUtils.__Global.SetLength(ref Value, Index);

                                     err = TSP.ParseCMS(Value);
                                 }
                             }
                         }
                     }
                     finally
                     {
                         object TSToken_tmp = TSToken;
                         SBUtils.__Global.FreeAndNil(ref TSToken_tmp);
                         TSToken = TSToken_tmp as SBASN1Tree.TElASN1ConstrainedTag;                        
                     }
                 }
                 // check the message imprint
                 if (err == RESULT_SUCCESS)
                 {                
                    // The message imprint must decode as one SEQUENCE of an AlgorithmIdentifier
                    // SEQUENCE and an OCTET STRING holding the hash. Any other shape gives
                    // ERROR_BAD_TIMESTAMP.
                    TElASN1ConstrainedTag TSToken = new TElASN1ConstrainedTag();
                    try
                    {
                        MessageImprint = TSP.MessageImprint;
                        if (TSToken.LoadFromBuffer(MessageImprint))
                        {
                            if (TSToken.Count == 1 && TSToken.GetField(0).CheckType(ASN1_SEQUENCE_TAG, true))
                            {
                                TElASN1ConstrainedTag TSTTag = TSToken.GetField(0) as TElASN1ConstrainedTag;
                                if (TSTTag.Count == 2 && TSTTag.GetField(0).CheckType(ASN1_SEQUENCE_TAG, true) && TSTTag.GetField(1).CheckType(ASN1_OCTETSTRING_TAG, false))
                                {
                                    // If the algorithm identifier cannot be processed, its error
                                    // code becomes err unchanged.
                                    err = SBPKCS7.__Global.ProcessAlgorithmIdentifier(TSTTag.GetField(0), ref HashOID, ref AlgParams, false);
                                    if (err == RESULT_SUCCESS)
                                    {									
                                        TElHashFunction hs = new TElHashFunction(HashOID, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
                                        try
                                        {
                                            // The imprint covers the signer's signature value, so
                                            // EncryptedDigest is hashed here with the imprint's
                                            // algorithm.
                                            HashValue = SBUtils.__Global.CloneBuffer(Signer.EncryptedDigest);
                                            hs.Update(HashValue, 0, HashValue == null ? 0 : HashValue.Length);
                                            HashValue = hs.Finish();
                                        }
                                        finally
                                        {
                                            object hs_tmp = hs;
                                            SBUtils.__Global.FreeAndNil(ref hs_tmp);
                                            hs = hs_tmp as TElHashFunction;        
                                        }
                                        
                                        // The token's hash must match in both length and content.
                                        // Otherwise the token counts as ERROR_BAD_TIMESTAMP.
                                        TSHashValue = (TSTTag.GetField(1) as TElASN1SimpleTag).Content;
                                        if ((TSHashValue == null ? 0 : TSHashValue.Length) == (HashValue == null ? 0 : HashValue.Length)
                                            && SBUtils.__Global.CompareContent(TSHashValue, HashValue))
                                            err = 0;
                                        else
                                            err = ERROR_BAD_TIMESTAMP;
                                    }
                                }
                                else
                                    err = ERROR_BAD_TIMESTAMP;
                            }
                            else
                                err = ERROR_BAD_TIMESTAMP;
                        }
                        else
                            err = ERROR_BAD_TIMESTAMP;
                    }
                    finally
                    {
                        object TSToken_tmp = TSToken;
                        SBUtils.__Global.FreeAndNil(ref TSToken_tmp);
                        TSToken = TSToken_tmp as SBASN1Tree.TElASN1ConstrainedTag;                        
                    }
                 }

                 // Only the first failing token sets Result. Later tokens are still parsed and
                 // stored.
                 if (Result == RESULT_SUCCESS && err != RESULT_SUCCESS)
                     Result = err;

                 // The token object is kept even on failure so get_Timestamps can expose it.
                 // ClearTimestamps disposes it later.
                 FTimestamps.Add(TSP);
             }
             return Result;
         }
         
         /// <summary>
         /// Empties the signer ID, countersigner ID and countersignature attribute lists.
         /// FCSVerificationResults and FTimestamps are reset separately in Reset.
         /// </summary>
         protected void ClearCertIDs()
         {
             FCertIDs.Clear();
             FCSCertIDs.Clear();
	         FCSAttributes.Clear();
         }

         /// <summary>
         /// Takes the recipients in order and considers only the first certificate in FCertStorage
         /// matching each recipient's issuer and serial. The search ends at the first recipient
         /// whose match has a private key. DecryptKey then fills Key using that certificate and
         /// recipient. Returns ERROR_NO_CERTIFICATE when the final match has no private key or none
         /// matched, ERROR_KEY_DECRYPTION_FAILED when DecryptKey fails, else 0. InternalVerify
         /// checks that FCertStorage is non-null and non-empty before calling.
         /// </summary>
         protected int ExtractMACKey( TElPKCS7AuthenticatedData AuthData, ref byte[] Key)
         {
             int i, j;
             
             SBX509.TElX509Certificate Cert = null;
             TElPKCS7Recipient Recipient = null;

             bool Found = false;

             for (i = 0; i <= AuthData.RecipientCount - 1; i++)
             {
                 for (j = 0; j <= FCertStorage.Count - 1; j++)
                 {                
                    if (__Global.CertCorrespondsToIssuer(FCertStorage[j], AuthData[i].Issuer))                    
                    {                       
                       Cert = FCertStorage[j];
                       
                       Recipient = AuthData[i];

                       Found = true;
                       break;
                    }
                 }

                 // A match without a private key does not end the search, so the next recipient is
                 // tried.
                 if (Found && Cert.PrivateKeyExists)
                 {
                     break;
                 }
             }

             if (Found == false || !Cert.PrivateKeyExists )
             {
                 return ERROR_NO_CERTIFICATE;
             }
              
             if (!DecryptKey(Cert, Recipient, ref Key))
             {
                 return ERROR_KEY_DECRYPTION_FAILED;
             }    
             
             return 0;            
         }
        
	    /// <summary>
	    /// The list owns the TElClientTSPInfo objects created in VerifyTimestamps. Each disposable
	    /// entry is disposed before the list is emptied.
	    /// </summary>
	    protected void ClearTimestamps()
	    {
		    for (int I = 0; I <= FTimestamps.Count-1; I++)
		    {
                if (FTimestamps[I] is System.IDisposable)
			        (FTimestamps[I] as System.IDisposable).Dispose();
		    }
		    FTimestamps.Clear();
	    }
    
	    /// <summary>
	    /// Only stores the reference. The verifier does not free the storage.
	    /// </summary>
	    protected void SetCertStorage(TElCustomCertStorage Value)
	    {
		    FCertStorage = Value;
	    }

	    protected int GetCertIDCount()
	    {
		    return FCertIDs.Count;
	    }

        protected int GetCountersignatureCertIDCount()
        {
            return FCSCertIDs.Count;
        }

	    protected TElClientTSPInfo GetTimestamp(int Index)
	    {
		    return FTimestamps[Index] as TElClientTSPInfo;
	    }
	
	    protected int GetTimestampCount()
	    {
		    return FTimestamps.Count;
	    }        

        /// <summary>
        /// Returns null for an index outside FCertIDs instead of throwing. The CertIDs indexer
        /// relies on this.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public 
		    TElPKCS7Issuer GetCertIDs(int Index)
        {
            if ((Index >= 0) && (Index < FCertIDs.Count)) return FCertIDs[Index] as TElPKCS7Issuer; else return null;
        }
        
        /// <summary>
        /// Returns null for an index outside FCSCertIDs.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public 
		    TElPKCS7Issuer GetCountersignatureCertIDs(int Index)
        {
            if ((Index >= 0) && (Index < FCSCertIDs.Count)) return FCSCertIDs[Index] as TElPKCS7Issuer; else return null;
        }

        /// <summary>
        /// Returns ERROR_VERIFICATION_FAILED (8214) for an index outside the stored results,
        /// including when no countersignatures were checked.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public 
		    int GetCountersignatureVerificationResults(int Index)
        {
            if ((Index >= 0) && (Index < (FCSVerificationResults == null ? 0 : FCSVerificationResults.Length))) return FCSVerificationResults[Index]; else return ERROR_VERIFICATION_FAILED;
        }

        /// <summary>
        /// Returns null for an index outside FCSAttributes.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public 
		    TElPKCS7Attributes GetCountersignatureAttributes(int Index)
        {
            if ((Index >= 0) && (Index < FCSAttributes.Count)) return FCSAttributes[Index] as TElPKCS7Attributes; else return null;
        }
                                      
        /// <summary>
        /// Frees the owned collections once, with FDisposed guarding repeat calls. base.Dispose
        /// runs in finally even if freeing throws. FCertStorage is not freed here.
        /// </summary>
        protected override void Dispose(bool Disposing)  
        {              
            if (!FDisposed)            
            {
                try
                {
                    if (Disposing)                
                    {
                        object FCertificates_tmp = FCertificates;
                        SBUtils.__Global.FreeAndNil(ref FCertificates_tmp);
                        FCertificates = FCertificates_tmp as SBCustomCertStorage.TElMemoryCertStorage;                        

                        object FAttributes_tmp = FAttributes;
                        SBUtils.__Global.FreeAndNil(ref FAttributes_tmp);
                        FAttributes = FAttributes_tmp as SBPKCS7Utils.TElPKCS7Attributes;                        

                        // The ID lists are emptied before the lists themselves are freed.
                        ClearCertIDs();               

                        object FCertIDs_tmp = FCertIDs;
                        SBUtils.__Global.FreeAndNil(ref FCertIDs_tmp);
                        FCertIDs = FCertIDs_tmp as SBUtils.ArrayList;                        

                        object FCSCertIDs_tmp = FCSCertIDs;
                        SBUtils.__Global.FreeAndNil(ref FCSCertIDs_tmp);
                        FCSCertIDs = FCSCertIDs_tmp as SBUtils.ArrayList;                        

                        object FCSAttributes_tmp = FCSAttributes;
                        SBUtils.__Global.FreeAndNil(ref FCSAttributes_tmp);
                        FCSAttributes = FCSAttributes_tmp as SBUtils.ArrayList;                        

                        // ClearTimestamps runs before FTimestamps is freed so the stored timestamp
                        // objects are disposed.
                        ClearTimestamps();

                        object FTimestamps_tmp = FTimestamps;
                        SBUtils.__Global.FreeAndNil(ref FTimestamps_tmp);
                        FTimestamps = FTimestamps_tmp as SBUtils.ArrayList;            
                    }                    

                    FDisposed = true;            
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        /// <summary>
        /// Rebuilds FCertIDs with one issuer/serial copy per recipient (AuthData true) or per
        /// signer, in message order, so index i matches signer or recipient i. It then raises
        /// OnCertIDs with the list. Each name entry is copied with its OID, value, tag and group.
        /// </summary>
        protected void ExtractCertificateIDs(TElPKCS7Message Msg, bool AuthData = false)
        {
            ClearCertIDs();

            TElPKCS7FakedIssuer CertID;
            int j;
            if (AuthData)
            {
                for (int i = 0; i <= Msg.AuthenticatedData.RecipientCount-1; i++)
                {
                    CertID = new TElPKCS7FakedIssuer();		            
                    CertID.SerialNumber = Msg.AuthenticatedData[i].Issuer.SerialNumber;
                    CertID.Issuer.Count = Msg.AuthenticatedData[i].Issuer.Issuer.Count;
                    for (j = 0; j <= CertID.Issuer.Count-1; j++)
                    {
                        CertID.Issuer.set_OIDs(j, Msg.AuthenticatedData[i].Issuer.Issuer.get_OIDs(j));
                        CertID.Issuer[j] = Msg.AuthenticatedData[i].Issuer.Issuer[j];
                        CertID.Issuer.set_Tags(j, Msg.AuthenticatedData[i].Issuer.Issuer.get_Tags(j));
                        CertID.Issuer.set_Groups(j, Msg.AuthenticatedData[i].Issuer.Issuer.get_Groups(j));
                    }
                    FCertIDs.Add(CertID);
                }
            }
            else
            {
	            for (int i = 0; i <= Msg.SignedData.SignerCount-1; i++)
	            {
                    CertID = new TElPKCS7FakedIssuer();		            
                    CertID.SerialNumber = Msg.SignedData[i].Issuer.SerialNumber;
		            CertID.Issuer.Count = Msg.SignedData[i].Issuer.Issuer.Count;
                    for (j = 0; j <= CertID.Issuer.Count-1; j++)
                    {
                        CertID.Issuer.set_OIDs(j, Msg.SignedData[i].Issuer.Issuer.get_OIDs(j));
                        CertID.Issuer[j] = Msg.SignedData[i].Issuer.Issuer[j];
                        CertID.Issuer.set_Tags(j, Msg.SignedData[i].Issuer.Issuer.get_Tags(j));
                        CertID.Issuer.set_Groups(j, Msg.SignedData[i].Issuer.Issuer.get_Groups(j));
                    }
                    FCertIDs.Add(CertID);
	            }
            }

            // Handlers are called synchronously and see the list before any certificate lookup.
            if (FOnCertIDs != null)
                FOnCertIDs(this, FCertIDs);
        }

        /// <summary>
        /// Clears per-run state before each verification: IDs, algorithm codes, attributes,
        /// embedded certificates, timestamps, countersignature results and signing time. FUsePSS,
        /// FSignatureType and FErrorInfo are not touched; the public Verify methods reset
        /// FErrorInfo themselves.
        /// </summary>
        protected void Reset()
        {
            ClearCertIDs();
            
            FAlgorithm = ALGORITHM_UNKNOWN;
            FMacAlgorithm = ALGORITHM_UNKNOWN;
                        
            FAttributes.Count = 0;
            // Removes index 0 until the collection is empty, which leaves the storage object
            // itself in place.
            while (FCertificates.Count > 0)
            {
                FCertificates.Remove(0);                
            }

            ClearTimestamps();
            SBUtils.__Global.SetLength(ref FCSVerificationResults, 0);

	        // The OLE Automation zero value is the "no signing time" marker.
	        // ExtractValuesFromAttributes replaces it only when it finds a signing-time attribute.
	        FSigningTime = DateTime.FromOADate(0.0);
        }

        /// <summary>
        /// Verifies every signer against a precomputed content digest, where Hashes[i] must belong
        /// to signer i. Zero signers gives ERROR_INVALID_FORMAT, and a count mismatch gives
        /// ERROR_DIGEST_COUNT_MISMATCH before any signer is checked. The loop stops at the first
        /// failure. For example, with three signers of which the second fails, attributes of the
        /// first two are copied into FAttributes and the second signer's code is returned.
        /// </summary>
        protected int VerifyAllSignatures(TElPKCS7SignedData Data, ArrayList Hashes)
        {            
            int i, Result;
            byte[] Hash;

            if (Data.SignerCount == 0)
            {
                Result = ERROR_INVALID_FORMAT;
                return Result;
            }

            if (Hashes.Count != Data.SignerCount)
            {
                Result = ERROR_DIGEST_COUNT_MISMATCH;
                return Result;
            }

            Result = RESULT_SUCCESS;

            for (i = 0; i <= Data.SignerCount - 1; i++)
            {
                // Attributes are copied before verifying, so FAttributes also holds those of the
                // signer that failed.
                Data[i].AuthenticatedAttributes.Copy(this.FAttributes);
                Data[i].UnauthenticatedAttributes.Copy(this.FAttributes);

                Hash = Hashes[i] as byte[];
                Result = VerifySingle(Data[i], Data, Hash, null);
                if (Result != RESULT_SUCCESS)
                {
                    break;
                }
            }

            return Result;
         }
        
        /// <summary>
        /// Same loop as VerifyAllSignatures but without precomputed hashes. Every signer gets
        /// EmptyBuffer as its digest, so signers with authenticated attributes are checked against
        /// the hash of those attributes and others against an empty digest.
        /// </summary>
        protected int VerifyAllSignatures2(TElPKCS7Message Msg, TElASN1DataSource DataSource)
        {
            int Result;

            if (Msg.SignedData.SignerCount == 0)
            {
                Result = ERROR_INVALID_FORMAT;
                return Result;
            }

            Result = RESULT_SUCCESS;

            for (int i = 0; i <= Msg.SignedData.SignerCount - 1; i++)
            {
                Msg.SignedData[i].AuthenticatedAttributes.Copy(this.FAttributes);
                Msg.SignedData[i].UnauthenticatedAttributes.Copy(this.FAttributes);

                Result = VerifySingle(Msg.SignedData[i], Msg.SignedData, SBUtils.__Global.EmptyBuffer, DataSource);
                if (Result != RESULT_SUCCESS)
                {
                    break;
                }
            }

            return Result;
        }
             
        /// <summary>
        /// Looks for a certificate whose issuer and serial match the signer. It searches the
        /// embedded certificates first when VO_USE_EMBEDDED_CERTS is set, then the storage when
        /// VO_USE_CERT_STORAGE is set. Returns the first match, or null.
        /// </summary>
        protected SBX509.TElX509Certificate FindSignerCertificate(TElPKCS7Signer Signer)
        {
            int i;
            bool Found = false;
    
            SBX509.TElX509Certificate Result = null;
    
            if ((VO_USE_EMBEDDED_CERTS &
                FVerificationOptions) ==
                VO_USE_EMBEDDED_CERTS)                    
            {
                for (i = 0; i <= FCertificates.Count - 1; i++)
                {
                    if (__Global.CertCorrespondsToIssuer(FCertificates[i], Signer.Issuer))                                                              
    		        {
    			        Result = FCertificates[i];		                                                
    			        Found = true;
    			        break;
    		        }
                }
            }
        
            // The storage is searched only when no embedded certificate matched. A null storage
            // yields null.
            if (!Found && (VO_USE_CERT_STORAGE & FVerificationOptions) == VO_USE_CERT_STORAGE)                                
            {
	            if (FCertStorage == null)                
		            return Result;
                    
	            for (i = 0; i <= FCertStorage.Count - 1; i++)
	            {
                    if (__Global.CertCorrespondsToIssuer(FCertStorage[i], Signer.Issuer))	            	                
		            {
			            Result = FCertStorage[i];		                    
			            break;
		            }
	            }
            }

            return Result;
        }

	    /// <summary>
	    /// Core of every Verify and VerifyDetached overload. Source is the detached content and is
	    /// null for enveloping messages. Signature holds the message, and Output receives the
	    /// embedded content when Source is null. SourceCount is the detached content length, where
	    /// 0 with InputIsDigest means "to the end". Returns RESULT_SUCCESS or the first error code.
	    /// FErrorInfo gets the exception message when one is caught.
	    /// </summary>
	    protected int InternalVerify(Stream Source, Stream Signature, Stream Output, long SourceCount = 0, long SigCount = 0)  
	    {                   
            // 64 KiB buffer used to stream embedded content parts to Output or to a temporary
            // stream.
            byte[] buffer = new byte[65536];
            byte[] SourceContent = null;
			
		    SBUtils.__Global.CheckLicenseKey();
	
		    int Result = -1;
    
		    if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
			    System.Threading.Thread.Sleep(1500);
	
		    // Reset runs before loading, so properties always describe this run, even when it
		    // fails early.
		    Reset();

		    Result = ERROR_VERIFICATION_FAILED;

		    TElPKCS7Message Msg= new SBPKCS7.TElPKCS7Message();

		    // With VO_NO_OUTER_CONTENT_INFO the input is read as bare signed data without the
		    // outer ContentInfo, so the content type is fixed in advance.
		    if ((VerificationOptions & VO_NO_OUTER_CONTENT_INFO) == 
			    VO_NO_OUTER_CONTENT_INFO)
		    {
			    Msg.NoOuterContentInfo = true;			
				Msg.ContentType = SBPKCS7.TSBPKCS7ContentType.ctSignedData;
		    }

		    // A message that does not load is freed and reported as ERROR_INVALID_FORMAT.
		    if (Msg.LoadFromStream(Signature, (int)(SigCount)) != RESULT_SUCCESS)
		    {
			    Result = ERROR_INVALID_FORMAT;
			    object Msg_tmp = Msg;
			    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
			    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;
			    return Result;
		    }
        
		    if (Msg.ContentType == SBPKCS7.TSBPKCS7ContentType.ctSignedData)			
		    {
			    FSignatureType = TSBMessageSignatureType.mstPublicKey;

			    // Embedded certificates are collected first, because FindSignerCertificate
			    // searches FCertificates.
			    for (int i = 0; i <= Msg.SignedData.Certificates.Count - 1; i++)
			    {
				    FCertificates.Add(Msg.SignedData.Certificates[i], true);            
			    }

			    // Signer IDs are recorded and OnCertIDs is raised before any hashing or signature
			    // check.
			    ExtractCertificateIDs(Msg);
			
			    // Offset is the caller's current position in Source, so detached content is read
			    // from there on.
			    long Offset = 0;
			    if (Source != null)				
			    {
				    Offset = Source.Position;				
			    }
        
			    try
			    {
				    ArrayList SourceHashes = new ArrayList();
				    try
				    {
					    ArrayList Hashes = new ArrayList();						                    
					    try
					    {
						    // Calculating hashes
						    SBHashFunction.TElHashFunction Hash = null;
						    // One hash function is created per signer, in signer order, so
						    // Hashes[i] matches signer i. With VO_LIBERAL_ALGORITHMS, a digest OID
						    // that is not a hash OID is mapped through the signature algorithm
						    // table. Otherwise, or if the mapping fails, the exception is rethrown
						    // to the catch below, which skips that signer.
						    for (int i = 0; i <= Msg.SignedData.SignerCount-1; i++)
						    {                            
							    try
							    {
								    try								    
								    {
									    Hash = new SBHashFunction.TElHashFunction(Msg.SignedData[i].DigestAlgorithm, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);                            
								    }
								    catch
								    {
                                        if ((VO_LIBERAL_ALGORITHMS & VerificationOptions) == VO_LIBERAL_ALGORITHMS)
                                        { 
									        int Algorithm = SBUtils.__Global.GetAlgorithmByOID(Msg.SignedData[i].DigestAlgorithm, false);

									        if (Algorithm != ALGORITHM_UNKNOWN)
									        {
										        Algorithm = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(Algorithm);
										        if (Algorithm != ALGORITHM_UNKNOWN)
											        Hash = new SBHashFunction.TElHashFunction(Algorithm, (SBCryptoProv.TElCPParameters)null, FCryptoProviderManager, (SBCryptoProv.TElCustomCryptoProvider)null);
										        else
											        throw;
									        }
									        else
										        throw;
                                        }
                                        else
                                        {
                                            throw;
                                        }
								    }
								    // Hash is added only when it was created, so a skipped signer
								    // leaves Hashes shorter than SignerCount.
								    Hashes.Add(Hash);
							    }
							    catch
							    {
								    // This code is overwritten later by VerifyAllSignatures. In
								    // the InputIsDigest path SourceHashes gets one entry per
								    // created hash, so a skipped signer makes the counts differ
								    // and VerifyAllSignatures returns ERROR_DIGEST_COUNT_MISMATCH.
								    Result = ERROR_UNSUPPORTED_DIGEST_ALGORITHM;
							    }
						    }

						    if (Source != null)						
						    {
							    // With InputIsDigest the detached bytes are the digest itself, and
							    // the same buffer serves every signer. SourceCount is trimmed to
							    // what Read actually returned.
							    if (InputIsDigest)
							    {
								    if (SourceCount == 0)                        
									    SourceCount = Source.Length - Source.Position;

								    SBUtils.__Global.SetLength(ref SourceContent, (int)(SourceCount));
								    SourceCount = Source.Read(SourceContent, 0, SourceContent == null ? 0 : SourceContent.Length);
								    SBUtils.__Global.SetLength(ref SourceContent, (int)(SourceCount));

								    for (int i = 0; i <= Hashes.Count - 1; i++)
								    {
									    SourceHashes.Add(SourceContent);
								    }
							    }
							    else 
							    {						
								    // The detached content is wrapped in a data source over
								    // SourceCount bytes from Offset. CalculateDigests then fills
								    // SourceHashes with one digest per hash function.
								    TElASN1DataSource DataSource = new TElASN1DataSource();
								    try
								    {								
									    DataSource.Init(Source, Offset, SourceCount);
									    // FAlgorithm is set from the first signer's digest OID.
									    // VerifySingle overwrites it later.
									    FAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(Msg.SignedData[0].DigestAlgorithm);
									    CalculateDigests(null, 0, 0, Hashes, SourceHashes, null, DataSource, true);
								    }
								    finally
								    {
									    object DataSource_tmp = DataSource;
									    SBUtils.__Global.FreeAndNil(ref DataSource_tmp);
									    DataSource = DataSource_tmp as SBASN1Tree.TElASN1DataSource;
								    }
							    }
						    }
						    else 						
						    {
							    // Enveloping message: the digests are computed over the signed
							    // data's embedded content.
							    CalculateDigests(null, 0, 0, Hashes, SourceHashes, Msg.SignedData, null, true);
						    }
					    }
					    finally
					    {
							    // The hash functions are no longer needed once SourceHashes is
							    // filled.
							    object Hashes_tmp = Hashes;
							    SBUtils.__Global.FreeAndNil(ref Hashes_tmp);
							    Hashes = Hashes_tmp as SBUtils.ArrayList;					    
					    }
				    
	                // Runs after Hashes is freed; it uses only the digests in SourceHashes.
	                Result = VerifyAllSignatures(Msg.SignedData, SourceHashes);						
				    }
				    finally
				    {
						    object SourceHashes_tmp = SourceHashes;
						    SBUtils.__Global.FreeAndNil(ref SourceHashes_tmp);
						    SourceHashes = SourceHashes_tmp as SBUtils.ArrayList;				    
				    }
			    }
			    catch (Exception E)
			    {
				    // Any exception during hashing or verification is recorded in FErrorInfo and
				    // reported as ERROR_VERIFICATION_FAILED.
				    FErrorInfo = E.Message;
				    Result = ERROR_VERIFICATION_FAILED;	
			    }

			    // copy the embedded content to the output when no external source is given
			    if (Source == null && Output != null)
			    {
				    // The embedded content goes to Output in 64 KiB chunks whatever the
				    // verification result. Pos is the offset within the current part and advances
				    // by what each Read returned.
				    for (int i = 0; i <= Msg.SignedData.ContentPartCount-1; i++)
				    {
					    for (long Pos = 0; Pos < Msg.SignedData.get_ContentParts(i).Size; )
					    {
						    long Processed = Msg.SignedData.get_ContentParts(i).Read(buffer, 0, buffer == null?0:buffer.Length, Pos);
						    Output.Write(buffer, 0, (int)(Processed));
						    Pos = Pos + Processed;                     
					    }
				    }
			    }


			    // On any failure so far the message is freed and the message-digest check is
			    // skipped.
			    if (Result != RESULT_SUCCESS)
			    {
				    object Msg_tmp = Msg;
				    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
				    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;
				    return Result;
			    }

                Stream SourceCheck;
                long SourceCheckOffset, SourceCheckCount;

			    // Chooses the bytes to check against the message-digest attributes: the detached
			    // source from Offset; else all of Output from position 0, so Output should hold
			    // only this content; else a temporary stream filled from the content parts.
			    if (Source != null)					
			    {
				    SourceCheck = Source;	
                    SourceCheckOffset = Offset;
                    SourceCheckCount = SourceCount;
			    }
			    else if (Output != null  && Output.Length > 0)					
			    {
				    SourceCheck = Output;
				    SourceCheckOffset = 0;
				    SourceCheckCount = Output.Length;
			    }
			    else
			    {
				    // No detached source and no output written: the content is copied into memory
				    // for the digest check.
				    SourceCheck = new MemoryStream();
				    for (int i = 0; i <= Msg.SignedData.ContentPartCount-1; i++)
				    {
					    for (long Pos = 0; Pos < Msg.SignedData.get_ContentParts(i).Size; )
					    {
						    long Processed = Msg.SignedData.get_ContentParts(i).Read(buffer, 0, buffer == null?0:buffer.Length, Pos);
						    SourceCheck.Write(buffer, 0, (int)(Processed));
						    Pos = Pos + Processed;
					    }
				    }
				    SourceCheckOffset = 0;
				    SourceCheckCount = SourceCheck.Length;
                }

                if (SourceCheck != null)
                {
				    // The digest check decides the final result. The temporary stream is disposed,
				    // while the caller's Source and Output stay open.
				    Result = VerifyMessageDigests(Msg, SourceCheck, SourceCheckOffset, SourceCheckCount);
				    if (SourceCheck != Source && SourceCheck != Output)
					    SourceCheck.Dispose();
                }
		    }
            else
		    if (Msg.ContentType == SBPKCS7.TSBPKCS7ContentType.ctAuthenticatedData)
		    {
			    byte[] Key = null;
			    byte[] CalculatedMAC = null;

			    // Authenticated data needs a non-empty cert storage to find a recipient key.
			    // Otherwise the run ends with ERROR_NO_CERTIFICATE.
			    FSignatureType = TSBMessageSignatureType.mstMAC;
			    if (FCertStorage == null || FCertStorage.Count == 0)
			    {
				    object Msg_tmp = Msg;
				    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
				    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;

				    Result = ERROR_NO_CERTIFICATE;
				    return Result;
			    }

			    // Recipient IDs are recorded and OnCertIDs is raised before the key is unwrapped.
			    ExtractCertificateIDs(Msg, true);
			
			    // 1. Find recipient certificate
			    if (Msg.AuthenticatedData.RecipientCount == 0)
			    {
				    Result = ERROR_INVALID_FORMAT;

				    object Msg_tmp = Msg;
				    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
				    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;
				    return Result;
			    }

			    // ExtractMACKey fills Key with the unwrapped MAC key. Its error code ends the run.
			    Result = ExtractMACKey(Msg.AuthenticatedData, ref Key);
			    if (Result != RESULT_SUCCESS)
			    {
				    object Msg_tmp = Msg;
				    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
				    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;
				    return Result;
			    }

			    // Copied before the MAC check so Attributes and SigningTime are filled even when
			    // the MAC fails.
			    Msg.AuthenticatedData.AuthenticatedAttributes.Copy(FAttributes);
			    Msg.AuthenticatedData.UnauthenticatedAttributes.Copy(FAttributes);

			    // The MAC algorithm code comes from the message; an unknown OID shows up later as
			    // a failed CalculateMAC.
			    FMacAlgorithm = SBUtils.__Global.GetAlgorithmByOID(Msg.AuthenticatedData.MacAlgorithm, false); 
			
			    // With authenticated attributes the MAC covers their re-encoded form, refreshed by
			    // RecalculateAuthenticatedAttributes. The content is then tied in by comparing its
			    // digest with the message-digest attribute. For example, a matching MAC over
			    // altered content still ends in ERROR_INVALID_DIGEST.
			    if (Msg.AuthenticatedData.AuthenticatedAttributes.Count > 0)
			    {
				    Msg.AuthenticatedData.RecalculateAuthenticatedAttributes();

				    byte[] AttrData = Msg.AuthenticatedData.AuthenticatedAttributesPlain;
				    // CalculateMAC returning false is reported as ERROR_UNSUPPORTED_ALGORITHM.
				    if (!CalculateMAC(AttrData, 0, AttrData == null ? 0 : AttrData.Length, Key, ref CalculatedMAC, FMacAlgorithm, null, null, false))
				    {
					    object Msg_tmp = Msg;
					    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
					    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;

					    Result = ERROR_UNSUPPORTED_ALGORITHM;
					    return Result;
				    }

				    // A MAC mismatch skips the content digest and gives ERROR_INVALID_MAC.
				    if (SBUtils.__Global.CompareContent(CalculatedMAC, Msg.AuthenticatedData.Mac))
				    {
					    byte[] Hash = null;
					    try                         
					    {
						    // The digest is taken from the detached source from its current
						    // position, or from the embedded content. Any exception ends the run
						    // as ERROR_VERIFICATION_FAILED.
						    FAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(Msg.AuthenticatedData.DigestAlgorithm);

						    if (Source != null)
						    {
							    long Offset = Source.Position;
							    TElASN1DataSource DataSource = new TElASN1DataSource();
							    try
							    {								
								    DataSource.Init(Source, Offset, SourceCount);
								    Hash = CalculateDigest(null, 0, 0, FAlgorithm, null, DataSource, true);
							    }
							    finally
							    {
								    object DataSource_tmp = DataSource;
								    SBUtils.__Global.FreeAndNil(ref DataSource_tmp);
								    DataSource = DataSource_tmp as SBASN1Tree.TElASN1DataSource;
							    }
						    }
						    else
							    Hash = CalculateDigest(null, 0, 0, FAlgorithm, Msg.AuthenticatedData, null, true);                        
					    }                            
					    catch (Exception E) 
					    {
						    FErrorInfo = E.Message;
						    object Msg_tmp = Msg;
						    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
						    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;
						    Result = ERROR_VERIFICATION_FAILED;
						    return Result;
					    }

					    // An empty digest means the digest algorithm could not be used.
					    if (Hash == null || Hash.Length == 0)
					    {
						    Result = ERROR_UNSUPPORTED_ALGORITHM;
					    }
					    else
					    {
						    // The default is ERROR_INVALID_DIGEST. Only a first message-digest
						    // attribute whose value equals Hash turns it into success; an
						    // attribute with no values keeps the error.
						    Result = ERROR_INVALID_DIGEST;
						    for (int i = 0; i <= Msg.AuthenticatedData.AuthenticatedAttributes.Count-1; i++)
						    {
							    if (SBUtils.__Global.CompareContent(Msg.AuthenticatedData.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_MESSAGE_DIGEST))							    
							    {
								    if (Msg.AuthenticatedData.AuthenticatedAttributes.get_Values(i).Count > 0)
								    {
									    byte[] AuthHash = SBASN1Tree.__Global.UnformatAttributeValue(Msg.AuthenticatedData.AuthenticatedAttributes.get_Values(i)[0] as byte[], out int ValType);
									    if (SBUtils.__Global.CompareContent(AuthHash, Hash))
										    Result = RESULT_SUCCESS;
								    }
								    break;
							    }                                          
						    }
					    }
				    }
				    else
				    {
					    Result = ERROR_INVALID_MAC;
				    }
			    }
			    else
			    {
				    // Without authenticated attributes the MAC is computed directly over the
				    // content, from the detached source or the embedded parts, and compared with
				    // the stored MAC.
				    bool MACCalculated;
				    try
				    {
					    if (Source != null)					
					    {
						    long Offset = Source.Position;						
						    TElASN1DataSource DataSource = new TElASN1DataSource();
						    try
						    {						             													
							    DataSource.Init(Source, Offset, SourceCount);
							    MACCalculated = CalculateMAC(null, 0, 0, Key, ref CalculatedMAC, FMacAlgorithm, null, DataSource, true);
						    }
						    finally
						    {
							    object DataSource_tmp = DataSource;
							    SBUtils.__Global.FreeAndNil(ref DataSource_tmp);
							    DataSource = DataSource_tmp as SBASN1Tree.TElASN1DataSource;
						    }
					    }
					    else
						    MACCalculated = CalculateMAC(null, 0, 0, Key, ref CalculatedMAC, FMacAlgorithm, Msg.AuthenticatedData, null, true);
				    }
				    catch (Exception E)
				    {
					    FErrorInfo = E.Message;
					    object Msg_tmp = Msg;
					    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
					    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;
					    Result = ERROR_VERIFICATION_FAILED;
					    return Result;
				    }

				    // CalculateMAC returning false means the MAC algorithm is not supported.
				    if (!MACCalculated)
				    {
					    Result = ERROR_UNSUPPORTED_ALGORITHM;
					    return Result;
				    }

				    // CompareContent decides between RESULT_SUCCESS and ERROR_INVALID_MAC.
				    if (SBUtils.__Global.CompareContent(CalculatedMAC, Msg.AuthenticatedData.Mac))
					    Result = RESULT_SUCCESS;
				    else
					    Result = ERROR_INVALID_MAC;                  
			    }                
                
			    // copy the embedded content to the output when no external source is given
			    if (Source == null && Output != null)
			    {
				    // As for signed data, the embedded content goes to Output whatever the MAC
				    // result.
				    for (int i = 0; i <= Msg.AuthenticatedData.ContentPartCount-1; i++)
				    {
					    for (long Pos = 0; Pos < Msg.AuthenticatedData.get_ContentParts(i).Size; )
					    {
						    long Processed = Msg.AuthenticatedData.get_ContentParts(i).Read(buffer, 0, buffer == null?0:buffer.Length, Pos);
						    Output.Write(buffer, 0, (int)(Processed));
						    Pos =  Pos + Processed;                    
					    }
				    }
			    }            
		    }
		    else
		    {
			    // Content types other than signed and authenticated data are reported as
			    // ERROR_UNKNOWN_CONTENT_TYPE.
			    Result = ERROR_UNKNOWN_CONTENT_TYPE;
		    }
    		
		    // Runs on every path reaching here, success or failure, so SigningTime is set whenever
		    // FAttributes received a signing-time attribute.
		    ExtractValuesFromAttributes();
		    {
			    object Msg_tmp = Msg;
			    SBUtils.__Global.FreeAndNil(ref Msg_tmp);
			    Msg = Msg_tmp as SBPKCS7.TElPKCS7Message;
		    }		    
		
		    return Result;
	    }        
        
        /// <summary>
        /// Initializes an instance of the <c>TElMessageVerifier</c> class.
        /// </summary>
        /// <remarks>
        /// Constructs an instance of the <c>TElMessageVerifier</c> class and
        /// initializes it by default values.
        /// </remarks>        
        /// <param name="AOwner">The implementation of the owner component.</param>
        public TElMessageVerifier(SBUtils.Component AOwner)
        {            
            // The verifier owns FCertificates, FAttributes and the lists created here, and Dispose
            // frees them. FCertStorage starts as null.
            FCertificates = new TElMemoryCertStorage(null);
            FAttributes = new TElPKCS7Attributes();

            FCertIDs = new ArrayList();
            FCSCertIDs = new ArrayList();
            FCSAttributes = new ArrayList();

            FSignatureType = TSBMessageSignatureType.mstPublicKey;

            FUsePSS = false;                 

            // Countersignatures are verified by default. InputIsDigest starts off, so detached
            // input is hashed.
            FVerifyCountersignatures = true;
            FInputIsDigest = false;

            // Default options 1|2|4|8 = 15: embedded certificates, cert storage, message digest
            // check and timestamp check.
            FVerificationOptions = VO_USE_EMBEDDED_CERTS |
                VO_USE_CERT_STORAGE |
                VO_VERIFY_MESSAGE_DIGESTS |
                VO_VERIFY_TIMESTAMPS;

            FTimestamps = new ArrayList();

            FDisposed = false;
	        FSigningTime = DateTime.FromOADate(0.0);

	        FErrorInfo = "";
        }
        
        /// <summary>
        /// Verifies the message in buffer and gets the output buffer.
        /// </summary>
        /// <remarks>
        /// Verifies the message in the input buffer and gets the output buffer.
        /// </remarks>
        /// <param name="InBuffer">The message to verify.</param>
        /// <param name="OutBuffer">The output buffer to place output data.</param>
        /// <param name="OutSize">The size of the output buffer.</param>
        /// <returns>
        /// <para>0 if the input buffer contents are verified.</para> 
        /// <para>An error code otherwise.</para> 
        /// </returns>
        public virtual int Verify(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {            
            MemoryStream InStream;

            MemoryStream OutStream;


            FErrorInfo = "";

            // OutSize must be at least the input length, since embedded content cannot be longer
            // than the message. For example, a 1000-byte input with OutSize 500 returns 8196 and
            // sets OutSize to 1000 so the caller can retry.
            if (OutSize < (InBuffer == null ? 0 : InBuffer.Length))
            {
                const int Result = ERROR_BUFFER_TOO_SMALL;
                OutSize = InBuffer == null ? 0 : InBuffer.Length;
                return Result;
            }

            using (InStream = new MemoryStream())
            {
	            using (OutStream = new MemoryStream())
	            {
		            InStream.Write(InBuffer, 0, InBuffer == null ? 0 : InBuffer.Length);
		            InStream.Position = 0;

		            // Enveloping verification: Source is null, so the embedded content is written
		            // to OutStream.
		            int _result = InternalVerify(null, InStream, OutStream);
		            // The output is copied only when it fits OutSize, and OutSize is then set to
		            // the bytes read. Otherwise OutBuffer and OutSize are left as given. OutBuffer
		            // must already hold at least OutSize bytes.
		            if (OutStream.Length <= OutSize) 
		            {                
			            OutStream.Position = 0;
			            OutSize = OutStream.Read(OutBuffer, 0, (int)(OutStream.Length));			            
		            }
                    return _result;
	            }
            }
        }

        /// <summary>
        /// Copies InSize bytes from InStartIndex and verifies into a temporary buffer of OutSize
        /// bytes. On success it copies the resulting OutSize bytes to OutBuffer at OutStartIndex.
        /// </summary>
        public int Verify(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            byte[] Buffer = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
            
            byte[] OutData = null;

            SBUtils.__Global.SetLength(ref OutData, OutSize);

            int Result = Verify(Buffer, ref OutData, ref OutSize);

            if (Result == RESULT_SUCCESS)
	            SBUtils.__Global.Move(OutData, 0, OutBuffer, OutStartIndex, OutSize);

	        return Result;
        }

        /// <summary>
        /// Buffer is the detached content and Signature the message. No output is produced, and
        /// both arrays are copied into streams positioned at 0.
        /// </summary>
        public virtual int VerifyDetached(byte[] Buffer, byte[] Signature)
        {
            FErrorInfo = "";

			using (MemoryStream InStream = new MemoryStream())
			{    
				using(MemoryStream SigStream = new MemoryStream())
				{		
					InStream.Write(Buffer, 0, Buffer == null ? 0 : Buffer.Length);
					InStream.Position = 0;

					SigStream.Write(Signature, 0, Signature == null ? 0 : Signature.Length);
					SigStream.Position = 0;                
        		
					return InternalVerify(InStream, SigStream, null);
				}
			}
        }

        /// <summary>
        /// Copies the two slices and forwards them to the array overload.
        /// </summary>
        public int VerifyDetached(byte[] InBuffer, int InStartIndex, int InSize, byte[] SigBuffer, int SigStartIndex, int SigSize)
        {
            byte[] Buffer = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);            
            byte[] SBuffer = SBUtils.__Global.CloneBuffer(SigBuffer, SigStartIndex, SigSize);

            return VerifyDetached(Buffer, SBuffer);
        }

        /// <summary>
        /// Loads the message and returns true when its signed or authenticated data carries no
        /// content (data source size 0). A load failure or any other content type gives false.
        /// </summary>
        public static bool IsSignatureDetached(byte[] Signature)
        {
            SBUtils.__Global.CheckLicenseKey();

            TElPKCS7Message TemporaryMsg;           
            int Result;

            bool _result = false;
            TemporaryMsg = new TElPKCS7Message();
            try
            {
                Result = TemporaryMsg.LoadFromBuffer(Signature);
                if (Result == RESULT_SUCCESS)
                {
                    if (TemporaryMsg.ContentType == SBPKCS7.TSBPKCS7ContentType.ctSignedData)
                    {
                        // An embedded content of size zero is also reported as detached.
                        _result = TemporaryMsg.SignedData.DataSource.Size == 0;
                    }
                    else
                    if (TemporaryMsg.ContentType == SBPKCS7.TSBPKCS7ContentType.ctAuthenticatedData)
                    {
                        _result = TemporaryMsg.AuthenticatedData.DataSource.Size == 0;
                    }
                }            
            }
            finally
            {
                object TemporaryMsg_tmp = TemporaryMsg;
                SBUtils.__Global.FreeAndNil(ref TemporaryMsg_tmp);
                TemporaryMsg = TemporaryMsg_tmp as SBPKCS7.TElPKCS7Message;
            }
            return _result;
        }

        /// <summary>
        /// Copies Size bytes from StartIndex and forwards them to the array overload.
        /// </summary>
        public static bool IsSignatureDetached(byte[] Signature, int StartIndex, int Size)
        {
            byte[] Buffer = SBUtils.__Global.CloneBuffer(Signature, StartIndex, Size);

            return IsSignatureDetached(Buffer);
        }

        /// <summary>
        /// Same check on a stream. Count is cast to int and passed to LoadFromStream as the length
        /// to read.
        /// </summary>
        public static bool IsSignatureDetached(Stream Signature, long Count = 0)
        {
            SBUtils.__Global.CheckLicenseKey();

            TElPKCS7Message TemporaryMsg;            
            int Result;

            bool _result = false;     
            TemporaryMsg = new TElPKCS7Message();
            try
            {
                // The stream is read from its current position.
                Result = TemporaryMsg.LoadFromStream(Signature, (int)(Count));
                if (Result == RESULT_SUCCESS)
                {
                    if (TemporaryMsg.ContentType == SBPKCS7.TSBPKCS7ContentType.ctSignedData)
                    {
                        _result = TemporaryMsg.SignedData.DataSource.Size == 0;
                    }
                    else
                        if (TemporaryMsg.ContentType == SBPKCS7.TSBPKCS7ContentType.ctAuthenticatedData)
                    {
                        _result = TemporaryMsg.AuthenticatedData.DataSource.Size == 0;
                    }
                }            
            }
            finally
            {
                object TemporaryMsg_tmp = TemporaryMsg;
                SBUtils.__Global.FreeAndNil(ref TemporaryMsg_tmp);
                TemporaryMsg = TemporaryMsg_tmp as SBPKCS7.TElPKCS7Message;
            }
            return _result;
        }

        /// <summary>
        /// Enveloping verification of a stream. InCount is passed as the message length (SigCount),
        /// and the detached length stays 0 since there is no Source.
        /// </summary>
        public int Verify(Stream InStream, Stream OutStream, long InCount = 0)
        {
            FErrorInfo = "";
            
            return InternalVerify(null, InStream, OutStream, 0, InCount);
        }

        
        /// <summary>
        /// InCount is the detached content length starting at InStream's current position. SigCount
        /// is the message length in SigStream.
        /// </summary>
        public int VerifyDetached(Stream InStream, Stream SigStream, long InCount = 0, long SigCount = 0)
        {
            FErrorInfo = "";
            
            return InternalVerify(InStream, SigStream, null, InCount, SigCount);
        }

        /// <summary>
        /// Occurs before the verification procedure to get the list of Certificate IDs.
        /// </summary>
        /// <remarks>
        /// Occurs before the verification procedure to get the list of Certificate IDs.
        /// </remarks>
        public event TSBCertIDsEvent OnCertIDs
        {
            add
            {
                // Handlers are combined into one multicast delegate, which ExtractCertificateIDs
                // invokes.
                FOnCertIDs = (TSBCertIDsEvent)System.Delegate.Combine(FOnCertIDs, value);
            }
            remove
            {
                FOnCertIDs = (TSBCertIDsEvent)System.Delegate.Remove(FOnCertIDs, value);
            }
        }
        
        /// <summary>
        /// Contains a collection of certificates used to verify the message.
        /// </summary>
        /// <remarks>
        /// Contains a collection of certificates used to verify the message.
        /// </remarks>
        public TElMemoryCertStorage Certificates
        {
            get
            {
				// The returned collection is the verifier's own. It is emptied by the next
				// verification and freed by Dispose.
				return FCertificates;
            }
        }

        /// <summary>
        /// Gets the collection of authenticated and unauthenticated attributes.
        /// </summary>
        /// <remarks>
        /// Gets the collection of authenticated and unauthenticated attributes extracted
        /// from the message.
        /// </remarks>
        public TElPKCS7Attributes Attributes
        {
            get
            {
				// The returned collection is emptied at the next verification.
				return FAttributes;
            }
        }
        
        /// <summary>
		/// Returns a message digest algorithm.
        /// </summary>
        /// <remarks>
		/// Read-only. Returns a message digest algorithm used in the input message.
        /// </remarks>
        public int HashAlgorithm
        {
            get
            {
				// Reflects the most recent VerifySingle call, so after countersignature checks it
				// is the last countersigner's hash algorithm. For authenticated data it is set
				// only when authenticated attributes exist, and otherwise stays ALGORITHM_UNKNOWN.
				return FAlgorithm;
            }
        }
        
        /// <summary>
        /// Returns the MAC algorithm.
        /// </summary>
        /// <remarks>
		/// Read-only. Returns the MAC algorithm used in the input message.
        /// </remarks>
        public int MacAlgorithm
        {
            get
            {
				// ALGORITHM_UNKNOWN unless the last message was authenticated data.
				return FMacAlgorithm;
            }
        }

        /// <summary>
        /// Used by TElMessageVerifier component.
        /// </summary>
        /// <param name="Index">Certificate ID index.</param>
        [System.Runtime.CompilerServices.IndexerName("CertIDs")]                  
        public TElPKCS7Issuer this[int Index]
        {
            get
            {
	            // Returns null for an index outside the list.
	            return GetCertIDs(Index); 
            }
        }
        
		/// <summary>
		/// Returns count of certificate IDs.
		/// </summary>
		/// <remarks>returns count of certificate IDs
		/// </remarks>		
		public int CertIDCount
		{
			get
			{
				// Counts signers for signed data and recipients for authenticated data.
				return GetCertIDCount();
			}
		}	
            
        /// <summary>
		/// Used by TElMessageVerifier component.
        /// </summary>
        /// <param name="Index">Countersignature Certificate ID index.</param>
        public TElPKCS7Issuer get_CountersignatureCertIDs(int Index)
        {
	        // Returns null for an index outside the list.
	        return GetCountersignatureCertIDs(Index); 
        }
        
        /// <summary>
		/// Returns count of countersignature Certificate IDs.
		/// </summary>
		/// <remarks>returns count of countersignature certificate IDs
		/// </remarks>		        
        public int CountersignatureCertIDCount
		{
			get
			{
				return GetCountersignatureCertIDCount();
			}
		}  
            
        /// <summary>
		/// Returns the results of countersignatures verification. 
        /// </summary>
        /// <param name="Index">Countersignature index.</param>
        /// <remarks>
		/// Read-only. Returns the results of countersignatures verification. 
		/// Items with the same indexes here and in
		/// <see cref="get_CountersignatureAttributes"/> specify the verification
        /// results and the attributes of a given countersignature. See the description
        /// of the <see cref="VerifyCountersignatures"/> property to see how to specify whether
        /// to verify countersignatures at all.
		/// </remarks>
        public int get_CountersignatureVerificationResults(int Index)
        {
	        // Results are resized per signer, so they describe the last signer that reached the
	        // countersignature step.
	        return GetCountersignatureVerificationResults(Index); 
        }		
        
        /// <summary>
		/// Returns countersignature attributes.
        /// </summary>
        /// <param name="Index">Countersignature index.</param>
        /// <remarks>
		/// Read-only. Returns countersignature attributes. Items with
		/// the same indexes here and in
		/// <see cref="get_CountersignatureVerificationResults"/> specify the verification
		/// results and the attributes of a given countersignature. <see cref="VerifyCountersignatures"/> 
		/// property determines whether countersignatures should be verified at all.
        /// </remarks>
        public TElPKCS7Attributes get_CountersignatureAttributes(int Index)
        {
	        // Indexes match get_CountersignatureCertIDs. With one signer they also match the
	        // verification results.
	        return GetCountersignatureAttributes(Index); 
        }

        /// <summary>
        /// Returns the type of the signature.
        /// </summary>
        /// <remarks>
        /// Read-only. Returns the signature type: can be either public key (SignedData) or MAC (AuthenticatedData)  .
        /// </remarks>
        public TSBMessageSignatureType SignatureType
        {
            get
            {
                // Set when InternalVerify recognises signed or authenticated data. Other content
                // types leave the previous value.
                return FSignatureType;
            }
        }

        /// <summary>
        /// Returns true if the message was signed/verified using the RSA-PSS algorithm.
        /// </summary>
        /// <remarks>
		/// Read-only.. Returns True if the message was signed/verified using the RSA-PSS algorithm.
        /// </remarks>
        public bool UsePSS
        {
            get
            {
				// Stays true after a PSS signer until the instance is recreated, since Reset does
				// not clear it.
				return FUsePSS;
            }
        }

        /// <summary>
        /// Set to true if the InBuffer/InputStream contains the digest that was internally signed in the message.
        /// </summary>
        /// <remarks>
        /// Set to true if the InBuffer/InputStream contains the digest that was internally signed in the message.
        /// </remarks>
        public bool InputIsDigest
		{
			get
			{
				// Read by InternalVerify and VerifyMessageDigests. With it set, detached input is
				// taken as the digest for every signer.
				return FInputIsDigest;
			}
			set
			{
				FInputIsDigest = value;
			}
		}

        /// <summary>
		/// Gets the collection of cached timestamps.
        /// </summary>
        /// <remarks>
		/// Read-only. Gets the collection of cached timestamps.
        /// </remarks>
        public TElClientTSPInfo get_Timestamps(int Index)
        {
	        // Unlike the cert ID getters, this does no range check of its own.
	        return GetTimestamp(Index);
        }
        
		/// <summary>
		/// Returns count of timestamps.
		/// </summary>
		/// <remarks>returns count of timestamps
		/// </remarks>
		public int TimestampCount
		{
			get
			{
				// Counts every timestamp token found, including those that failed the check.
				return GetTimestampCount();
			}
		}

        /// <summary>
        /// Signing time taken from the signing-time attribute, or DateTime.FromOADate(0.0) when
        /// none was found in the last run.
        /// </summary>
        public DateTime SigningTime
        {
            get
            {
	            return FSigningTime;
            }
        }        
                
		/// <summary>
		/// Gets or sets the certificate storage to get additional certificates from.
		/// </summary>
		/// <remarks>
		/// Use this property to specify the CertStorage component where verifier
        /// should search for required certificates.
        /// The <see cref="VerificationOptions" /> flags enable searching for required certificates
        /// in the internal collection and in the cert storage.
		/// </remarks>		
        public TElCustomCertStorage CertStorage
        {
            get
            {
	            // May be null, in which case FindSignerCertificate uses only embedded certificates
	            // and authenticated data fails with ERROR_NO_CERTIFICATE.
	            return FCertStorage;
            }

            set
            {
	            // The storage is referenced, not copied or owned.
	            SetCertStorage(value);
            }
        }

        /// <summary>
        /// Specifies whether countersignatures are verified.
        /// </summary>
        /// <remarks>
        /// <para>If this property is set to true, countersignatures are verified along with the main signature</para> 
		/// <para>and verification fails in case any of them fails to verify. If this property is set to false,</para> 
		/// <para>countersignatures are not processed.</para> 
        /// </remarks>
        public bool VerifyCountersignatures
		{
			get
			{
				return FVerifyCountersignatures;
			}
			set
			{
				// Affects only the next verification.
				FVerifyCountersignatures = value;
			}
		}

	    /// <summary>
	    /// Combination of the VO_* flags, read at each step of a verification run.
	    /// </summary>
	    public short VerificationOptions
	    {
		    get
		    {
			    return FVerificationOptions;
		    }
            set
            {
                // Flags are combined with bitwise OR. For example, the default 15 with
                // VO_LIBERAL_ALGORITHMS added is 47.
                FVerificationOptions = value;
            }
	    }
    }
}
