/*
 * Stores certificate revocation lists and finds the ones that apply to a certificate.
 * TElCustomCRLStorage defines indexed access, read/write bracketing hooks and matching by
 * distribution point; TElCRLLookup keeps a search position so repeated FindNext calls walk a
 * storage. TElMemoryCRLStorage keeps its own copies of CRLs behind a shared reader/writer
 * resource, and TElCRLCacheStorage merges a re-added CRL with the cached one by keeping the one
 * with the later NextUpdate. TElCRLManager owns one cache and an ordered list of retriever
 * factories. __Global hands out a single reference-counted manager.
 */
using System;
using System.ComponentModel;
using Component = SBUtils.Component;
using System.Runtime.CompilerServices;
using SBCRL;
using SBRDN;
using SBSharedResource;
using SBUtils;
using SBX509;
using SBX509Ext;

namespace SBCRLStorage
{
    public class __Global
    {
        /// <summary>
        /// Criteria bits for TElCRLLookup.Criteria; each is a distinct power of two, so they can be
        /// ORed, e.g. clcIssuer | clcNumber = 5.
        /// </summary>
        public const short clcIssuer = 1;
        public const short clcDistributionPoint = 2;
        public const short clcNumber = 4;
        public const short clcReason = 8;
        public const short clcAuthorityKeyIdentifier = 16;
        public const short clcBaseCRLNumber = 32;
        /// <summary>
        /// Option bits for TElCRLLookup.Options, tested with a bitwise AND in FindNext.
        /// </summary>
        public const short cloExactMatch = 1;
        public const short cloMatchAll = 2;

        /// <summary>
        /// The manager is shared by every AddRef caller and lives until the use count returns to
        /// zero.
        /// </summary>
        internal static TElCRLManager CRLManager = null;
        internal static int CRLManagerUseCount = 0;

        /// <summary>
        /// Creates the manager on the first call and returns the same instance after that; each
        /// call must be balanced by one CRLManagerRelease.
        /// </summary>
        public static TElCRLManager CRLManagerAddRef()
        {
            if (CRLManager == null)
                CRLManager = new TElCRLManager();
            CRLManagerUseCount++;
            return CRLManager;
        }

        public static void CRLManagerRelease()
        {
            // When the last holder releases, the manager is freed, so a later AddRef builds a new
            // one with an empty cache and no registered factories.
            CRLManagerUseCount--;
            if (CRLManagerUseCount == 0)
            {
                // FreeAndNil takes an object by reference, so the field is passed through a local
                // and the result is cast back into the typed field.
                object manager = CRLManager;
                SBUtils.__Global.FreeAndNil(ref manager);
                CRLManager = manager as TElCRLManager;
            }
        }

        public __Global()
        {
        }
    }

    public class Unit : __Global
    {
        public Unit()
        {
        }
    }

    /* TElCustomCRLStorage */

    public abstract class TElCustomCRLStorage : TSBControlBase
    {
        // Property methods

        protected abstract int GetCount();

        /// <summary>
        /// Returns the CRL at a zero-based index below Count; the CRLs indexer reads through this
        /// method.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public abstract TElCertificateRevocationList GetCRL(int Index);
        public abstract int Add(TElCertificateRevocationList CRL);
        public abstract void Remove(int Index);
        public abstract void Clear();
        public abstract int IndexOf(TElCertificateRevocationList Crl);

        /// <summary>
        /// These four hooks do nothing in the base class. Storages that need locking override them,
        /// and callers bracket reads and writes with them in try/finally.
        /// </summary>
        public virtual void BeginRead()
        {
        }

        public virtual void EndRead()
        {
        }

        public virtual void BeginWrite()
        {
        }

        public virtual void EndWrite()
        {
        }

