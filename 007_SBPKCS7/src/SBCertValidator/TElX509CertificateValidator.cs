/*
 * Validates X.509 certificates by walking from a target certificate up through its issuers. For
 * each one it checks blocked and trusted status, the validity period, the issuer's key usage and
 * signature, and optionally revocation through CRLs and OCSP. The public Validate, ValidateForSSL,
 * ValidateForSMIME and ValidateForTimestamping methods first run purpose checks on the target
 * (name, key usage, extended key usage) and then hand over to InternalValidate, which drives the
 * chain loop. Issuers and CRL signers are searched in a fixed order across caller-supplied,
 * cached, chain, trusted and known storages. FValidationStack is shared by InternalValidate,
 * ValidateCRL and ValidateOCSP so that nested signer validation cannot loop, and
 * FCheckedCertificates keeps certificates that passed so later calls treat them as trusted.
 */
namespace SBCertValidator
{
    using System;
    using System.Runtime.InteropServices;
    using SBUtils;
    using SBRDN;
    using SBCRL;
    using SBCustomCertStorage;
    using SBConstants;
    using SBX509;
    using SBX509Ext;
    using SBCRLStorage;
    using SBOCSPClient;
    using SBPKICommon;

    /// <summary>
    /// Instances keep state between calls: FCheckedCertificates persists until
    /// ResetCertificateCache is passed, the used-item lists live until the next top-level
    /// validation, and FValidationStack is shared by nested validations of CRL and OCSP signers.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElX509CertificateValidator : TSBControlBase
    {
        #region Protected fields

        /// <summary>
        /// CRL retrievers already obtained from FCRLManager; GetCRLRetriever searches here first
        /// and appends any new retriever it gets from the manager.
        /// </summary>
        protected internal ArrayList FCRLRetrievers; /* of TElCustomCRLRetriever */
        /// <summary>
        /// OCSP clients reused by GetOCSPClient, filled lazily from FOCSPClientManager in the same
        /// way as FCRLRetrievers.
        /// </summary>
        protected internal ArrayList FOCSPClients; /* of TElOCSPClient */
        /// <summary>
        /// Certificates that passed a chain step while the overall result was still cvOk.
        /// CheckIfTrusted, FindCA and FindSignerCertificate treat entries here as trusted, and the
        /// cache survives between calls unless ResetCertificateCache is passed.
        /// </summary>
        protected internal TElMemoryCertStorage FCheckedCertificates;
        /// <summary>
        /// Certificates imported from the Chain property of each validated certificate. Validate
        /// clears it, and FindCA and FindSignerCertificate report issuers found here as trusted.
        /// </summary>
        protected internal TElMemoryCertStorage FChainCertificates;
        /// <summary>
        /// Lists of storages registered through the Add methods; the validator holds only
        /// references to them, and Add skips null and duplicate storages.
        /// </summary>
        protected internal ArrayList FTrustedCertificates; /* of TElCustomCertStorage */
        protected internal ArrayList FBlockedCertificates; /* of TElCustomCertStorage */
        protected internal ArrayList FKnownCertificates; /* of TElCustomCertStorage */
        /// <summary>
        /// CRL storages that RetrieveCRLs searches after the shared CRL manager cache and before it
        /// uses any retriever.
        /// </summary>
        protected internal ArrayList FKnownCRLs; /* of TElCustomCRLStorage */
        /// <summary>
        /// Copies of responses handed to AddKnownOCSPResponses; PerformOCSPCheck consults them
        /// before contacting any OCSP server.
        /// </summary>
        protected internal ArrayList FKnownOCSPResponses; /* of TElOCSPResponse */
        /// <summary>
        /// Every certificate, CRL and OCSP response consulted during the current validation,
        /// deduplicated by the AddUsed methods, reset by each top-level validation and exposed
        /// through the Used properties.
        /// </summary>
        protected internal TElMemoryCertStorage FUsedCertificates;
        protected internal TElMemoryCRLStorage FUsedCRLs;
        protected internal ArrayList FUsedOCSPResponses; /* of TElOCSPResponse */
        /// <summary>
        /// Managers obtained in the constructor; the CRL manager also supplies the CRLCache that
        /// RetrieveCRLs reads from and adds to.
        /// </summary>
        protected internal TElCRLManager FCRLManager;
        protected internal TElOCSPClientManager FOCSPClientManager;
        /// <summary>
        /// Enable the OCSP and CRL steps of InternalValidate; both default to true.
        /// </summary>
        protected internal bool FCheckOCSP;
        protected internal bool FCheckCRL;
        protected internal TSBCRLRetrievedEvent FOnCRLRetrieved;
        protected internal TSBCRLNeededEvent FOnCRLNeeded;
        protected internal TSBBeforeCRLRetrieverUseEvent FOnBeforeCRLRetrieverUse;
        protected internal TSBBeforeOCSPClientUseEvent FOnBeforeOCSPClientUse;
        protected internal TSBBeforeCertificateValidationEvent FOnBeforeCertificateValidation;
        protected internal TSBAfterCertificateValidationEvent FOnAfterCertificateValidation;
        protected internal TSBCACertificateNeededEvent FOnCACertificateNeeded;
        protected internal TSBAfterCRLUseEvent FOnAfterCRLUse;
        protected internal TSBAfterOCSPResponseUseEvent FOnAfterOCSPResponseUse;
        protected internal TSBCertificateValidatorCRLErrorEvent FOnCRLError;
        protected internal TSBCertificateValidatorOCSPErrorEvent FOnOCSPError;
        /// <summary>
        /// When true, a certificate already found invalid still goes through the remaining checks
        /// so that all Reason bits are collected; when false, the first failure skips the rest of
        /// the checks for that certificate.
        /// </summary>
        protected internal bool FValidateInvalidCertificates;
        protected internal bool FCheckValidityPeriodForTrusted;
        protected internal bool FIgnoreCAKeyUsage;
        /// <summary>
        /// MandatoryCRLCheck makes an unverifiable CRL or a distribution point without a CRL fatal,
        /// and MandatoryOCSPCheck makes an unanswered OCSP location fatal. MandatoryRevocationCheck
        /// is consulted only when both of these are false.
        /// </summary>
        protected internal bool FMandatoryCRLCheck;
        protected internal bool FMandatoryOCSPCheck;
        protected internal bool FMandatoryRevocationCheck;
        protected internal bool FForceCompleteChainValidationForTrusted;
        /// <summary>
        /// Makes GetOCSPClient and GetCRLRetriever return null before any lookup; the before-use
        /// event handlers can still supply a client or a retriever.
        /// </summary>
        protected internal bool FOfflineMode;
        /// <summary>
        /// Grace period in seconds (default 60) that FindMatchingOCSP allows around a response's
        /// ThisUpdate.
        /// </summary>
        protected internal int FRevocationMomentGracePeriod;
        /// <summary>
        /// When true, a self-signed certificate whose own signature verifies is reported as cvOk
        /// instead of cvSelfSigned.
        /// </summary>
        protected internal bool FImplicitlyTrustSelfSignedCertificates;
        /// <summary>
        /// When true, a network OCSP response is rebuilt by loading the raw HTTP response bytes;
        /// otherwise it is copied from the client's Response with Assign.
        /// </summary>
        protected internal bool FPromoteLongOCSPResponses;
        protected internal bool FDisposed;
        /// <summary>
        /// Objects currently under validation: target certificates, CRLs and OCSP responses.
        /// InternalValidate, ValidateCRL and ValidateOCSP each add their object on entry, remove it
        /// in a finally block, and return early when the object is already present, which stops
        /// signer validation from recursing in a cycle.
        /// </summary>
        protected internal ArrayList FValidationStack;
        #endregion

        #region Protected methods

        /// <summary>
        /// Frees the storages and lists created in the constructor. Each list of registered
        /// storages is first emptied through its public Clear method, and then the list itself goes
        /// to FreeAndNil.
        /// </summary>
        protected internal void DeleteStorages()
        {
            TElX509CertificateValidator validator = this;
            // The field passes through an object-typed local because FreeAndNil takes ref object;
            // the local is cast back afterwards, so the field holds whatever the helper left in
            // it.
            object tmpObject = FCheckedCertificates;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FCheckedCertificates = tmpObject as TElMemoryCertStorage;
            tmpObject = FChainCertificates;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FChainCertificates = tmpObject as TElMemoryCertStorage;
            validator.ClearTrustedCertificates();
            tmpObject = FTrustedCertificates;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FTrustedCertificates = tmpObject as ArrayList;
            validator.ClearKnownCertificates();
            tmpObject = FKnownCertificates;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FKnownCertificates = tmpObject as ArrayList;
            validator.ClearBlockedCertificates();
            tmpObject = FBlockedCertificates;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FBlockedCertificates = tmpObject as ArrayList;
            validator.ClearKnownCRLs();
            tmpObject = FKnownCRLs;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FKnownCRLs = tmpObject as ArrayList;
            validator.ClearKnownOCSPResponses();
            tmpObject = FKnownOCSPResponses;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FKnownOCSPResponses = tmpObject as ArrayList;
        }

        /// <summary>
        /// Frees the retriever list; Dispose calls it after DeleteStorages.
        /// </summary>
        protected internal void DeleteCRLRetrievers()
        {
            object tmpObject = FCRLRetrievers;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FCRLRetrievers = tmpObject as ArrayList;
        }

        protected internal void DeleteOCSPClients()
        {
            object tmpObject = FOCSPClients;
            SBUtils.__Global.FreeAndNil(ref tmpObject);
            FOCSPClients = tmpObject as ArrayList;
        }

        /// <summary>
        /// Records a certificate in FUsedCertificates unless it is already there, so a certificate
        /// consulted several times in one run, for example as a CA and as a CRL signer, appears
        /// only once.
        /// </summary>
        protected internal void AddUsedCertificate(TElX509Certificate Cert)
        {
            if (FUsedCertificates.IndexOf(Cert) < 0)
                FUsedCertificates.Add(Cert, false);
        }

        /// <summary>
        /// Same deduplication for CRLs, using IndexOf on FUsedCRLs.
        /// </summary>
        protected internal void AddUsedCRL(TElCertificateRevocationList Crl)
        {
            if (FUsedCRLs.IndexOf(Crl) < 0)
                FUsedCRLs.Add(Crl);
        }

        /// <summary>
        /// Records an OCSP response unless one comparing equal through EqualsTo is already listed.
        /// A new TElOCSPResponse filled by Assign is stored, not the caller's instance.
        /// </summary>
        protected internal void AddUsedOCSPResponse(TElOCSPResponse OcspResp)
        {
            TElOCSPResponse Response;
            int I;

            bool Found = false;
            int stage1 = (FUsedOCSPResponses.Count - 1);
            I = 0;
            if (I <= stage1)
            {
                stage1++;
                do
                {
                    if ((FUsedOCSPResponses[I] as TElOCSPResponse).EqualsTo(OcspResp))
                    {
                        Found = true;
                        break;
                    }

                    I++;
                }
                while (I != stage1);
            }

            if (!Found)
            {
                Response = new TElOCSPResponse();
                Response.Assign(OcspResp);
                FUsedOCSPResponses.Add(Response);
            }
        }

        /// <summary>
        /// Empties the three used-item collections. Validate and the non-internal ValidateForSSL
        /// call it before each run, and Dispose calls it before freeing them.
        /// </summary>
        protected internal void ClearUsedValidationInfo()
        {
            FUsedCertificates.Clear();
            FUsedCRLs.Clear();
            FUsedOCSPResponses.Clear();
        }

        /// <summary>
        /// Returns a client for an OCSP location, or null in offline mode. The first cached client
        /// whose SupportsLocation accepts the location wins, so list order decides between clients
        /// that overlap.
        /// </summary>
        protected internal TElOCSPClient GetOCSPClient(string Location)
        {
            int I;
            TElOCSPClient _result = null;
            if (FOfflineMode)
                return _result;
            int stage1 = (FOCSPClients.Count - 1);
            I = 0;
            if (I <= stage1)
            {
                stage1++;
                do
                {
                    if ((FOCSPClients[I] as TElOCSPClient).SupportsLocation(Location))
                    {
                        _result = FOCSPClients[I] as TElOCSPClient;
                        break;
                    }
                    I++;
                }
                while (I != stage1);
            }

            if (_result == null)
            {
                // No cached client fits, so the shared manager is asked. Its answer is kept, so
                // the next lookup for a location it supports finds it in FOCSPClients.
                _result = FOCSPClientManager.FindOCSPClientByLocation(Location, this);
                if (_result != null)
                    FOCSPClients.Add(_result);
            }

            return _result;
        }

        /// <summary>
        /// Returns a CRL retriever for a general-name type, or null in offline mode. Cached
        /// retrievers are tried in list order before the shared manager, and a retriever obtained
        /// from the manager is cached.
        /// </summary>
        protected internal TElCustomCRLRetriever GetCRLRetriever(TSBGeneralName NameType)
        {
            int I;
            TElCustomCRLRetriever _result = null;
            if (FOfflineMode)
                return _result;
            int stage1 = (FCRLRetrievers.Count - 1);
            I = 0;
            if (I <= stage1)
            {
                stage1++;
                do
                {
                    if ((FCRLRetrievers[I] as TElCustomCRLRetriever).SupportsNameType(NameType))
                    {
                        _result = FCRLRetrievers[I] as TElCustomCRLRetriever;
                        break;
                    }

                    I++;
                }
                while (I != stage1);
            }

            if (_result == null)
            {
                _result = FCRLManager.FindCRLRetrieverByType(NameType, this);
                if (_result != null)
                    FCRLRetrievers.Add(_result);
            }

            return _result;
        }

        /// <summary>
        /// The body runs only once, because FDisposed guards repeated calls. The finally block
        /// marks the object as disposed and calls the base Dispose even if freeing a member throws.
        /// Owned members are released only when Disposing is true.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            TElX509CertificateValidator validator = this;
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        object tmpObject = FValidationStack;
                        SBUtils.__Global.FreeAndNil(ref tmpObject);
                        FValidationStack = tmpObject as ArrayList;
                        validator.DeleteStorages();
                        validator.DeleteCRLRetrievers();
                        validator.DeleteOCSPClients();
                        // The used-item lists are emptied before they are freed.
                        validator.ClearUsedValidationInfo();
                        tmpObject = FUsedCertificates;
                        SBUtils.__Global.FreeAndNil(ref tmpObject);
                        FUsedCertificates = tmpObject as TElMemoryCertStorage;
                        tmpObject = FUsedCRLs;
                        SBUtils.__Global.FreeAndNil(ref tmpObject);
                        FUsedCRLs = tmpObject as TElMemoryCRLStorage;
                        tmpObject = FUsedOCSPResponses;
                        SBUtils.__Global.FreeAndNil(ref tmpObject);
                        FUsedOCSPResponses = tmpObject as ArrayList;
                    }
                }
                finally
                {
                    FDisposed = true;
                    base.Dispose(Disposing);
                }
            }

        }

        /// <summary>
        /// Picks one CRL from Storage that matches the certificate and distribution point. The
        /// first match is taken without checks. From the second on, a CRL whose
        /// ThisUpdate..NextUpdate window contains ValidityMoment is returned at once; otherwise the
        /// one with the later NextUpdate is kept. Example: for matches A, B, C where only C's
        /// window holds the moment and B's NextUpdate is later than A's, the candidate goes A, then
        /// B, and C is returned. No matches give null.
        /// </summary>
        protected internal TElCertificateRevocationList FindMatchingCRL(TElX509Certificate Certificate,
            TElDistributionPoint DistributionPoint, TElCustomCRLStorage Storage, DateTime ValidityMoment)
        {
            int I;
            ArrayList CRLs = new ArrayList();
            TElCertificateRevocationList Temp;
            TElCertificateRevocationList _result = null;
            Storage.FindMatchingCRLs(Certificate, DistributionPoint, CRLs);
            int stage1 = (CRLs.Count - 1);
            I = 0;
            if (I <= stage1)
            {
                stage1++;
                do
                {
                    Temp = CRLs[I] as TElCertificateRevocationList;
                    if (_result == null)
                        _result = Temp;
                    else
                    {
                        if ((Temp.ThisUpdate <= ValidityMoment) && (Temp.NextUpdate >= ValidityMoment))
                        {
                            _result = Temp;
                            return _result;
                        }

                        if (_result.NextUpdate < Temp.NextUpdate)
                            _result = Temp;
                    }

                    I++;
                }
                while (I != stage1);
            }

            return _result;
        }

        /// <summary>
        /// A certificate counts as trusted when Equals matches an entry in any registered trusted
        /// storage or in FCheckedCertificates, the cache of certificates that already passed. With
        /// an empty trusted list, only the cache can match.
        /// </summary>
        protected internal bool CheckIfTrusted(TElX509Certificate Certificate)
        {
            TElX509CertificateValidator validator = this;
            int StorageIndex;
            int IntfIndex;
            bool _result = false;
            int stage1 = (FTrustedCertificates.Count - 1);
            IntfIndex = 0;
            if (IntfIndex <= stage1)
            {
                stage1++;
                do
                {
                    StorageIndex = validator.FindCertificateInStorage(Certificate, FTrustedCertificates[IntfIndex] as TElCustomCertStorage);
                    if (StorageIndex > -1)
                    {
                        _result = true;
                        return _result;
                    }

                    IntfIndex++;
                }
                while (IntfIndex != stage1);
            }

            StorageIndex = validator.FindCertificateInStorage(Certificate, FCheckedCertificates);
            if (StorageIndex > -1)
            {
                _result = true;
                return _result;
            }

            return _result;
        }

        /// <summary>
        /// Only ever downgrades. It sets Validity to cvInvalid and ORs 4 into Reason when the
        /// moment is before ValidFrom, and ORs 8 when the moment is after ValidTo; a moment equal
        /// to either bound passes. A passing certificate leaves Validity untouched.
        /// </summary>
        protected internal void CheckValidityPeriod(TElX509Certificate Certificate, DateTime ValidityMoment,
            ref TSBCertificateValidity Validity, ref int Reason)
        {
            // A default DateTime converts to 0.0 in OLE Automation form, so an unset
            // ValidityMoment falls back to the current UTC time.
            double Moment = ValidityMoment.ToOADate();
            if (Moment == 0.0)
            {
                Moment = DateTime.Now.ToUniversalTime().ToOADate();
            }

            if (Certificate.ValidFrom.ToOADate() > Moment)
            {
                Reason |= 4;
                Validity = TSBCertificateValidity.cvInvalid;
            }

            if (Certificate.ValidTo.ToOADate() < Moment)
            {
                Reason |= 8;
                Validity = TSBCertificateValidity.cvInvalid;
            }
        }

        /// <summary>
        /// Finds a certificate whose subject RDN matches Signer; used for CRL issuers. The search
        /// order is AdditionalCertificates, FCheckedCertificates, FChainCertificates, the trusted
        /// storages, then the known storages, and the first hit wins. Trusted is set only for hits
        /// in the checked cache, the chain storage or a trusted storage, so a signer found in
        /// AdditionalCertificates or a known storage is reported as untrusted.
        /// </summary>
        protected internal TElX509Certificate FindSignerCertificate(TElCustomCertStorage AdditionalCertificates,
            TElRelativeDistinguishedName Signer, ref TSBBoolean Trusted)
        {
            int StorageIndex;
            int IntfIndex;
            TElCertificateLookup Lookup;
            TElX509Certificate _result = null;
            Trusted = (TSBBoolean)false;
            Lookup = new TElCertificateLookup((Component)null);
            Lookup.SubjectRDN.Assign(Signer);
            Lookup.Criteria = 2;
            Lookup.Options = 1;
            if (AdditionalCertificates != null)
            {
                StorageIndex = AdditionalCertificates.FindFirst(Lookup);
                if (StorageIndex != -1)
                {
                    _result = AdditionalCertificates[StorageIndex];
                    return _result;
                }
            }

            StorageIndex = FCheckedCertificates.FindFirst(Lookup);
            if (StorageIndex != -1)
            {
                _result = FCheckedCertificates[StorageIndex];
                Trusted = (TSBBoolean)true;
                return _result;
            }

            StorageIndex = FChainCertificates.FindFirst(Lookup);
            if (StorageIndex != -1)
            {
                _result = FChainCertificates[StorageIndex];
                Trusted = (TSBBoolean)true;
                return _result;
            }

            int stage1 = (FTrustedCertificates.Count - 1);
            IntfIndex = 0;
            if (IntfIndex <= stage1)
            {
                stage1++;
                do
                {
                    StorageIndex = (FTrustedCertificates[IntfIndex] as TElCustomCertStorage).FindFirst(Lookup);
                    if (StorageIndex != -1)
                    {
                        _result = (FTrustedCertificates[IntfIndex] as TElCustomCertStorage)[StorageIndex];
                        Trusted = (TSBBoolean)true;
                        return _result;
                    }

                    IntfIndex++;
                }
                while (IntfIndex != stage1);
            }

            int stage2 = (FKnownCertificates.Count - 1);
            IntfIndex = 0;
            if (IntfIndex <= stage2)
            {
                stage2++;
                do
                {
                    StorageIndex = (FKnownCertificates[IntfIndex] as TElCustomCertStorage).FindFirst(Lookup);
                    if (StorageIndex != -1)
                    {
                        _result = (FKnownCertificates[IntfIndex] as TElCustomCertStorage)[StorageIndex];
                        return _result;
                    }

                    IntfIndex++;
                }
                while (IntfIndex != stage2);
            }

            return _result;
        }

        /// <summary>Find CA for certificate</summary>
        protected internal TElX509Certificate FindCA(TElCustomCertStorage AdditionalCertificates,
            TElX509Certificate Certificate, ref TSBBoolean Trusted)
        {
            Trusted = (TSBBoolean)false;
            int StorageIndex;
            int IntfIndex;
            TElX509Certificate _result = null;
            // Uses the same search order and Trusted rule as FindSignerCertificate, but asks each
            // storage for the issuer of Certificate through GetIssuerCertificate. InternalValidate
            // passes its own trusted flag here, so after this call the flag describes the CA that
            // was found, not the certificate.
            if (AdditionalCertificates != null)
            {
                StorageIndex = AdditionalCertificates.GetIssuerCertificate(Certificate);
                if (StorageIndex != -1)
                {
                    _result = AdditionalCertificates[StorageIndex];
                    return _result;
                }
            }

            StorageIndex = FCheckedCertificates.GetIssuerCertificate(Certificate);
            if (StorageIndex != -1)
            {
                _result = FCheckedCertificates[StorageIndex];
                Trusted = (TSBBoolean)true;
                return _result;
            }

            StorageIndex = FChainCertificates.GetIssuerCertificate(Certificate);
            if (StorageIndex != -1)
            {
                _result = FChainCertificates[StorageIndex];
                Trusted = (TSBBoolean)true;
                return _result;
            }

            int stage1 = (FTrustedCertificates.Count - 1);
            IntfIndex = 0;
            if (IntfIndex <= stage1)
            {
                stage1++;
                do
                {
                    StorageIndex = (FTrustedCertificates[IntfIndex] as TElCustomCertStorage).GetIssuerCertificate(Certificate);
                    if (StorageIndex != -1)
                    {
                        _result = (FTrustedCertificates[IntfIndex] as TElCustomCertStorage)[StorageIndex];
                        Trusted = (TSBBoolean)true;
                        return _result;
                    }

                    IntfIndex++;
                }
                while (IntfIndex != stage1);
            }

            int stage2 = (FKnownCertificates.Count - 1);
            IntfIndex = 0;
            if (IntfIndex <= stage2)
            {
                stage2++;
                do
                {
                    StorageIndex = (FKnownCertificates[IntfIndex] as TElCustomCertStorage).GetIssuerCertificate(Certificate);
                    if (StorageIndex != -1)
                    {
                        _result = (FKnownCertificates[IntfIndex] as TElCustomCertStorage)[StorageIndex];
                        return _result;
                    }

                    IntfIndex++;
                }
                while (IntfIndex != stage2);
            }

            return _result;
        }

        /// <summary>
        /// Linear scan comparing with Certificate.Equals. Returns the first matching index, or -1
        /// when nothing matches or the storage is empty.
        /// </summary>
        protected internal int FindCertificateInStorage(TElX509Certificate Certificate, TElCustomCertStorage Storage)
        {
            int I;
            int _result = -1;
            int stage1 = (Storage.Count - 1);
            I = 0;
            if (I <= stage1)
            {
                stage1++;
                do
                {
                    if (Certificate.Equals(Storage[I]))
                    {
                        _result = I;
                        return _result;
                    }
                    I++;
                }
                while (I != stage1);
            }

            return _result;
        }

        /// <summary>
        /// True when Equals matches the certificate in any blocked storage; an empty blocked list
        /// blocks nothing.
        /// </summary>
        protected internal bool CertificateIsBlocked(TElX509Certificate Certificate)
        {
            TElX509CertificateValidator validator = this;
            int IntfIndex;
            bool _result = false;
            int stage1 = (FBlockedCertificates.Count - 1);
            IntfIndex = 0;
            if (IntfIndex <= stage1)
            {
                stage1++;
                do
                {
                    if (validator.FindCertificateInStorage(Certificate, FBlockedCertificates[IntfIndex] as TElCustomCertStorage) != -1)
                    {
                        _result = true;
                        return _result;
                    }

                    IntfIndex++;
                }
                while (IntfIndex != stage1);
            }

            return _result;
        }

        /// <summary>
        /// Applies one OCSP response to Certificate. Found reports whether the response holds an
        /// entry for this certificate and CA; when it does not, Validity and Reason are left
        /// unchanged.
        /// </summary>
        protected internal void CheckOCSPResponse(TElOCSPResponse Response, TElCustomCertStorage AdditionalCertificates,
            TElX509Certificate Certificate, TElX509Certificate CACertificate, DateTime ValidityMoment,
            ref TSBBoolean Found, ref TSBCertificateValidity Validity, ref int Reason)
        {
            TElX509CertificateValidator validator = this;
            TElOCSPSingleResponse LocalResp;
            int I = Response.FindResponse(Certificate, CACertificate);
            Found = (TSBBoolean)(I != -1);
            if ((bool)Found)
            {
                // The response is recorded as used before its signer is checked, so
                // UsedOCSPResponses also lists responses that fail.
                validator.AddUsedOCSPResponse(Response);
                // A response whose signer cannot be validated makes the certificate invalid with
                // bit 256 and error 2001. The entry's status is still read below and may add bit
                // 2.
                if (!validator.ValidateOCSP(AdditionalCertificates, Certificate, CACertificate, Response, ValidityMoment, ref Reason))
                {
                    TriggerOCSPError(Certificate, "", null, 2001);
                    Validity = TSBCertificateValidity.cvInvalid;
                    Reason |= 256;
                }

                LocalResp = Response[I];
                // Any nonzero CertStatus counts against the certificate: error 2005, cvInvalid and
                // bit 2.
                if (LocalResp.CertStatus != 0)
                {
                    TriggerOCSPError(Certificate, "", null, 2005);
                    Validity = TSBCertificateValidity.cvInvalid;
                    Reason |= 2;
                }
            }
        }

        /// <summary>
        /// OCSP revocation check for one chain step. A matching response among FKnownOCSPResponses
        /// is used without network access; otherwise each OCSP location in the certificate's
        /// authority information access is queried in turn. OcspExistsForCert tells
        /// InternalValidate whether OCSP was available at all, which the MandatoryRevocationCheck
        /// rule needs.
        /// </summary>
        protected internal void PerformOCSPCheck(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate,
            TElX509Certificate CACertificate, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
            ref int Reason, ref TSBBoolean OcspExistsForCert)
        {
            TElX509CertificateValidator validator = this;
            TElOCSPClient Client = null;
            TElOCSPResponse nonLocalResponse;
            int code;
            int I;
            TElAccessDescription Description;
            string Location = "";
            bool Failed;
            short httpRespCode = 0;
            byte[] httpRespData = null;
            TElMemoryCertStorage Intf1;
            TElMemoryCertStorage Intf2;
            TSBBoolean OCSPfromTrustedSigner = default(TSBBoolean);
            TElOCSPResponse Response;

            OcspExistsForCert = (TSBBoolean)false;
            Response = validator.FindMatchingOCSP(Certificate, CACertificate, FKnownOCSPResponses, ValidityMoment);
            if (Response != null)
            {
                // For a known response, the Found flag from CheckOCSPResponse is not examined,
                // because FindMatchingOCSP already required an entry for this certificate and CA.
                validator.CheckOCSPResponse(Response, AdditionalCertificates, Certificate, CACertificate, ValidityMoment, ref OCSPfromTrustedSigner, ref Validity, ref Reason);
                TriggerAfterOCSPResponseUse(Certificate, CACertificate, Response);
                OcspExistsForCert = (TSBBoolean)true;
            }
            else if ((Certificate.Extensions != null) && (Certificate.Extensions.AuthorityInformationAccess != null) && ((Certificate.Extensions.Included & 8192) != 0) && (Certificate.Extensions.AuthorityInformationAccess.Count > 0))
            {
                // Failed stays true when no OCSP location exists. Each OCSP entry sets it false,
                // and only a request that returns a response without making the certificate
                // invalid sets it back to true. After the loop it therefore reflects the last OCSP
                // entry handled.
                Failed = true;
                int stage1 = (Certificate.Extensions.AuthorityInformationAccess.Count - 1);
                I = 0;
                if (I <= stage1)
                {
                    stage1++;
                    do
                    {
                        Description = Certificate.Extensions.AuthorityInformationAccess[I];
                        // Only access descriptions whose method is the OCSP access OID are
                        // queried.
                        if (SBUtils.__Global.CompareContent(Description.AccessMethod, SBConstants.__Global.SB_OID_ACCESS_METHOD_OCSP))
                        {
                            OcspExistsForCert = (TSBBoolean)true;
                            Failed = false;
                            Location = Description.AccessLocation.UniformResourceIdentifier;
                            // The cached or manager-supplied client is offered to the
                            // OnBeforeOCSPClientUse handler, which may replace it or set it to
                            // null.
                            Client = validator.GetOCSPClient(Location);
                            TriggerBeforeOCSPClientUse(Certificate, CACertificate, Location, ref Client);
                            if (Client != null)
                            {
                                Client.URL = Location;
                                // The client is given fresh storages, one holding only the
                                // certificate and one holding only its CA.
                                Intf1 = new TElMemoryCertStorage();
                                Intf2 = new TElMemoryCertStorage();
                                Intf1.Add(Certificate, false);
                                Intf2.Add(CACertificate, false);
                                Client.CertStorage = Intf1;
                                Client.IssuerCertStorage = Intf2;
                                try
                                {
                                    // An exception from the request is reported as error 2003 and
                                    // turned into a nonzero code, so it follows the same path as a
                                    // failed request.
                                    code = Client.PerformRequest(ref httpRespCode, ref httpRespData);
                                }
                                catch
                                {
                                    TriggerOCSPError(Certificate, Location, Client, 2003);
                                    code = 79878;
                                }

                                // Success needs both a zero result code and a zero httpRespCode
                                // out value. Anything else is error 2003 and leaves Failed false
                                // for this entry.
                                if ((code == 0) && (httpRespCode == 0))
                                {
                                    nonLocalResponse = new TElOCSPResponse();
                                    // With PromoteLongOCSPResponses, the response is parsed again
                                    // from the raw HTTP bytes, and a null buffer loads zero bytes.
                                    // Otherwise the client's parsed Response is copied.
                                    if (FPromoteLongOCSPResponses)
                                        nonLocalResponse.Load(httpRespData, 0, (httpRespData != null) ? httpRespData.Length : 0);
                                    else
                                        nonLocalResponse.Assign(Client.Response);
                                    validator.CheckOCSPResponse(nonLocalResponse, AdditionalCertificates, Certificate, CACertificate, ValidityMoment, ref OCSPfromTrustedSigner, ref Validity, ref Reason);
                                    // OCSPfromTrustedSigner receives CheckOCSPResponse's Found
                                    // flag, so it is false when the server's response has no entry
                                    // for this certificate and CA. That case gives error 2004,
                                    // cvInvalid and bit 256.
                                    if (!(bool)OCSPfromTrustedSigner)
                                    {
                                        TriggerOCSPError(Certificate, Location, Client, 2004);
                                        Validity = TSBCertificateValidity.cvInvalid;
                                        Reason |= 256;
                                    }

                                    TriggerAfterOCSPResponseUse(Certificate, CACertificate, nonLocalResponse);
                                    // Once the certificate is invalid the method returns at once,
                                    // so later OCSP locations are not tried and the final Failed
                                    // check is skipped.
                                    if (Validity == TSBCertificateValidity.cvInvalid)
                                        return;
                                    // Marks this location as answered; the loop still goes on to
                                    // any further OCSP locations.
                                    Failed = true;
                                }
                                else
                                    TriggerOCSPError(Certificate, Location, Client, 2003);
                            }
                            else
                                TriggerOCSPError(Certificate, Location, Client, 2002);
                        }

                        I++;
                    }
                    while (I != stage1);
                }

                // Trace: with two OCSP locations where the first answers and the second has no
                // client, Failed ends false. Error 2004 and bit 256 are then added, and the
                // certificate becomes invalid only if MandatoryOCSPCheck is set. With no OCSP
                // location at all, nothing is reported here.
                if (!Failed)
                {
                    TriggerOCSPError(Certificate, Location, Client, 2004);
                    Reason |= 256;
                    if (validator.MandatoryOCSPCheck)
                        Validity = TSBCertificateValidity.cvInvalid;
                }
            }
        }
        /* TElX509CertificateValidator.PerformOCSPCheck */

        protected internal void PerformCRLCheck(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate,
            TElX509Certificate CACertificate, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
            ref int Reason, ref TSBBoolean CrlExistsForCert)
        {
            // CRL revocation check for one chain step: it obtains CRLs through RetrieveCRLs,
            // verifies each one, and looks the certificate up in the verified ones.
            TElX509CertificateValidator validator = this;
            // CrlExistsForCert reflects only whether the certificate carries a CRL distribution
            // points extension, not whether a CRL was obtained.
            CrlExistsForCert = (TSBBoolean)((Certificate.Extensions != null) && (Certificate.Extensions.CRLDistributionPoints != null) &&
                ((Certificate.Extensions.Included & 4096) != 0));
            int I, Idx;
            // A fresh storage that RetrieveCRLs fills for this certificate. It starts empty, which
            // RetrieveCRLs relies on when deciding whether to raise OnCRLNeeded.
            TElCustomCRLStorage Storage = new TElMemoryCRLStorage();
            TElCertificateRevocationList Crl;
            TElRevocationItem Item;
            bool CRLValid;
            string Location;
            try
            {
                // RetrieveCRLs throws EElValidationFailedInternalError only when MandatoryCRLCheck
                // is set and some distribution point yields no CRL; that ends the check with
                // cvInvalid and bit 128. The returned location is used in the error reports below.
                Location = validator.RetrieveCRLs(Certificate, CACertificate, Storage, ValidityMoment);
            }
            catch (EElValidationFailedInternalError)
            {
                Validity = TSBCertificateValidity.cvInvalid;
                Reason |= 128;
                return;
            }

            int stage2 = (Storage.Count - 1);
            I = 0;
            if (I <= stage2)
            {
                stage2++;
                do
                {
                    Crl = Storage[I];
                    // Every CRL is recorded as used, including ones whose signature or signer
                    // fails.
                    validator.AddUsedCRL(Crl);
                    // ValidateCRL checks the CRL signature and its signer; only a CRL that passes
                    // is searched for the certificate.
                    if (validator.ValidateCRL(AdditionalCertificates, Crl, ValidityMoment, ref Reason))
                    {
                        try
                        {
                            // A listed entry revokes the certificate unless its extensions
                            // (Included bit 1) carry a reason code that is marked RemoveFromCRL or
                            // equals 256.
                            Idx = Crl.IndexOf(Certificate);
                            if (Idx > -1)
                            {
                                Item = Crl[Idx];
                                CRLValid = true;
                                if ((Item.Extensions.Included & 1) == 1)
                                    CRLValid = !Item.Extensions.ReasonCode.RemoveFromCRL &&
                                        !(Item.Extensions.ReasonCode.Reason == 256);
                                if (CRLValid)
                                {
                                    // Revocation gives error 1005, cvInvalid and bit 2, and no
                                    // further CRLs are examined.
                                    TriggerCRLError(Certificate, Location, null, 1005);
                                    Validity = TSBCertificateValidity.cvInvalid;
                                    Reason |= 2;
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            // The finally block raises OnAfterCRLUse for every verified CRL,
                            // including when the break above leaves the loop.
                            TriggerAfterCRLUse(Certificate, CACertificate, Crl);
                        }

                    }
                    else
                    {
                        // A CRL that fails verification gives error 1001 with bit 128. Without
                        // MandatoryCRLCheck, the remaining CRLs are still tried and validity is
                        // unchanged.
                        TriggerCRLError(Certificate, Location, null, 1001);
                        Reason |= 128;
                        if (validator.MandatoryCRLCheck)
                        {
                            Validity = TSBCertificateValidity.cvInvalid;
                            break;
                        }

                    }

                    I++;
                }
                while (I != stage2);
            }

        }
        /* TElX509CertificateValidator.PerformCRLCheck */

        protected internal void RemoveCertificateFromChecked(TElX509Certificate Certificate)
        {
            TElX509CertificateValidator validator = this;
            // Drops a certificate from the checked cache so it no longer counts as trusted; a
            // certificate that is not in the cache is ignored.
            int Idx = validator.FindCertificateInStorage(Certificate, FCheckedCertificates);
            if (Idx != -1)
                FCheckedCertificates.Remove(Idx);
        }

        /// <summary>
        /// The handler receives the retriever by reference and may replace it or set it to null
        /// before RetrieveCRLs uses it.
        /// </summary>
        protected internal virtual void TriggerBeforeCRLRetrieverUse(TElX509Certificate Certificate,
            TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever)
        {
            if (FOnBeforeCRLRetrieverUse != null)
                FOnBeforeCRLRetrieverUse(this, Certificate, CACertificate, NameType, Location, ref Retriever);
        }

        protected internal virtual void TriggerBeforeOCSPClientUse(TElX509Certificate Certificate,
            TElX509Certificate CACertificate, string OCSPLocation, ref TElOCSPClient Client)
        {
            if (FOnBeforeOCSPClientUse != null)
                FOnBeforeOCSPClientUse(this, Certificate, CACertificate, OCSPLocation, ref Client);
        }

        protected internal virtual void TriggerBeforeValidation(TElX509Certificate Certificate)
        {
            if (FOnBeforeCertificateValidation != null)
                FOnBeforeCertificateValidation(this, Certificate);
        }

        /// <summary>
        /// The handler may change Validity and Reason and, through DoContinue, decide whether the
        /// chain walk goes on; callers set DoContinue before the call.
        /// </summary>
        protected internal virtual void TriggerAfterValidation(TElX509Certificate Certificate, TElX509Certificate CACertificate,
            ref TSBCertificateValidity Validity, ref int Reason, ref TSBBoolean DoContinue)
        {
            if (FOnAfterCertificateValidation != null)
                FOnAfterCertificateValidation(this, Certificate, CACertificate, ref Validity, ref Reason, ref DoContinue);
        }

        /// <summary>
        /// CACertificate is reset to null first, so without a handler the caller sees no CA.
        /// </summary>
        protected internal virtual void TriggerCACertificateNeeded(TElX509Certificate Certificate, ref TElX509Certificate CACertificate)
        {
            CACertificate = null;
            if (FOnCACertificateNeeded != null)
                FOnCACertificateNeeded(this, Certificate, ref CACertificate);
        }

        /// <summary>
        /// The handler may fill the storage or replace it through the reference; RetrieveCRLs
        /// copies whatever storage it ends up with.
        /// </summary>
        protected internal virtual void TriggerCRLNeeded(TElX509Certificate Certificate, TElX509Certificate CACertificate,
            ref TElCustomCRLStorage CRLs)
        {
            if (FOnCRLNeeded != null)
                FOnCRLNeeded(this, Certificate, CACertificate, ref CRLs);
        }

        protected internal virtual void TriggerCRLRetrieved(TElX509Certificate Certificate, TElX509Certificate CACertificate,
            TSBGeneralName NameType, string Location, TElCertificateRevocationList CRL)
        {
            if (FOnCRLRetrieved != null)
                FOnCRLRetrieved(this, Certificate, CACertificate, NameType, Location, CRL);
        }

        protected internal virtual void TriggerAfterCRLUse(TElX509Certificate Certificate, TElX509Certificate CACertificate,
            TElCertificateRevocationList CRL)
        {
            if (FOnAfterCRLUse != null)
                FOnAfterCRLUse(this, Certificate, CACertificate, CRL);
        }

        protected internal virtual void TriggerAfterOCSPResponseUse(TElX509Certificate Certificate, TElX509Certificate CACertificate,
            TElOCSPResponse Response)
        {
            if (FOnAfterOCSPResponseUse != null)
                FOnAfterOCSPResponseUse(this, Certificate, CACertificate, Response);
        }

        /// <summary>
        /// CRL error codes as raised by the callers: 1001 for a CRL failing ValidateCRL, 1002 when
        /// no retriever is available, 1003 when GetCRL throws, 1004 when a mandatory distribution
        /// point yields no CRL, and 1005 when a CRL lists the certificate.
        /// </summary>
        protected internal virtual void TriggerCRLError(TElX509Certificate Certificate, string Location,
            TElCustomCRLRetriever Retriever, int ErrorCode)
        {
            if (FOnCRLError != null)
                FOnCRLError(this, Certificate, Location, Retriever, ErrorCode);
        }

        /// <summary>
        /// OCSP error codes as raised by the callers: 2001 when ValidateOCSP rejects the signer,
        /// 2002 when no client is available, 2003 when the request throws or fails, 2004 when a
        /// response lacks the certificate or no location was answered, and 2005 for a nonzero
        /// CertStatus.
        /// </summary>
        protected internal virtual void TriggerOCSPError(TElX509Certificate Certificate, string Location,
            TElOCSPClient Client, int ErrorCode)
        {
            if (FOnOCSPError != null)
                FOnOCSPError(this, Certificate, Location, Client, ErrorCode);
        }

        /// <summary>
        /// Returns the first response in OCSPResponses that has an embedded signer, an entry for
        /// this certificate and CA, an acceptable signer and acceptable timing, or null when none
        /// qualifies. The signer is acceptable when it equals CACertificate, or when its issuer RDN
        /// equals CACertificate's subject, it has Included bit 2048, and its only extended key
        /// usage is OCSPSigning.
        /// </summary>
        protected internal TElOCSPResponse FindMatchingOCSP(TElX509Certificate Certificate, TElX509Certificate CACertificate,
            ArrayList OCSPResponses, DateTime ValidityMoment)
        {
            int I, J;
            TElOCSPResponse Response;
            TElX509Certificate Signer;
            TElOCSPSingleResponse SResponse;
            DateTime ThisUpdate, NextUpdate;
            TElOCSPResponse _result = null;
            int stage1 = (OCSPResponses.Count - 1);
            I = 0;
            if (I <= stage1)
            {
                stage1++;
                do
                {
                    Response = OCSPResponses[I] as TElOCSPResponse;
                    /* Find a certificate that has signed this response */
                    Signer = Response.GetSignerCertificate();
                    if (Signer != null)
                    {
                        /* Get single response */
                        J = Response.FindResponse(Certificate, CACertificate);
                        if (J != -1)
                            SResponse = Response[J];
                        else
                            SResponse = null;
                        if (SResponse != null)
                        {
                            NextUpdate = SResponse.NextUpdate;
                            // Timing passes in three cases, with grace G =
                            // RevocationMomentGracePeriod seconds. First, ThisUpdate is later than
                            // ValidityMoment - G. Second, NextUpdate is set and ValidityMoment
                            // lies in ThisUpdate..NextUpdate. Third, NextUpdate is unset (equal to
                            // FromOADate(0)) and ValidityMoment lies in ThisUpdate..ThisUpdate +
                            // G. With G = 60, a ThisUpdate 30 s before the moment passes the first
                            // case; a ThisUpdate 120 s before with no NextUpdate fails all three.
                            ThisUpdate = SResponse.ThisUpdate;
                            /* Validate */
                            if (
                                ((CACertificate.Equals(Signer)) ||
                                ((SBRDN.__Global.CompareRDN(Signer.IssuerRDN, CACertificate.SubjectRDN)) &&
                                    ((Signer.Extensions.Included & 2048) == 2048) &&
                                    (Signer.Extensions.ExtendedKeyUsage.OCSPSigning) &&
                                    (Signer.Extensions.ExtendedKeyUsage.TotalUsageCount == 1))) &&
                                (
                                    (ThisUpdate > ValidityMoment.AddSeconds(-FRevocationMomentGracePeriod)) ||
                                    ((NextUpdate != DateTime.FromOADate(0.0)) &&
                                     (ValidityMoment >= ThisUpdate) &&
                                     (ValidityMoment <= NextUpdate)) ||
                                    ((NextUpdate == DateTime.FromOADate(0.0)) &&
                                     (ValidityMoment >= ThisUpdate) &&
                                     (ValidityMoment < ThisUpdate.AddSeconds(FRevocationMomentGracePeriod)))
                                )
                                )
                            {
                                _result = Response;
                                return _result;
                            }

                        }
                    }
                    I++;
                }
                while (I != stage1);
            }

            return _result;
        }

        /// <summary>Supplements the CRLs passed to provided TElCustomCRLStorage object</summary>
        protected internal string RetrieveCRLs(TElX509Certificate Certificate, TElX509Certificate CACertificate,
            TElCustomCRLStorage Storage, DateTime ValidityMoment)
        {
            // Builds the CRL set for one certificate. For each distribution point, a CRL is sought
            // in the shared cache, then in the known storages, and is fetched through a retriever
            // only when none is found or the one found has expired; one CRL per point is enough.
            // The return value is the location of the most recent fetch attempt if that fetch
            // produced a CRL, otherwise an empty string.
            TElX509CertificateValidator validator = this;
            TElCustomCRLRetriever Retriever = null;
            int I;
            int J;
            int K;
            bool CRLObtained;
            string URL = "";
            TElDistributionPoint Point;
            TElGeneralName Name;
            int Count;
            TElGeneralNames dp_names;
            TElCertificateRevocationList Temp;
            TElCustomCRLStorage CRLs;
            TElRDNConverter Converter;
            string _result = "";
            CRLs = new TElMemoryCRLStorage();
            Retriever = null;
            if ((Certificate.Extensions != null) && (Certificate.Extensions.CRLDistributionPoints != null) && ((Certificate.Extensions.Included & 4096) != 0))
            {
                Count = Certificate.Extensions.CRLDistributionPoints.Count;
                int stage1 = (Count - 1);
                I = 0;
                if (I <= stage1)
                {
                    stage1++;
                    do
                    {
                        Point = Certificate.Extensions.CRLDistributionPoints[I];
                        if (Point != null)
                        {
                            // Names come from the point's distribution point name, or from its CRL
                            // issuer when the name is absent or empty. A point with neither is
                            // skipped and never counts as a retrieval failure.
                            if ((Point.Name != null) && (Point.Name.Count > 0))
                                dp_names = Point.Name;
                            else if ((Point.CRLIssuer != null) && (Point.CRLIssuer.Count > 0))
                                dp_names = Point.CRLIssuer;
                            else
                                dp_names = null;
                            if (dp_names != null)
                            {
                                CRLObtained = false;
                                J = 0;
                                while (true)
                                {
                                    if (J >= dp_names.Count)
                                    {
                                        break;
                                    }

                                    Name = dp_names[J];
                                    if (Name != null)
                                    {
                                        /* trying to find CRL in internal CRLCache */
                                        FCRLManager.PurgeExpiredCRLs();
                                        // Expired entries are purged from the shared cache before
                                        // each lookup, and the cache is searched with
                                        // FindMatchingCRL's selection rule.
                                        Temp = validator.FindMatchingCRL(Certificate, Point, FCRLManager.CRLCache, ValidityMoment);
                                        /* looking for CRL in known CRLs */
                                        if (Temp == null)
                                        {
                                            // Known CRL storages are tried in registration order,
                                            // and the first one yielding a match stops the search.
                                            int stage2 = (FKnownCRLs.Count - 1);
                                            K = 0;
                                            if (K <= stage2)
                                            {
                                                stage2++;
                                                do
                                                {
                                                    Temp = validator.FindMatchingCRL(Certificate, Point, FKnownCRLs[K] as TElCustomCRLStorage,
                                                    ValidityMoment);
                                                    if (Temp != null)
                                                    {
                                                        break;
                                                    }

                                                    K++;
                                                }
                                                while (K != stage2);
                                            }

                                        }

                                        // A CRL is fetched again when none was found or when the
                                        // best one found has a NextUpdate before ValidityMoment.
                                        // Otherwise the cached or known CRL is used directly in
                                        // the else branch.
                                        if ((Temp == null) || (Temp.NextUpdate < ValidityMoment))
                                        {
                                            switch (Name.NameType)
                                            {
                                                // Only URI and directory names give a location;
                                                // other name types leave URL empty, and this name is
                                                // passed over.
                                                case TSBGeneralName.gnUniformResourceIdentifier:
                                                    URL = Name.UniformResourceIdentifier;
                                                    break;
                                                case TSBGeneralName.gnDirectoryName:
                                                    // A directory name is turned into a comma-separated
                                                    // DN string, which becomes the location handed to
                                                    // the retriever and to the events.
                                                    Converter = new TElRDNConverter();
                                                    try
                                                    {
                                                        Converter.Separator = ",";
                                                        Converter.InsertSeparatorPrefix = false;
                                                        URL = Converter.SaveToDNString(Name.DirectoryName);
                                                    }
                                                    finally
                                                    {
                                                        object tmpObject = Converter;
                                                        SBUtils.__Global.FreeAndNil(ref tmpObject);
                                                        Converter = tmpObject as TElRDNConverter;
                                                    }

                                                    break;
                                                default:
                                                    URL = "";
                                                    break;
                                            }

                                            if (URL != "")
                                            {
                                                _result = URL;
                                                Retriever = validator.GetCRLRetriever(Name.NameType);
                                                // The retriever comes from GetCRLRetriever, so it is
                                                // null in offline mode unless the
                                                // OnBeforeCRLRetrieverUse handler supplies one.
                                                TriggerBeforeCRLRetrieverUse(Certificate, CACertificate, Name.NameType, URL, ref Retriever);
                                                if (Retriever != null)
                                                {
                                                    try
                                                    {
                                                        // A retriever that throws is reported as error 1003
                                                        // and treated as returning no CRL.
                                                        Temp = Retriever.GetCRL(Certificate, CACertificate, Name.NameType, URL);
                                                    }
                                                    catch
                                                    {
                                                        Temp = null;
                                                        TriggerCRLError(Certificate, URL, Retriever, 1003);
                                                    }

                                                }
                                                else
                                                    TriggerCRLError(Certificate, URL, null, 1002);
                                                // When Temp is set here, OnCRLRetrieved fires, the
                                                // CRL joins the shared cache for later validations,
                                                // it is added to Storage, and the break ends the
                                                // name loop for this point.
                                                if (Temp != null)
                                                {
                                                    TriggerCRLRetrieved(Certificate, CACertificate, Name.NameType, URL, Temp);
                                                    FCRLManager.CRLCache.Add(Temp);
                                                    Storage.Add(Temp);
                                                    CRLObtained = true;
                                                    break;
                                                }
                                                else
                                                    _result = "";
                                            }

                                        }
                                        else
                                        {
                                            // A current CRL from the cache or a known storage is
                                            // used directly, and the remaining names of this point
                                            // are not tried.
                                            Storage.Add(Temp);
                                            CRLObtained = true;
                                            break;
                                        }

                                    } // if (Name != NULL)
                                    J++;
                                }
                                // With MandatoryCRLCheck, a point whose names all failed reports
                                // error 1004 and aborts retrieval with an exception, which
                                // PerformCRLCheck turns into cvInvalid and bit 128. Later points
                                // are not tried.
                                if ((!CRLObtained) && (validator.MandatoryCRLCheck))
                                {
                                    _result = "";
                                    TriggerCRLError(Certificate, "", null, 1004);
                                    throw new EElValidationFailedInternalError("CRL Retrieval failed from " + URL);
                                }

                            } // if (dp_names != NULL)
                        } // if (Point != NULL)
                        I++;
                    }
                    while (I != stage1);
                }
            }
            // When no distribution point produced a CRL, including when the certificate has no
            // distribution points, OnCRLNeeded is raised with an empty local storage, and every
            // CRL the handler supplies is copied into Storage.
            if (Storage.Count == 0)
            {
                TriggerCRLNeeded(Certificate, CACertificate, ref CRLs);
                int stage2 = (CRLs.Count - 1);
                K = 0;
                if (K <= stage2)
                {
                    stage2++;
                    do
                    {
                        Storage.Add(CRLs[K]);
                        K++;
                    }
                    while (K != stage2);
                }

            }

            return _result;
        }

        /// <summary>Validates OCSP response issuer's certificate</summary>
        protected internal bool ValidateOCSP(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate,
            TElX509Certificate CACertificate, TElOCSPResponse Response, DateTime ValidityMoment, ref int Reason)
        {
            // Decides whether the response's signer is acceptable for this CA. Reason may gain
            // bits from the signer's own validation, plus bit 1024 when a delegated signer's key
            // usage falls short.
            TSBCertificateValidity SignerValidity = default(TSBCertificateValidity);
            TElX509Certificate Signer;
            bool FromCACert;
            TElX509CertificateValidator validator = this;
            bool _result = false;
            // Recursion guard: a response already being validated higher up makes this call return
            // false at once.
            if (FValidationStack.IndexOf(Response) > -1)
            {
                SignerValidity = TSBCertificateValidity.cvStorageError;
                return _result;
            }

            FValidationStack.Add(Response);
            try
            {
                // When the CA itself signed the response, the CA is used directly and FromCACert
                // stays false, so none of the delegated-signer checks below apply. Otherwise the
                // response's embedded signer is used only if its issuer RDN equals the CA's
                // subject RDN, and FromCACert is set to true.
                if (Response.IsSignerCertificate(CACertificate))
                {
                    Signer = CACertificate;
                    FromCACert = false;
                }
                else
                {
                    Signer = Response.GetSignerCertificate();
                    if ((Signer != null) && (!SBRDN.__Global.CompareRDN(Signer.IssuerRDN, CACertificate.SubjectRDN)))
                        Signer = null;
                    FromCACert = true;
                }

                if (Signer != null)
                {
                    // A signature that does not verify against the chosen signer returns false; a
                    // null signer also ends with false.
                    if (Response.Validate(Signer) != TSBCMSSignatureValidity.csvValid)
                        return _result;
                    // A signer found in a trusted storage or the checked cache is accepted without
                    // chain or key-usage checks.
                    if (validator.CheckIfTrusted(Signer))
                        _result = true;
                    else
                    {
                        // Otherwise the signer is validated as a chain of its own, sharing the CA
                        // lookup and cache state. When the signer is already under validation
                        // further up, InternalValidate is skipped and SignerValidity keeps its
                        // default value.
                        if (!validator.CertificatePresentInStack(Signer))
                            validator.InternalValidate(Signer, AdditionalCertificates, false, false, ValidityMoment, ref SignerValidity, ref Reason);
                        _result = SignerValidity == TSBCertificateValidity.cvOk;
                        if (_result)
                        {
                            if (FromCACert)
                            {
                                // A delegated signer needs DigitalSignature or NonRepudiation when
                                // KeyUsage is present, and must carry ExtendedKeyUsage (bit 2048)
                                // with OCSPSigning. A missing KeyUsage extension passes.
                                if ((Signer.Extensions.Included & 4) == 4)
                                    if (!Signer.Extensions.KeyUsage.DigitalSignature && !Signer.Extensions.KeyUsage.NonRepudiation)
                                    {
                                        SignerValidity = TSBCertificateValidity.cvInvalid;
                                        Reason |= 1024;
                                        _result = false;
                                    }

                                if (((Signer.Extensions.Included & 2048) != 2048) ||
                                        (!Signer.Extensions.ExtendedKeyUsage.OCSPSigning))
                                {
                                    SignerValidity = TSBCertificateValidity.cvInvalid;
                                    Reason |= 1024;
                                    _result = false;
                                }

                            }

                        }

                    }
                }
            }
            finally
            {
                FValidationStack.Remove(Response);
            }

            return _result;
        }

        /// <summary>
        /// Verifies a CRL before it is used. The signer is located by the CRL's issuer name through
        /// FindSignerCertificate, and a missing signer or a failed signature check returns false. A
        /// signer from the checked cache, the chain storage or a trusted storage is accepted as is.
        /// Any other signer must pass InternalValidate and, when Included bit 4 is set, have the
        /// CRLSign key usage; otherwise bit 1024 is added.
        /// </summary>
        protected internal bool ValidateCRL(TElCustomCertStorage AdditionalCertificates, TElCertificateRevocationList CRL,
            DateTime ValidityMoment, ref int Reason)
        {
            TSBBoolean SignerTrusted = default(TSBBoolean);
            TSBCertificateValidity SignerValidity = default(TSBCertificateValidity);
            TElX509CertificateValidator validator = this;
            TElX509Certificate Signer;
            bool _result = false;
            // Recursion guard shared with InternalValidate and ValidateOCSP: a CRL already under
            // validation returns false.
            if (FValidationStack.IndexOf(CRL) > -1)
            {
                SignerValidity = TSBCertificateValidity.cvStorageError;
                return _result;
            }

            FValidationStack.Add(CRL);
            try
            {
                Signer = validator.FindSignerCertificate(AdditionalCertificates, CRL.Issuer, ref SignerTrusted);
                if (Signer != null)
                {
                    // Any result of CRL.Validate other than 0 is treated as a failed signature.
                    if (CRL.Validate(Signer) != 0)
                        return _result;
                    if (!(bool)SignerTrusted)
                    {
                        // A signer already on the validation stack is not validated again, which
                        // leaves SignerValidity at its default value.
                        if (!validator.CertificatePresentInStack(Signer))
                            validator.InternalValidate(Signer, AdditionalCertificates, false, false, ValidityMoment, ref SignerValidity, ref Reason);
                        _result = SignerValidity == TSBCertificateValidity.cvOk;
                        if (_result)
                        {
                            if (((Signer.Extensions.Included & 4) == 4) &&
                                (!Signer.Extensions.KeyUsage.CRLSign))
                            {
                                SignerValidity = TSBCertificateValidity.cvInvalid;
                                Reason |= 1024;
                                _result = false;
                            }

                        }

                    }
                    else /* the certificate is supposed to be trusted, so we won't bother calculating any certificate paths */
                        _result = true;
                }
            }
            finally
            {
                FValidationStack.Remove(CRL);
            }

            return _result;
        }
        /* TElX509CertificateValidator.ValidateCRL */

        protected internal void InternalValidate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates,
            bool CompleteChainValidation, bool ResetCertificateCache, DateTime ValidityMoment,
            ref TSBCertificateValidity Validity, ref int Reason)
        {
            // Walks from Certificate to its issuers, one certificate per loop step. Validity and
            // Reason take the target's own result; a later step that is not cvOk turns Validity
            // into cvChainUnvalidated, and its Reason bits are ORed in. The walk ends at a
            // self-signed certificate, at a missing CA, at a trusted point when
            // ForceCompleteChainValidationForTrusted is off, when DoContinue is false, or at an
            // invalid step without CompleteChainValidation.
            TElX509CertificateValidator validator = this;
            TElX509Certificate Cert;
            TElX509Certificate CACert;
            TSBBoolean trusted = default(TSBBoolean);
            // Clearing the checked cache forces every certificate, including ones accepted in
            // earlier calls, to be validated again instead of being treated as trusted.
            if (ResetCertificateCache)
                FCheckedCertificates.Clear();
            if (Certificate == null)
            {
                Validity = TSBCertificateValidity.cvStorageError;
                return;
            }

            // A certificate already being validated further up the stack, for example while a CRL
            // or OCSP signer is checked, is reported as cvStorageError instead of recursing.
            if (FValidationStack.IndexOf(Certificate) > -1)
            {
                Validity = TSBCertificateValidity.cvStorageError;
                return;
            }

            FValidationStack.Add(Certificate);
            try
            {
                Cert = Certificate;
                // Certificates carried in the target's Chain become candidates for FindCA and are
                // treated there as trusted issuers.
                if (Certificate.Chain != null)
                    FChainCertificates.ImportFrom(Certificate.Chain, false);
                // Each step works on CertValidity and CertReason for the current certificate.
                // InvNotReported set to true means the remaining checks for that certificate are
                // skipped.
                for (;;)
                {
                    if (Cert == null)
                    {
                        break;
                    }

                    TriggerBeforeValidation(Cert);
                    validator.AddUsedCertificate(Cert);
                    /* Certificate in blocked list?*/
                    TSBCertificateValidity CertValidity = TSBCertificateValidity.cvOk;
                    int CertReason = 0;
                    bool InvNotReported = false;
                    // A blocked certificate is invalid with bit 2048. Without
                    // ValidateInvalidCertificates, its trust lookup and all later checks are
                    // skipped, so trusted keeps the value left from the previous step.
                    if (validator.CertificateIsBlocked(Cert))
                    {
                        CertValidity = TSBCertificateValidity.cvInvalid;
                        CertReason |= 2048;
                        if (!FValidateInvalidCertificates)
                            InvNotReported = true;
                    } /* Certificate in trusted storage ?*/

                    if (!InvNotReported)
                        trusted = (TSBBoolean)validator.CheckIfTrusted(Cert);
                    // An untrusted certificate always gets the period check, and a trusted one
                    // only with CheckValidityPeriodForTrusted. A trusted certificate that is
                    // within its period, or that skips the period check, is accepted without
                    // signature or revocation checks.
                    if (!InvNotReported && (!(bool)trusted || validator.CheckValidityPeriodForTrusted))
                    {
                        validator.CheckValidityPeriod(Cert, ValidityMoment, ref CertValidity, ref CertReason);
                        if ((bool)trusted && CertValidity == TSBCertificateValidity.cvOk)
                            InvNotReported = true;
                    }
                    else
                        InvNotReported = true;

                    // Without ValidateInvalidCertificates, a certificate outside its validity
                    // period skips the signature and revocation checks.
                    if ((CertValidity == TSBCertificateValidity.cvInvalid) && (!FValidateInvalidCertificates))
                        InvNotReported = true;

                    // A self-signed certificate ends the chain. A trusted one ends it too, unless
                    // ForceCompleteChainValidationForTrusted is set (the default). Otherwise the
                    // CA comes from FindCA, which also overwrites trusted with the CA's trust
                    // state, and failing that from OnCACertificateNeeded.
                    if (Cert.SelfSigned || ((bool)trusted && !FForceCompleteChainValidationForTrusted))
                        CACert = null;
                    else
                    {
                        CACert = validator.FindCA(AdditionalCertificates, Cert, ref trusted);
                        if (CACert == null)
                            TriggerCACertificateNeeded(Cert, ref CACert);
                    }

                    if (!InvNotReported)
                    {
                        if (Cert.SelfSigned)
                        {
                            // A self-signed certificate is checked against its own key: a trusted
                            // one becomes cvOk, an untrusted one cvSelfSigned, and a failed
                            // signature gives bit 16.
                            if (Cert.Validate())
                                if ((bool)trusted)
                                    CertValidity = TSBCertificateValidity.cvOk;
                                else
                                    CertValidity = TSBCertificateValidity.cvSelfSigned;
                            else
                            {
                                CertReason |= 16;
                                CertValidity = TSBCertificateValidity.cvInvalid;
                            }

                            if (FImplicitlyTrustSelfSignedCertificates && (CertValidity == TSBCertificateValidity.cvSelfSigned))
                                CertValidity = TSBCertificateValidity.cvOk;
                        }
                        else if (CACert == null)
                        {
                            // No storage and no event handler supplied an issuer, so the
                            // certificate is invalid with bit 32.
                            CertValidity = TSBCertificateValidity.cvInvalid;
                            CertReason |= 32;
                        }
                        else
                        {
                            // 65503 is 65535 minus 32, so this clears bit 32 and any bit above
                            // 65535 before the issuer checks.
                            CertReason &= 65503;
                            /* Does the certificate have extension with the KeyUsage info? */
                            if ((!validator.IgnoreCAKeyUsage) && (CACert.Version >= 3) && ((CACert.Extensions.Included & 4) == 4) &&
                                (!CACert.Extensions.KeyUsage.KeyCertSign))
                            {
                                CertValidity = TSBCertificateValidity.cvInvalid;
                                CertReason |= 64;
                            } /* Check that certificate is signed by the CA */
                            else if (!Cert.ValidateWithCA(CACert))
                            {
                                CertReason |= 16;
                                CertValidity = TSBCertificateValidity.cvInvalid;
                            }

                            // Revocation runs for a certificate that is still valid, or for an
                            // invalid one only with ValidateInvalidCertificates. The CRL check
                            // runs first, and OCSP sees the Validity and Reason it left, so a CRL
                            // revocation skips OCSP unless invalid certificates are validated.
                            TSBBoolean CrlExistsForCert = (TSBBoolean)false;
                            TSBBoolean OcspExistsForCert = (TSBBoolean)false;
                            /* Check CRL if needed */
                            if ((validator.CheckCRL) && ((CertValidity == TSBCertificateValidity.cvInvalid) ? FValidateInvalidCertificates : true))
                                validator.PerformCRLCheck(AdditionalCertificates, Cert, CACert, ValidityMoment, ref CertValidity, ref CertReason, ref CrlExistsForCert);
                            /* Check OCSP if needed */
                            if ((validator.CheckOCSP) && ((CertValidity == TSBCertificateValidity.cvInvalid) ? FValidateInvalidCertificates : true))
                                validator.PerformOCSPCheck(AdditionalCertificates, Cert, CACert, ValidityMoment, ref CertValidity, ref CertReason, ref OcspExistsForCert);
                            // MandatoryRevocationCheck applies only when both specific mandatory
                            // flags are off. It fails the certificate when every revocation source
                            // it offers failed: CRL alone with bit 128, OCSP alone with bit 256,
                            // or both with both bits. Example: a certificate with both sources, a
                            // CRL failure (bit 128) and a good OCSP answer stays valid.
                            if (((!FMandatoryCRLCheck) && (!FMandatoryOCSPCheck)) && (FMandatoryRevocationCheck))
                                if (((bool)CrlExistsForCert && !(bool)OcspExistsForCert && ((CertReason & 128) == 128)) ||
                                    ((bool)OcspExistsForCert && !(bool)CrlExistsForCert && ((CertReason & 256) == 256)) ||
                                    ((bool)OcspExistsForCert && (bool)CrlExistsForCert && ((CertReason & 128) == 128) && ((CertReason & 256) == 256)))
                                {
                                    CertValidity = TSBCertificateValidity.cvInvalid;
                                }

                        }

                    }

                    // DoContinue starts as CertValidity == cvOk, so a failed step ends the walk
                    // unless the OnAfterCertificateValidation handler sets DoContinue to true. The
                    // handler may also rewrite this step's validity and reason.
                    TSBBoolean DoContinue = (TSBBoolean)(CertValidity == TSBCertificateValidity.cvOk);
                    TriggerAfterValidation(Cert, CACert, ref CertValidity, ref CertReason, ref DoContinue);
                    // With trusted set and ForceCompleteChainValidationForTrusted off, this step's
                    // result becomes the final result and the walk stops. Because FindCA rewrites
                    // trusted, this also happens when the CA just found came from the checked
                    // cache, the chain storage or a trusted storage.
                    if ((bool)trusted && !FForceCompleteChainValidationForTrusted)
                    {
                        Validity = CertValidity;
                        Reason = CertReason;
                        break;
                    }

                    // Reference comparison with the target: the target's own validity and reason
                    // become the result, and later steps only add to it.
                    if (Cert == Certificate)
                    {
                        Validity = CertValidity;
                        Reason = CertReason;
                    }
                    else
                    {
                        // A chain step that is not cvOk downgrades the overall result to
                        // cvChainUnvalidated.
                        if (CertValidity != TSBCertificateValidity.cvOk)
                            Validity = TSBCertificateValidity.cvChainUnvalidated;
                        // The bits are ORed into the overall reason.
                        if (CertReason != 0)
                            Reason |= CertReason; // merge reason for non-target certificate
                    }

                    if (!(bool)DoContinue)
                    {
                        break;
                    }

                    // An invalid step lets the walk continue only when the handler asked to go on
                    // and CompleteChainValidation is set.
                    if ((CertValidity == TSBCertificateValidity.cvInvalid) && (!CompleteChainValidation))
                    {
                        break;
                    }

                    // The certificate joins the checked cache only while the overall result is
                    // still cvOk. Otherwise any earlier cache entry for it is removed, so it stops
                    // counting as trusted in later calls.
                    if (Validity == TSBCertificateValidity.cvOk)
                        FCheckedCertificates.Add(Cert, true);
                    else
                        validator.RemoveCertificateFromChecked(Cert);
                    // The CA becomes the next certificate; a null CA ends the loop at its top.
                    Cert = CACert; /* Proceed to the next certificate in chain */
                }
            }
            finally
            {
                // The target leaves the validation stack even when a check throws.
                FValidationStack.Remove(Certificate);
            }

        }
        /* TElX509CertificateValidator.InternalValidate */

        protected internal bool CertificatePresentInStack(TElX509Certificate Cert)
        {
            int I;
            bool _result = false;
            // True when any certificate on the validation stack equals Cert through Equals; CRLs
            // and OCSP responses on the stack are ignored.
            int stage1 = (FValidationStack.Count - 1);
            I = 0;
            if (I <= stage1)
            {
                stage1++;
                do
                {
                    if ((FValidationStack[I] is TElX509Certificate) && (FValidationStack[I] as TElX509Certificate).Equals(Cert))
                    {
                        _result = true;
                        break;
                    }

                    I++;
                }
                while (I != stage1);
            }

            return _result;
        }
        /* TElX509CertificateValidator.CertificatePresentInStack */
        #endregion

        public TElX509CertificateValidator()
            : base()
        {
            // Defaults: CRL and OCSP checks on, all three mandatory flags on, trusted certificates
            // get their validity period checked and their chains fully validated, offline mode
            // off, and a 60-second OCSP grace period.
            FTrustedCertificates = new ArrayList();
            FBlockedCertificates = new ArrayList();
            FKnownCertificates = new ArrayList();
            FKnownCRLs = new ArrayList();
            FKnownOCSPResponses = new ArrayList();
            FCheckedCertificates = new TElMemoryCertStorage();
            FChainCertificates = new TElMemoryCertStorage();
            FUsedCertificates = new TElMemoryCertStorage();
            FUsedCRLs = new TElMemoryCRLStorage();
            FUsedOCSPResponses = new ArrayList();
            FCRLRetrievers = new ArrayList();
            FOCSPClients = new ArrayList();
            FCheckCRL = true;
            FCheckOCSP = true;
            FMandatoryCRLCheck = true;
            FMandatoryOCSPCheck = true;
            FMandatoryRevocationCheck = true;
            FCheckValidityPeriodForTrusted = true;
            FIgnoreCAKeyUsage = false;
            FValidateInvalidCertificates = false;
            FForceCompleteChainValidationForTrusted = true;
            FOfflineMode = false;
            FDisposed = false;
            // The managers come from module-level AddRef helpers rather than being created here;
            // RetrieveCRLs reads and extends FCRLManager.CRLCache.
            FCRLManager = SBCRLStorage.__Global.CRLManagerAddRef();
            FOCSPClientManager = SBOCSPClient.__Global.OCSPClientManagerAddRef();
            FValidationStack = new ArrayList();
            FRevocationMomentGracePeriod = 60;
            FImplicitlyTrustSelfSignedCertificates = false;
            FPromoteLongOCSPResponses = false;
        }

        /// <summary>
        /// Public entry point: resets Validity to cvOk and Reason to 0, clears the chain storage
        /// and the used-item lists, then runs InternalValidate. The checked cache is kept unless
        /// ResetCertificateCache is true.
        /// </summary>
        public void Validate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation,
            bool ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity, ref int Reason)
        {
            TElX509CertificateValidator validator = this;
            Validity = TSBCertificateValidity.cvOk;
            Reason = 0;
            FChainCertificates.Clear();
            validator.ClearUsedValidationInfo();
            validator.InternalValidate(Certificate, AdditionalCertificates, CompleteChainValidation, ResetCertificateCache, ValidityMoment, ref Validity, ref Reason);
        }

        /// <summary>
        /// Convenience form: no additional certificates, the walk stops at the first invalid step,
        /// the checked cache is kept, and the certificate is validated at DateTime.Now, which is
        /// local time.
        /// </summary>
        public void Validate(TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason)
        {
            TElX509CertificateValidator validator = this;
            validator.Validate(Certificate, null, false, false, DateTime.Now, ref Validity, ref Reason);
        }

        /// <summary>
        /// Checks that the certificate may protect mail for EMailAddress, then runs Validate. A
        /// certificate found trusted by CheckIfTrusted skips the address and usage checks. Each
        /// failure calls OnAfterCertificateValidation with DoContinue false and returns unless the
        /// handler sets it to true. Because Validate resets Validity and Reason, a failure recorded
        /// here remains only when the method returns early.
        /// </summary>
        public void ValidateForSMIME(TElX509Certificate Certificate, String EMailAddress, TElCustomCertStorage AdditionalCertificates,
            bool CompleteChainValidation, bool ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
            ref int Reason)
        {
            TElX509CertificateValidator validator = this;
            // The address and each RFC822 name in the certificate are both trimmed and lowered, so
            // the comparison ignores case and surrounding spaces.
            EMailAddress = EMailAddress.Trim().ToLower();
            if (!validator.CheckIfTrusted(Certificate))
            {
                string s;
                int I;
                TElAlternativeNameExtension aext;
                // Match starts true, so a certificate without a subject alternative name (Included
                // bit 64), one without RFC822 entries, or an empty EMailAddress passes the address
                // check. Each RFC822 name found first sets Match false, and a name equal to the
                // address sets it back to true. Example: two RFC822 names where only the second
                // equals the address end with Match true.
                bool Match = true;
                if ((EMailAddress != "") && ((Certificate.Extensions.Included & 64) == 64))
                {
                    aext = Certificate.Extensions.SubjectAlternativeName;
                    if (aext.Content.Count > 0)
                    {
                        I = 0;
                        do
                        {
                            // FindNameByType returns the next index of the given type at or after
                            // I, or -1 when none is left, which ends the loop.
                            I = aext.Content.FindNameByType(TSBGeneralName.gnRFC822Name, I);
                            if (I != -1)
                            {
                                Match = false;
                                s = aext.Content[I].RFC822Name;
                                s = s.Trim().ToLower();
                                if (s == EMailAddress)
                                {
                                    Match = true;
                                    break;
                                }

                                I++;
                            }
                        }
                        while (I != -1);
                    }
                }

                TSBBoolean DoContinue;
                if (Match)
                {
                    bool Checked = false;
                    // With Included bit 4, the key usage must allow DigitalSignature or
                    // NonRepudiation. A failure here sets Checked, so the extended key usage test
                    // is not applied as well.
                    if ((Certificate.Extensions.Included & 4) == 4)
                    if (!Certificate.Extensions.KeyUsage.DigitalSignature && !Certificate.Extensions.KeyUsage.NonRepudiation)
                    {
                        Validity = TSBCertificateValidity.cvInvalid;
                        Reason |= 1024;
                        DoContinue = (TSBBoolean)false;
                        TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                        if (!(bool)DoContinue)
                            return;
                        Checked = true;
                    }

                    // With Included bit 2048, the extended key usage must include EmailProtection.
                    if (!Checked && ((Certificate.Extensions.Included & 2048) == 2048) &&
                        (!Certificate.Extensions.ExtendedKeyUsage.EmailProtection))
                    {
                        Validity = TSBCertificateValidity.cvInvalid;
                        Reason |= 1024;
                        DoContinue = (TSBBoolean)false;
                        TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                        if (!(bool)DoContinue)
                            return;
                    }

                }

                // No matching address gives cvInvalid with bit 512.
                if (!Match)
                {
                    Validity = TSBCertificateValidity.cvInvalid;
                    Reason |= 512;
                    DoContinue = (TSBBoolean)false;
                    TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                    if (!(bool)DoContinue)
                        return;
                }

            }

            validator.Validate(Certificate, AdditionalCertificates, CompleteChainValidation, ResetCertificateCache, ValidityMoment, ref Validity, ref Reason);
        }

        /// <summary>
        /// Overload that runs as a top-level validation, clearing the used-item lists and the chain
        /// storage before the walk.
        /// </summary>
        public void ValidateForSSL(TElX509Certificate Certificate, String DomainName, String IPAddress, TSBHostRole HostRole,
            TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation, bool ResetCertificateCache,
            DateTime ValidityMoment, ref TSBCertificateValidity Validity, ref int Reason)
        {
            TElX509CertificateValidator validator = this;
            validator.ValidateForSSL(Certificate, DomainName, IPAddress, HostRole, AdditionalCertificates, 
				CompleteChainValidation, ResetCertificateCache, ValidityMoment, false, ref Validity, ref Reason);
        }

		/// <summary>
		/// Checks that the certificate fits DomainName or IPAddress and HostRole, then runs
		/// InternalValidate. A certificate found trusted skips the name and usage checks.
		/// InternalValidation set to true keeps the used-item lists and chain storage from a
		/// previous call instead of clearing them. Failures call OnAfterCertificateValidation with
		/// DoContinue false and return unless the handler sets it to true; otherwise Validity and
		/// Reason are reset before the walk.
		/// </summary>
		public void ValidateForSSL(TElX509Certificate Certificate, String DomainName, String IPAddress, TSBHostRole HostRole,
            TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation, bool ResetCertificateCache,
            DateTime ValidityMoment, bool InternalValidation, ref TSBCertificateValidity Validity, ref int Reason)
        {
            TElX509CertificateValidator validator = this;
            // Both inputs are trimmed and lowered. Trim throws on a null argument, so callers pass
            // empty strings for values they do not use.
            DomainName = DomainName.Trim().ToLower();
            IPAddress = IPAddress.Trim().ToLower();
            if (!validator.CheckIfTrusted(Certificate))
            {
                string s;
                int I;
                TElAlternativeNameExtension aext;
                // Unlike the mail check, Match starts false, so an untrusted certificate checked
                // with both DomainName and IPAddress empty always ends with bit 512.
                bool Match = false;
                if ((Certificate.Extensions.Included & 64) == 64)
                {
                    aext = Certificate.Extensions.SubjectAlternativeName;
                    if (aext.Content.Count > 0)
                    {
                        if (DomainName != "")
                        {
                            I = 0;
                            do
                            {
                                // DNS entries are compared through DomainNameMatchesCertSN with
                                // the SAN value trimmed and lowered, and the first match ends the
                                // search.
                                I = aext.Content.FindNameByType(TSBGeneralName.gnDNSName, I);
                                if (I != -1)
                                {
                                    s = aext.Content[I].DNSName;
                                    if (SBUtils.__Global.DomainNameMatchesCertSN(DomainName, s.Trim().ToLower()))
                                    {
                                        Match = true;
                                        break;
                                    }

                                    I++;
                                }
                            }
                            while (I != -1);
                        }

                        if ((IPAddress != "") && !Match)
                        {
                            I = 0;
                            do
                            {
                                I = aext.Content.FindNameByType(TSBGeneralName.gnIPAddress, I);
                                if (I != -1)
                                {
                                    s = aext.Content[I].IpAddress;
                                    // IP entries are compared as plain strings, and only when no
                                    // DNS entry matched; the SAN value is used as stored.
                                    if (IPAddress == s)
                                    {
                                        Match = true;
                                        break;
                                    }

                                    I++;
                                }
                            }
                            while (I != -1);
                        }

                    }

                }

                // Without a SAN match, including when the certificate has SAN DNS entries that did
                // not match, the subject common name is tried against the domain name and then
                // against the IP address.
                if (!Match)
                {
                    s = Certificate.SubjectName.CommonName;
                    // if dname is null and cert has no subj alt name DNS field, we should use cert CN, as IE does
                    if (((DomainName != "") && SBUtils.__Global.DomainNameMatchesCertSN(DomainName, s.Trim().ToLower())) ||
                        ((IPAddress != "") && (IPAddress == s)))
                        Match = true;
                }

                TSBBoolean DoContinue;
                bool Checked;
                if (Match)
                {
                    Checked = false;
                    // With Included bit 4, DigitalSignature is always required, and a server or
                    // dual-role certificate also needs KeyEncipherment or KeyAgreement. Failing
                    // this skips the extended key usage test.
                    if ((Certificate.Extensions.Included & 4) == 4)
                    if (!Certificate.Extensions.KeyUsage.DigitalSignature ||
                        (((HostRole == TSBHostRole.hrServer) || (HostRole == TSBHostRole.hrBoth)) &&
                         (!Certificate.Extensions.KeyUsage.KeyEncipherment) && (!Certificate.Extensions.KeyUsage.KeyAgreement)))
                    {
                        Validity = TSBCertificateValidity.cvInvalid;
                        Reason |= 1024;
                        DoContinue = (TSBBoolean)false;
                        TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                        if (!(bool)DoContinue)
                            return;
                        Checked = true;
                    }

                    // With Included bit 2048, a server role needs ServerAuthentication, a client
                    // role needs ClientAuthentication, and hrBoth needs both.
                    if(!Checked && ((Certificate.Extensions.Included & 2048) == 2048))
                    if ((((HostRole == TSBHostRole.hrServer) || (HostRole == TSBHostRole.hrBoth)) && (!Certificate.Extensions.ExtendedKeyUsage.ServerAuthentication)) ||
                        (((HostRole == TSBHostRole.hrClient) || (HostRole == TSBHostRole.hrBoth)) && (!Certificate.Extensions.ExtendedKeyUsage.ClientAuthentication)))
                    {
                        Validity = TSBCertificateValidity.cvInvalid;
                        Reason |= 1024;
                        DoContinue = (TSBBoolean)false;
                        TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                        if (!(bool)DoContinue)
                            return;
                    }

                }

                if (!Match)
                {
                    Validity = TSBCertificateValidity.cvInvalid;
                    Reason |= 512;
                    DoContinue = (TSBBoolean)false;
                    TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                    if (!(bool)DoContinue)
                        return;
                }

            }

            // The name and usage checks above take effect only through their early returns;
            // Validity and Reason restart here.
            Validity = TSBCertificateValidity.cvOk;
			Reason = 0;
			if (!InternalValidation)
			{
				validator.ClearUsedValidationInfo();
				FChainCertificates.Clear();
			}

            validator.InternalValidate(Certificate, AdditionalCertificates, CompleteChainValidation, ResetCertificateCache, ValidityMoment, ref Validity, ref Reason);
        }

        /// <summary>
        /// Requires, with no exception for trusted certificates, key usage (Included bit 4)
        /// allowing DigitalSignature or NonRepudiation, and extended key usage (bit 2048) whose
        /// only usage is TimeStamping. Example: a certificate listing TimeStamping and
        /// ServerAuthentication has TotalUsageCount 2 and fails. A failure returns unless
        /// OnAfterCertificateValidation sets DoContinue; in that case Validate runs from a clean
        /// result.
        /// </summary>
        public void ValidateForTimestamping(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates,
            bool CompleteChainValidation, bool ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity,
            ref int Reason)
        {
            TElX509CertificateValidator validator = this;
            if (!(((Certificate.Extensions.Included & 4) == 4) &&
                (Certificate.Extensions.KeyUsage.DigitalSignature || Certificate.Extensions.KeyUsage.NonRepudiation) &&
                ((Certificate.Extensions.Included & 2048) == 2048) &&
                (Certificate.Extensions.ExtendedKeyUsage.TotalUsageCount == 1) &&
                Certificate.Extensions.ExtendedKeyUsage.TimeStamping))
            {
                Validity = TSBCertificateValidity.cvInvalid;
                Reason |= 1024;
                TSBBoolean DoContinue = (TSBBoolean)false;
                TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref DoContinue);
                if (!(bool)DoContinue)
                    return;
            }

            validator.Validate(Certificate, AdditionalCertificates, CompleteChainValidation, ResetCertificateCache, ValidityMoment, ref Validity, ref Reason);
        }

        /// <summary>
        /// Registers a storage by reference; null and an already registered storage are ignored.
        /// The blocked, known and CRL lists below follow the same rule.
        /// </summary>
        public void AddTrustedCertificates(TElCustomCertStorage Storage)
        {
            if ((Storage != null) && (FTrustedCertificates.IndexOf(Storage) == -1))
                FTrustedCertificates.Add(Storage);
        }

        /// <summary>
        /// Only empties the list; the storages themselves are not touched.
        /// </summary>
        public void ClearTrustedCertificates()
        {
            FTrustedCertificates.Clear();
        }

        public void AddBlockedCertificates(TElCustomCertStorage Storage)
        {
            if ((Storage != null) && (FBlockedCertificates.IndexOf(Storage) == -1))
                FBlockedCertificates.Add(Storage);
        }

        public void ClearBlockedCertificates()
        {
            FBlockedCertificates.Clear();
        }

        public void AddKnownCertificates(TElCustomCertStorage Storage)
        {
            if ((Storage != null) && (FKnownCertificates.IndexOf(Storage) == -1))
                FKnownCertificates.Add(Storage);
        }

        public void ClearKnownCertificates()
        {
            FKnownCertificates.Clear();
        }

        public void AddKnownCRLs(TElCustomCRLStorage Storage)
        {
            if ((Storage != null) && (FKnownCRLs.IndexOf(Storage) == -1))
                FKnownCRLs.Add(Storage);
        }

        public void ClearKnownCRLs()
        {
            FKnownCRLs.Clear();
        }

        /// <summary>
        /// Stores a copy made with Assign, not the caller's object. Unlike the storage lists there
        /// is no duplicate check, so the same response added twice is kept twice.
        /// </summary>
        public void AddKnownOCSPResponses(TElOCSPResponse Response)
        {
            TElOCSPResponse Clone = new TElOCSPResponse();
            Clone.Assign(Response);
            FKnownOCSPResponses.Add(Clone);
        }

        public void ClearKnownOCSPResponses()
        {
            FKnownOCSPResponses.Clear();
        }
        #region Published Events

        /// <summary>
        /// Each event accessor combines or removes handlers on the backing field; the Trigger
        /// methods call that field only when it is not null.
        /// </summary>
        public event TSBCRLNeededEvent OnCRLNeeded
        {
            add
            {
                FOnCRLNeeded = Delegate.Combine(FOnCRLNeeded, value) as TSBCRLNeededEvent;
            }
            remove
            {
                FOnCRLNeeded = Delegate.Remove(FOnCRLNeeded, value) as TSBCRLNeededEvent;
            }
        }

        public event TSBCRLRetrievedEvent OnCRLRetrieved
        {
            add
            {
                FOnCRLRetrieved = Delegate.Combine(FOnCRLRetrieved, value) as TSBCRLRetrievedEvent;
            }
            remove
            {
                FOnCRLRetrieved = Delegate.Remove(FOnCRLRetrieved, value) as TSBCRLRetrievedEvent;
            }
        }

        public event TSBBeforeCRLRetrieverUseEvent OnBeforeCRLRetrieverUse
        {
            add
            {
                FOnBeforeCRLRetrieverUse = Delegate.Combine(FOnBeforeCRLRetrieverUse, value) as TSBBeforeCRLRetrieverUseEvent;
            }
            remove
            {
                FOnBeforeCRLRetrieverUse = Delegate.Remove(FOnBeforeCRLRetrieverUse, value) as TSBBeforeCRLRetrieverUseEvent;
            }
        }

        public event TSBBeforeOCSPClientUseEvent OnBeforeOCSPClientUse
        {
            add
            {
                FOnBeforeOCSPClientUse = Delegate.Combine(FOnBeforeOCSPClientUse, value) as TSBBeforeOCSPClientUseEvent;
            }
            remove
            {
                FOnBeforeOCSPClientUse = Delegate.Remove(FOnBeforeOCSPClientUse, value) as TSBBeforeOCSPClientUseEvent;
            }
        }

        public event TSBBeforeCertificateValidationEvent OnBeforeCertificateValidation
        {
            add
            {
                FOnBeforeCertificateValidation = Delegate.Combine(FOnBeforeCertificateValidation, value) as TSBBeforeCertificateValidationEvent;
            }
            remove
            {
                FOnBeforeCertificateValidation = Delegate.Remove(FOnBeforeCertificateValidation, value) as TSBBeforeCertificateValidationEvent;
            }
        }

        public event TSBAfterCertificateValidationEvent OnAfterCertificateValidation
        {
            add
            {
                FOnAfterCertificateValidation = Delegate.Combine(FOnAfterCertificateValidation, value) as TSBAfterCertificateValidationEvent;
            }
            remove
            {
                FOnAfterCertificateValidation = Delegate.Remove(FOnAfterCertificateValidation, value) as TSBAfterCertificateValidationEvent;
            }
        }

        public event TSBCACertificateNeededEvent OnCACertificateNeeded
        {
            add
            {
                FOnCACertificateNeeded = Delegate.Combine(FOnCACertificateNeeded, value) as TSBCACertificateNeededEvent;
            }
            remove
            {
                FOnCACertificateNeeded = Delegate.Remove(FOnCACertificateNeeded, value) as TSBCACertificateNeededEvent;
            }
        }

        public event TSBAfterCRLUseEvent OnAfterCRLUse
        {
            add
            {
                FOnAfterCRLUse = Delegate.Combine(FOnAfterCRLUse, value) as TSBAfterCRLUseEvent;
            }
            remove
            {
                FOnAfterCRLUse = Delegate.Remove(FOnAfterCRLUse, value) as TSBAfterCRLUseEvent;
            }
        }

        public event TSBAfterOCSPResponseUseEvent OnAfterOCSPResponseUse
        {
            add
            {
                FOnAfterOCSPResponseUse = Delegate.Combine(FOnAfterOCSPResponseUse, value) as TSBAfterOCSPResponseUseEvent;
            }
            remove
            {
                FOnAfterOCSPResponseUse = Delegate.Remove(FOnAfterOCSPResponseUse, value) as TSBAfterOCSPResponseUseEvent;
            }
        }

        public event TSBCertificateValidatorCRLErrorEvent OnCRLError
        {
            add
            {
                FOnCRLError = Delegate.Combine(FOnCRLError, value) as TSBCertificateValidatorCRLErrorEvent;
            }
            remove
            {
                FOnCRLError = Delegate.Remove(FOnCRLError, value) as TSBCertificateValidatorCRLErrorEvent;
            }
        }

        public event TSBCertificateValidatorOCSPErrorEvent OnOCSPError
        {
            add
            {
                FOnOCSPError = Delegate.Combine(FOnOCSPError, value) as TSBCertificateValidatorOCSPErrorEvent;
            }
            remove
            {
                FOnOCSPError = Delegate.Remove(FOnOCSPError, value) as TSBCertificateValidatorOCSPErrorEvent;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The used-item collections are the validator's own objects, cleared and refilled by each
        /// top-level validation, so a caller holding them across calls sees them change.
        /// </summary>
        public TElMemoryCertStorage UsedCertificates
        {
            get { return FUsedCertificates; }
        }

        public TElMemoryCRLStorage UsedCRLs
        {
            get { return FUsedCRLs; }
        }

        public ArrayList UsedOCSPResponses
        {
            get { return FUsedOCSPResponses; }
        }

        public bool CheckCRL
        {
            get { return FCheckCRL; }
            set { FCheckCRL = value; }
        }

        public bool CheckOCSP
        {
            get { return FCheckOCSP; }
            set { FCheckOCSP = value; }
        }

        public bool CheckValidityPeriodForTrusted
        {
            get { return FCheckValidityPeriodForTrusted; }
            set { FCheckValidityPeriodForTrusted = value; }
        }

        public bool IgnoreCAKeyUsage
        {
            get { return FIgnoreCAKeyUsage; }
            set { FIgnoreCAKeyUsage = value; }
        }

        /// <summary>
        /// Also controls whether RetrieveCRLs throws when a distribution point yields no CRL.
        /// </summary>
        public bool MandatoryCRLCheck
        {
            get { return FMandatoryCRLCheck; }
            set { FMandatoryCRLCheck = value; }
        }

        public bool MandatoryOCSPCheck
        {
            get { return FMandatoryOCSPCheck; }
            set { FMandatoryOCSPCheck = value; }
        }

        /// <summary>
        /// Consulted by InternalValidate only while MandatoryCRLCheck and MandatoryOCSPCheck are
        /// both false.
        /// </summary>
        public bool MandatoryRevocationCheck
        {
            get { return FMandatoryRevocationCheck; }
            set { FMandatoryRevocationCheck = value; }
        }

        public bool ValidateInvalidCertificates
        {
            get { return FValidateInvalidCertificates; }
            set { FValidateInvalidCertificates = value; }
        }

        public bool ForceCompleteChainValidationForTrusted
        {
            get { return FForceCompleteChainValidationForTrusted; }
            set { FForceCompleteChainValidationForTrusted = value; }
        }

        /// <summary>Set this to true to use only cached CRLs and OCSP responses</summary>
        public bool OfflineMode
        {
            get { return FOfflineMode; }
            set { FOfflineMode = value; }
        }

        /// <summary>
        /// Seconds, used in both grace windows of FindMatchingOCSP; CRL selection does not use it.
        /// </summary>
        public int RevocationMomentGracePeriod
        {
            get { return FRevocationMomentGracePeriod; }
            set { FRevocationMomentGracePeriod = value; }
        }

        public bool ImplicitlyTrustSelfSignedCertificates
        {
            get { return FImplicitlyTrustSelfSignedCertificates; }
            set { FImplicitlyTrustSelfSignedCertificates = value; }
        }

        public bool PromoteLongOCSPResponses
        {
            get { return FPromoteLongOCSPResponses; }
            set { FPromoteLongOCSPResponses = value; }
        }
        #endregion
    }
}