        // Description:
        //   Retrieves the list of CRLs matching the given distribution point.
        // Parameters:
        //   Certificate          [in]  - The certificate to lookup CRL list for.
        //   DistributionPoint    [in]  - The distribution point
        //   List                 [out] - The list of selected CRLs.
        public void FindMatchingCRLs(TElX509Certificate Certificate, TElDistributionPoint DistributionPoint, ArrayList List)
        {
            int i;
            TElCertificateRevocationList curr;
            int rdnIdx;
            bool match;

            // The read bracket stays held for the whole scan. Matches are appended to List, which
            // is not cleared first.
            BeginRead();
            try
            {
                for (i = 0; i <= Count - 1; i++)
                {
                    curr = this[i];

                    // When the distribution point names a CRL issuer, the CRL's issuer must equal
                    // the directory name found in that issuer list, and the CRL must carry an
                    // IssuingDistributionPoint extension. A list with no directory name gives
                    // index -1 and no match. Without a CRL issuer, the CRL's issuer is compared
                    // with the certificate's issuer.
                    if ((DistributionPoint.CRLIssuer != null) && (DistributionPoint.CRLIssuer.Count > 0))
                    {
                        rdnIdx = DistributionPoint.CRLIssuer.FindNameByType(TSBGeneralName.gnDirectoryName, 0);
                        match = (rdnIdx != -1) && SBRDN.__Global.CompareRDN(curr.Issuer, DistributionPoint.CRLIssuer[rdnIdx].DirectoryName) && (curr.Extensions.IssuingDistributionPoint != null);
                    }
                    else
                        match = SBRDN.__Global.CompareRDN(Certificate.IssuerRDN, curr.Issuer);

                    // The IssuingDistributionPoint check narrows an issuer match only for CRLs
                    // that are not limited to attribute certificates. If the extension lists no
                    // distribution point names, the issuer match stands.
                    if (match && (curr.Extensions.IssuingDistributionPoint != null) &&
                        (!curr.Extensions.IssuingDistributionPoint.OnlyContainsAttributeCerts))
                    {
                        // Bit 0 of Included chooses which name set must share an entry with the
                        // CRL's distribution point names: the point's Name when the bit is set,
                        // its CRLIssuer when it is clear.
                        if ((curr.Extensions.IssuingDistributionPoint.DistributionPoint.Count > 0) &&
                            ((DistributionPoint.Included & 1) == 1))
                            match = curr.Extensions.IssuingDistributionPoint.DistributionPoint.HasCommon(DistributionPoint.Name);
                        else if ((curr.Extensions.IssuingDistributionPoint.DistributionPoint.Count > 0) &&
                            ((DistributionPoint.Included & 1) != 1))
                            match = curr.Extensions.IssuingDistributionPoint.DistributionPoint.HasCommon(DistributionPoint.CRLIssuer);
                    }

                    if (match)
                        List.Add(curr);
                }
            }
            finally
            {
                EndRead();
            }
        }

        // Description:
        //   Perform first search in the CRL storage according to the search criteria specified in the lookup parameter.
        // Parameters:
        //   Lookup - The criteria for search.
        // Returns:
        //   The index of the first found element. If matching element was not found, the method returns -1.
        public int FindFirst(TElCRLLookup Lookup)
        {
            // Setting FLastIndex to -1 makes the scan start at index 0. FindNext then continues
            // from whatever position the lookup has recorded.
            Lookup.FLastIndex = -1;
            return FindNext(Lookup);
        }

        // Description:
        //   Perform search nexn in the CRL storage according to the search criteria specified in the lookup parameter.
        // Parameters:
        //   Lookup - The criteria for search.
        // Returns:
        //   The index of the found element. If matching element was not found, the method returns -1.
        public int FindNext(TElCRLLookup Lookup)
        {
            // The search and its position live in the lookup object, so one lookup can walk only
            // one storage at a time.
            return Lookup.FindNext(this);
        }

        // Description:
        //   copy's the contents of this storage to the specified one.
        // Parameters:
        //   Storage - The target storage.
        public void ExportTo(TElCustomCRLStorage Storage)
        {
            int i;
            // Only the source is read-locked. Each CRL goes through the target's Add, so a memory
            // target stores its own copy and a cache target merges duplicates.
            BeginRead();
            try
            {
                for (i = 0; i <= Count - 1; i++)
                    Storage.Add(this[i]);
            }
            finally
            {
                EndRead();
            }
        }

        protected TElCustomCRLStorage()
        {
        }

        // Properties

        [IndexerName("CRLs")]
        public TElCertificateRevocationList this[int Index]
        {
            get { return GetCRL(Index); }
        }

        public int Count
        {
            get { return GetCount(); }
        }
    }

    /* TElCRLLookup */

    public class TElCRLLookup : TSBControlBase
    {
        protected internal int FCriteria;
        protected internal short FOptions;
        protected internal TElRelativeDistinguishedName FIssuerRDN;
        protected internal TElGeneralName FDistributionPoint;
        protected internal byte[] FNumber;
        protected internal int FReasons;
        protected internal byte[] FAuthorityKeyIdentifier;
        protected internal byte[] FBaseCRLNumber;
        protected internal int FLastIndex;
        protected internal bool FDisposed;

        /// <summary>
        /// The scan starts just after FLastIndex. Each examined index is recorded before testing,
        /// so the next call resumes after it whether or not it matched. Only the clcIssuer bit is
        /// evaluated here: match starts false and only the issuer test can set it.
        /// </summary>
        protected internal virtual int FindNext(TElCustomCRLStorage Storage)
        {
            int i;
            TElCertificateRevocationList curr;
            bool match;
            int result;

            SBUtils.__Global.CheckLicenseKey();

            result = -1;

            i = FLastIndex + 1;
            while (i < Storage.Count)
            {
                this.FLastIndex = i;
                curr = Storage[i];

                match = false;

                // i is advanced before the tests so that continue moves to the next candidate; a
                // hit is reported as i - 1, the index just examined. Example: FLastIndex 2, the
                // CRL at 3 matches, so the result is 3 and FLastIndex is 3.
                i++;

                if ((this.FCriteria & __Global.clcIssuer) == __Global.clcIssuer)
                {
                    // cloExactMatch selects strict RDN comparison; without it, NonstrictCompareRDN
                    // is used.
                    if ((this.FOptions & __Global.cloExactMatch) == __Global.cloExactMatch)
                        match = SBRDN.__Global.CompareRDN(this.FIssuerRDN, curr.Issuer);
                    else
                        match = SBRDN.__Global.NonstrictCompareRDN(this.FIssuerRDN, curr.Issuer);

                    if ((!match) && ((this.FOptions & __Global.cloMatchAll) == __Global.cloMatchAll)) continue;
                }

                if (match)
                {
                    result = i - 1; break;
                }
            }
            return result;
        }

        /// <summary>
        /// Changing the criteria restarts the search from the first element.
        /// </summary>
        protected internal void SetCriteria(int Value)
        {
            FCriteria = Value;
            FLastIndex = -1;
        }

        /// <summary>
        /// The FDisposed flag makes repeated calls no-ops. The owned IssuerRDN is freed only on
        /// explicit disposal, and base.Dispose runs even if freeing throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        object rdn = FIssuerRDN;  // RDN
                        SBUtils.__Global.FreeAndNil(ref rdn);
                        FIssuerRDN = rdn as TElRelativeDistinguishedName;

                        System.GC.SuppressFinalize(this);
                    }
                    FDisposed = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElCRLLookup(Component AOwner)
        {
            FLastIndex = -1;
            // The lookup owns its IssuerRDN. The property has no setter, so callers fill this
            // instance in place.
            FIssuerRDN = new TElRelativeDistinguishedName();
            FDisposed = false;
        }

        // Properties

        public TElRelativeDistinguishedName IssuerRDN
        {
            get { return FIssuerRDN; }
        }

        public TElGeneralName DistributionPoint
        {
            get { return FDistributionPoint; }
        }

        public byte[] Number
        {
            get { return FNumber; }
            set { FNumber = value; }
        }

        public int Reasons
        {
            get { return FReasons; }
            set { FReasons = value; }
        }

        public byte[] AuthorityKeyIdentifier
        {
            get { return FAuthorityKeyIdentifier; }
            set { FAuthorityKeyIdentifier = value; }
        }

        public byte[] BaseCRLNumber
        {
            get { return FBaseCRLNumber; }
            set { FBaseCRLNumber = value; }
        }

        public int Criteria
        {
            get { return FCriteria; }
            // Goes through SetCriteria, so assigning Criteria also resets the search position.
            set { SetCriteria(value); }
        }

        public short Options
        {
            get { return FOptions; }
            set { FOptions = value; }
        }
    }

    /* TElMemoryCRLStorage */

    public class TElMemoryCRLStorage : TElCustomCRLStorage
    {
        // Fields

        protected TElSharedResource FSharedResource;
        /// <summary>
        /// Holds CRL copies made by Add, not the caller's objects.
        /// </summary>
        protected ArrayList FList;
        protected bool FDisposed;

        // Property methods

        protected override int GetCount()
        {
            // Reads FList without taking the read bracket. Callers that need a stable count wrap
            // it in BeginRead/EndRead, as the scanning methods do.
            return FList.Count;
        }

        protected override void Dispose(bool Disposing)
        {
            // Cleanup, including setting FDisposed, happens only when Disposing is true. A
            // finalizer-path call leaves the list and the shared resource untouched.
            if (!FDisposed)
                if (Disposing)
                {
                    try
                    {
                        Clear();  // virtual method
                        object obj = FList;
                        SBUtils.__Global.FreeAndNil(ref obj);
                        FList = obj as ArrayList;
                        obj = FSharedResource;
                        SBUtils.__Global.FreeAndNil(ref obj);
                        FSharedResource = obj as TElSharedResource;

                        FDisposed = true;
                    }
                    finally
                    {
                        base.Dispose(Disposing);
                    }
                }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        public override TElCertificateRevocationList GetCRL(int Index)
        {
            // An out-of-range index throws from ArrayList; an entry of another type would yield
            // null through the as cast.
            return FList[Index] as TElCertificateRevocationList;
        }

        public TElMemoryCRLStorage()
        {
            FList = new ArrayList();
            FSharedResource = new TElSharedResource();
        }

        public override void BeginRead()
        {
            // Done ends either a read or a write, so every BeginRead/BeginWrite must be matched by
            // exactly one End call.
            FSharedResource.WaitToRead();
        }

        public override void EndRead()
        {
            FSharedResource.Done();
        }

        public override void BeginWrite()
        {
            FSharedResource.WaitToWrite();
        }

        public override void EndWrite()
        {
            FSharedResource.Done();
        }

        public override int Add(TElCertificateRevocationList CRL)
        {
            // The copy is made before the write lock is taken, so the caller keeps ownership of
            // the CRL it passed in. If the copy or the insertion fails, the copy is freed and the
            // exception rethrown.
            TElCertificateRevocationList curr = new TElCertificateRevocationList((Component)null);

            try
            {
                curr.Assign(CRL);
                BeginWrite();  // shared resource with priority
                try
                {
                    // Returns the index from ArrayList.Add, which is the position at the end of
                    // the list.
                    return FList.Add(curr);
                }
                finally
                {
                    EndWrite();
                }
            }
            catch
            {
                object obj = curr;
                SBUtils.__Global.FreeAndNil(ref obj);
                curr = obj as TElCertificateRevocationList;
                throw;
            }
        }

        public override void Remove(int Index)
        {
            BeginWrite();
            try
            {
                // Removes the entry from the list without disposing the CRL object.
                FList.RemoveAt(Index);
            }
            finally
            {
                EndWrite();
            }
        }

        public override void Clear()
        {
            BeginWrite();
            try
            {
                FList.Clear();
            }
            finally
            {
                EndWrite();
            }
        }

        /// <summary>
        /// Uses the shared resource directly rather than BeginRead, and compares with SameCRL's
        /// second argument set to true, whereas the cache's Add passes false.
        /// </summary>
        public override int IndexOf(TElCertificateRevocationList Crl)
        {
            int i;
            int result = -1;
            FSharedResource.WaitToRead();
            try
            {
                for (i = 0; i <= Count - 1; i++)
                    if (this[i].SameCRL(Crl, true))
                    {
                        result = i; break;
                    }
            }
            finally
            {
                FSharedResource.Done();
            }
            return result;
        }
    }

    /* TElCRLCacheStorage */

    public class TElCRLCacheStorage : TElMemoryCRLStorage
    {
        // Description:
        //   Adds the given CRL to the cache.
        // Parameters:
        //   CRL - The element to add.
        // Returns:
        //   The index of the added element.
        // Remarks:
        //   If element being added is included in the elements already
        //   in the cache, it replaces them.
        public override int Add(TElCertificateRevocationList CRL)
        {
            int i;
            TElCertificateRevocationList fromCache;
            TElCertificateRevocationList newCRL;
            int result = -1;
            // The whole search-and-replace runs under one write bracket and edits FList directly
            // instead of calling the inherited Add.
            BeginWrite();
            try
            {
                for (i = 0; i <= Count - 1; i++)
                {
                    fromCache = this[i];
                    if (fromCache.SameCRL(CRL, false))
                    {
                        // A CRL already cached is replaced only by one with a later NextUpdate, at
                        // the same index. Example: cached NextUpdate 10:00 and incoming 12:00
                        // gives a replacement at i; incoming 09:00 leaves the cached copy. Either
                        // way the existing index is returned.
                        if (fromCache.NextUpdate < CRL.NextUpdate)
                        {
                            FList.RemoveAt(i);
                            fromCache.Dispose();
                            newCRL = new TElCertificateRevocationList((Component)null);
                            newCRL.Assign(CRL);
                            FList.Insert(i, newCRL);
                        }
                        result = i;
                        break;
                    }
                }
                // No cached CRL was the same one, so a copy is appended and its index, Count - 1,
                // is returned.
                if (result == -1)
                {
                    newCRL = new TElCertificateRevocationList((Component)null);
                    newCRL.Assign(CRL);
                    FList.Add(newCRL);
                    result = FList.Count - 1;
                }
            }
            finally
            {
                EndWrite();
            }
            return result;
        }

        public TElCRLCacheStorage()
        {
        }
    }

    /* TElCustomCRLRetriever */

    public abstract class TElCustomCRLRetriever : TSBControlBase
    {
        // Fields

        protected internal bool FDisposed;

        public abstract bool SupportsNameType(TSBGeneralName NameType);
        public abstract TElCertificateRevocationList GetCRL(TElX509Certificate ACertificate, TElX509Certificate CACertificate, TSBGeneralName NameType,
            string Location);

        protected TElCustomCRLRetriever()
        {
        }
    }

    /* TElCustomCRLRetrieverFactory */

    public abstract class TElCustomCRLRetrieverFactory
    {
        public abstract bool SupportsNameType(TSBGeneralName NameType);
        public abstract TElCustomCRLRetriever GetRetrieverInstance(object Validator);

        protected TElCustomCRLRetrieverFactory()
        {
        }
    }

    /* TElCRLManager */

    public class TElCRLManager
    {
        private ArrayList FFactoryList;
        private TElCRLCacheStorage FCache;

        public TElCRLManager()
        {
            FCache = new TElCRLCacheStorage();
            FFactoryList = new ArrayList();
        }

        /// <summary>
        /// Removes every cached CRL whose NextUpdate is earlier than the local current time.
        /// </summary>
        public void PurgeExpiredCRLs()
        {
            int i;
            FCache.BeginWrite();
            try
            {
                i = 0;
                while (i < FCache.Count)
                {
                    // i advances only when nothing is removed, because RemoveAt shifts later
                    // entries down. Example: with [expired, valid], index 0 is removed, the valid
                    // CRL moves to 0, and i then becomes 1.
                    if (FCache[i].NextUpdate < DateTime.Now)
                        FCache.Remove(i);
                    else
                        i++;
                }
            }
            finally
            {
                FCache.EndWrite();
            }
        }

        /// <summary>
        /// Duplicates are allowed and order matters, because lookups take the first factory that
        /// supports a name type.
        /// </summary>
        public void RegisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
        {
            FFactoryList.Add(Factory);
        }

        public void UnregisterCRLRetrieverFactory(TElCustomCRLRetrieverFactory Factory)
        {
            // ArrayList.Remove drops only the first occurrence; an unregistered factory is
            // ignored.
            FFactoryList.Remove(Factory);
        }

        /// <summary>
        /// Returns a new retriever from the first registered factory that supports NameType, or
        /// null when none does.
        /// </summary>
        public TElCustomCRLRetriever FindCRLRetrieverByType(TSBGeneralName NameType, object Validator)
        {
            int i;
            TElCustomCRLRetrieverFactory factory;
            TElCustomCRLRetriever result = null;
            for (i = 0; i <= FFactoryList.Count - 1; i++)
            {
                factory = FFactoryList[i] as TElCustomCRLRetrieverFactory;
                if (factory.SupportsNameType(NameType))
                {
                    result = factory.GetRetrieverInstance(Validator);
                    break;
                }
            }
            return result;
        }

        // Description:
        //   Determines the global CRL cache associated with the
        //   current CRL manager.
        public TElCRLCacheStorage CRLCache
        {
            // The cache is created with the manager and stays the same object for the manager's
            // lifetime.
            get { return FCache; }
        }
    }
}
