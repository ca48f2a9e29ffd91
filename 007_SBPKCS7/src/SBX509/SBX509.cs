/*
 * Collects X.509 support code: numeric codes for formats, errors, storage kinds and validation
 * reasons, static helpers for PVK key data and serial numbers, and classes for a certificate's
 * to-be-signed fields and for a certificate chain. For PVK data, PVKHeaderToByteArray lays out the
 * 24-byte header, PVK_DeriveKey turns a password and salt into a 16-byte key, and PVK_CheckKey
 * tests such a key with RC4 on four encrypted bytes. The static NegativeSerialWorkaround flag is
 * shared by both serial helpers. TElX509CertificateChain keeps its own clones ordered from leaf
 * towards root, and Validate walks that order.
 */
namespace SBX509 {
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class __Global {
        /// <summary>
        /// The cf and kff values are small consecutive enumerations, and the error codes run
        /// consecutively from 20481. The BT and vr values are distinct powers of two, so they can
        /// be OR-ed together; Validate builds its Reason mask from vr values.
        /// </summary>
        public const System.Int16 cfUnknown = 0;
        public const System.Int16 cfDER = 1;
        public const System.Int16 cfPEM = 2;
        public const System.Int16 cfPFX = 3;
        public const System.Int16 cfSPC = 4;
        public const System.Int16 kffUnknown = 0;
        public const System.Int16 kffDER = 1;
        public const System.Int16 kffPEM = 2;
        public const System.Int16 kffPFX = 3;
        public const System.Int16 kffPVK = 4;
        public const System.Int16 kffNET = 5;
        public const System.Int16 kffPKCS8 = 6;
        public const int SB_X509_ERROR_INVALID_PVK_FILE = 20481;
        public const int SB_X509_ERROR_INVALID_PASSWORD = 20482;
        public const int SB_X509_ERROR_NO_PRIVATE_KEY = 20483;
        public const int SB_X509_ERROR_UNSUPPORTED_ALGORITHM = 20484;
        public const int SB_X509_ERROR_INVALID_PRIVATE_KEY = 20485;
        public const int SB_X509_ERROR_INTERNAL_ERROR = 20486;
        public const int SB_X509_ERROR_BUFFER_TOO_SMALL = 20487;
        public const int SB_X509_ERROR_NO_CERTIFICATE = 20488;
        public const int SB_X509_ERROR_UNRECOGNIZED_FORMAT = 20489;
        public const int BT_WINDOWS = 1;
        public const int BT_PKCS11 = 2;
        public const int BT_WAB = 4;
        public const int BT_OUTLOOK = 8;
        public const int BT_FILE = 16;
        public const System.Int16 vrBadData = 1;
        public const System.Int16 vrRevoked = 2;
        public const System.Int16 vrNotYetValid = 4;
        public const System.Int16 vrExpired = 8;
        public const System.Int16 vrInvalidSignature = 16;
        public const System.Int16 vrUnknownCA = 32;
        public const System.Int16 vrCAUnauthorized = 64;
        public const System.Int16 vrCRLNotVerified = 128;
        public const System.Int16 vrOCSPNotVerified = 256;
        public const System.Int16 vrIdentityMismatch = 512;
        public const System.Int16 vrNoKeyUsage = 1024;
        public const System.Int16 vrBlocked = 2048;
        internal const int SB_MAX_CERT_LENGTH = 32768;

        internal const int SB_CERT_BUFFER_SIZE = 4096;

        /// <summary>
        /// Writes the six fields four bytes apart, in the order magic, reserved, keytype,
        /// encrypted, saltlen, keylen, at offsets 0 to 20. This fills exactly the 24 bytes
        /// allocated first.
        /// </summary>
        public static byte[] PVKHeaderToByteArray(TPVKHeader Header)
        {
            byte[] Result = default(byte[]);
            SBUtils.__Global.SetLength(ref Result, 24);
            SBUtils.__Global.GetByteArrayFromDWordLE(Header.magic, Result, 0);
            SBUtils.__Global.GetByteArrayFromDWordLE(Header.reserved, Result, 4);
            SBUtils.__Global.GetByteArrayFromDWordLE(Header.keytype, Result, 8);
            SBUtils.__Global.GetByteArrayFromDWordLE(Header.encrypted, Result, 12);
            // BT_FILE is 16, so here it serves as the byte offset of saltlen.
            SBUtils.__Global.GetByteArrayFromDWordLE(Header.saltlen, Result, BT_FILE);
            SBUtils.__Global.GetByteArrayFromDWordLE(Header.keylen, Result, 20);
            return Result;
        }

        /// <summary>
        /// Hashes Salt followed by Password with SHA-1 and keeps 16 of the 20 digest bytes, since
        /// BT_FILE is 16. With AWeakMethod only digest bytes 0 to 4 are kept and bytes 5 to 15 are
        /// zeroed, so a digest starting d0 to d4 yields d0 d1 d2 d3 d4 plus eleven zeros. Otherwise
        /// digest bytes 0 to 15 are copied and the last 4 are dropped.
        /// </summary>
        public static byte[] PVK_DeriveKey(byte[] Password, byte[] Salt, bool AWeakMethod)
        {
            SBUtils.TMessageDigest160 Digest = SBSHA.__Global.HashSHA1((byte[])((SBUtils.TBufferTypeConst)Salt + Password));
            byte[] Result = default(byte[]);
            SBUtils.__Global.SetLength(ref Result, BT_FILE);
            if (AWeakMethod)
            {
                SBUtils.__Global.Move(SBUtils.__Global.DigestToByteArray160(Digest) as System.Array, 0, Result as System.Array, 0, 5);
                SBUtils.__Global.ZeroMemory(Result as System.Array, 5, 11);
            }
            else
                SBUtils.__Global.Move(SBUtils.__Global.DigestToByteArray160(Digest) as System.Array, 0, Result as System.Array, 0, Result == null ? 0 : Result.Length);
            return Result;
        }

        /// <summary>
        /// Throws an EElX509Error carrying ErrorCode for each listed code. Any other value,
        /// including SB_X509_ERROR_NO_CERTIFICATE, SB_X509_ERROR_UNRECOGNIZED_FORMAT or 0, falls
        /// through and the method returns without throwing.
        /// </summary>
        public static void RaiseX509Error(int ErrorCode)
        {
            switch (ErrorCode) {
                case SB_X509_ERROR_INVALID_PVK_FILE:
                    throw new EElX509Error("Invalid file format (possibly not a PVK?)", ErrorCode, 0);
                case SB_X509_ERROR_INVALID_PASSWORD:
                    throw new EElX509Error("Incorrect password", ErrorCode, 0);
                case SB_X509_ERROR_NO_PRIVATE_KEY:
                    throw new EElX509Error("Private key not found", ErrorCode, 0);
                case SB_X509_ERROR_UNSUPPORTED_ALGORITHM:
                    throw new EElX509Error("Unknown algorithm", ErrorCode, 0);
                case SB_X509_ERROR_INVALID_PRIVATE_KEY:
                    throw new EElX509Error("No private key found", ErrorCode, 0);
                case SB_X509_ERROR_INTERNAL_ERROR:
                    throw new EElX509Error("Internal Error. Please contact MivaZo support for details.", ErrorCode, 0);
                case SB_X509_ERROR_BUFFER_TOO_SMALL:
                    throw new EElX509Error("Not enough buffer space", ErrorCode, 0);
            }
        }

        /// <summary>
        /// A process-wide setting read by both SerialNumberCorresponds and GetOriginalSerialNumber.
        /// Changing it changes how every certificate flagged NegativeSerial is matched and
        /// reported.
        /// </summary>
        public static bool NegativeSerialWorkaround = true;

        /// <summary>
        /// When the certificate is flagged NegativeSerial and the workaround is on, the stored
        /// serial has an extra leading zero byte. A zero byte is therefore put in front of the
        /// given serial before the comparison, so a given 80 01 is matched against a stored 00 80
        /// 01.
        /// </summary>
        public static bool SerialNumberCorresponds(TElX509Certificate Cert, byte[] Serial)
        {
            if (Cert.NegativeSerial && NegativeSerialWorkaround) return SBUtils.__Global.CompareContent(Cert.SerialNumber, (SBUtils.TBufferTypeConst)'\0' + Serial); else return SBUtils.__Global.CompareContent(Cert.SerialNumber, Serial);
        }

        /// <summary>
        /// Starts from a copy, so changing the result leaves the certificate untouched. Under the
        /// same condition SerialNumberCorresponds uses, the first byte is dropped, so a stored 00
        /// 80 01 becomes 80 01.
        /// </summary>
        public static byte[] GetOriginalSerialNumber(TElX509Certificate Cert)
        {
            byte[] Result = SBUtils.__Global.CloneBuffer(Cert.SerialNumber);
            if (Cert.NegativeSerial && NegativeSerialWorkaround)
            {
                Result = SBUtils.__Global.CloneBuffer(Result, 1, (Result == null ? 0 : Result.Length) - 1);
            }
            return Result;
        }

        /// <summary>
        /// Sets up RC4 with Key in the caller's Context and decrypts the four bytes at
        /// InBuffer[InStartIndex]. The key is accepted only when those bytes, read as an Int32 in
        /// machine byte order, equal the fixed check value. On success they are copied to OutBuffer
        /// at OutStartIndex; on failure OutBuffer is left untouched. Context is passed by ref, so
        /// the caller receives the keystream state already advanced past those four bytes.
        /// </summary>
        internal static bool PVK_CheckKey(byte[] Key, byte[] InBuffer, int InStartIndex, ref byte[] OutBuffer, int OutStartIndex, ref SBRC4.TRC4Context Context)
        {
            SBRC4.__Global.Initialize(ref Context, Key);
            byte[] buf = default(byte[]);
            SBUtils.__Global.SetLength(ref buf, 4);
            SBUtils.__Global.Move(InBuffer as System.Array, InStartIndex, buf as System.Array, 0, 4);
            SBRC4.__Global.Decrypt(ref Context, buf, ref buf, 4);
            bool Result = System.BitConverter.ToInt32(buf, 0) == 843141970;
            if (Result) SBUtils.__Global.Move(buf as System.Array, 0, OutBuffer as System.Array, OutStartIndex, 4);
            return Result;
        }
    }

    /// <summary>
    /// Adds no members and reaches the constants and helpers of __Global under another class name.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class Unit : __Global {
    }

    public struct TValidity
    {
        public System.DateTime NotBefore;
        public System.DateTime NotAfter;
    }

    public struct TName
    {
        public string Country;
        public string StateOrProvince;
        public string Locality;
        public string Organization;
        public string OrganizationUnit;
        public string CommonName;
        public string EMailAddress;
    }

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class TElSubjectPublicKeyInfo : SBUtils.TSBDisposableBase {
        internal SBAlgorithmIdentifier.TElAlgorithmIdentifier FAlgorithm;
        internal byte[] FRawData;
        internal byte[] FFullData;
        internal SBAlgorithmIdentifier.TElAlgorithmIdentifier GetPublicKeyAlgorithmIdentifier()
        {
            return FAlgorithm;
        }

        internal int GetPublicKeyAlgorithm()
        {
            // 32767 is returned while no algorithm identifier is set, for example after
            // construction or Clear.
            if (FAlgorithm != null) return FAlgorithm.Algorithm; else return 32767;
        }

        internal byte[] GetRawData()
        {
            return FRawData;
        }

        /// <summary>
        /// The owned algorithm identifier is freed only on explicit disposal. The finally block
        /// still runs base disposal if freeing throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) {
                try {
                    if (Disposing) {
                        if (FAlgorithm != null)
                        {
                            // The object-typed temporary is needed because a ref argument must
                            // match the parameter type exactly. Whatever FreeAndNil leaves in it
                            // is cast back into the field.
                            object tmpfree = FAlgorithm;
                            SBUtils.__Global.FreeAndNil(ref tmpfree);
                            FAlgorithm = tmpfree as SBAlgorithmIdentifier.TElAlgorithmIdentifier;
                        }
                    }
                }
                finally {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElSubjectPublicKeyInfo() : base()
        {
            FAlgorithm = null;
        }

        /// <summary>
        /// Only the algorithm identifier is released. FRawData and FFullData keep their contents,
        /// so PublicKeyAlgorithm reports 32767 while RawData can still return earlier bytes.
        /// </summary>
        public void Clear()
        {
            if (FAlgorithm != null)
            {
                object tmpfree = FAlgorithm;
                SBUtils.__Global.FreeAndNil(ref tmpfree);
                FAlgorithm = tmpfree as SBAlgorithmIdentifier.TElAlgorithmIdentifier;
            }
        }

        public SBAlgorithmIdentifier.TElAlgorithmIdentifier PublicKeyAlgorithmIdentifier{
            get {
                return GetPublicKeyAlgorithmIdentifier();
            }
        }

        public int PublicKeyAlgorithm{
            get {
                return GetPublicKeyAlgorithm();
            }
        }

        public byte[] RawData{
            get {
                return GetRawData();
            }
        }
    }

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class TElTBSCertificate : SBUtils.TSBDisposableBase {
        internal byte FVersion;
        internal byte[] FSerialNumber;
        internal SBAlgorithmIdentifier.TElAlgorithmIdentifier FSignatureIdentifier;
        internal TValidity FValidity;
        internal SBStringList.TElStringList FIssuer;
        internal SBStringList.TElStringList FSubject;
        internal TElSubjectPublicKeyInfo FSubjectPublicKeyInfo;
        internal byte[] FIssuerUniqueID;
        internal byte[] FSubjectUniqueID;
        /// <summary>
        /// On explicit disposal, frees both name lists, the public key info and, when set, the
        /// signature identifier. The finally block still runs base disposal if freeing one of them
        /// throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!em) {
                try {
                    if (Disposing) {
                        {
                            object tmpfree = FIssuer;
                            SBUtils.__Global.FreeAndNil(ref tmpfree);
                            FIssuer = tmpfree as SBStringList.TElStringList;
                        }
                        {
                            object tmpfree = FSubject;
                            SBUtils.__Global.FreeAndNil(ref tmpfree);
                            FSubject = tmpfree as SBStringList.TElStringList;
                        }
                        {
                            object tmpfree = FSubjectPublicKeyInfo;
                            SBUtils.__Global.FreeAndNil(ref tmpfree);
                            FSubjectPublicKeyInfo = tmpfree as TElSubjectPublicKeyInfo;
                        }
                        if (FSignatureIdentifier != null)
                        {
                            object tmpfree = FSignatureIdentifier;
                            SBUtils.__Global.FreeAndNil(ref tmpfree);
                            FSignatureIdentifier = tmpfree as SBAlgorithmIdentifier.TElAlgorithmIdentifier;
                        }
                    }
                }
                finally {
                    base.Dispose(Disposing);
                }
            }
        }

        /// <summary>
        /// Creates the lists and key info at construction, so Issuer, Subject and
        /// SubjectPublicKeyInfo are usable immediately. The object starts with version 3 and no
        /// signature identifier.
        /// </summary>
        public TElTBSCertificate() : base()
        {
            FIssuer = new SBStringList.TElStringList();
            FSubject = new SBStringList.TElStringList();
            FSubjectPublicKeyInfo = new TElSubjectPublicKeyInfo();
            FSignatureIdentifier = null;
            FVersion = 3;
        }

        /// <summary>
        /// Clears the certificate.
        /// </summary>
        public void Clear()
        {
            // The owned objects are emptied in place rather than replaced, so references already
            // returned by Issuer, Subject and SubjectPublicKeyInfo stay attached. Validity is not
            // reset.
            FIssuer.Clear();
            FSubject.Clear();
            FVersion = 3;
            SBUtils.__Global.SetLength(ref FSerialNumber, 0);
            if (FSignatureIdentifier != null)
            {
                object tmpfree = FSignatureIdentifier;
                SBUtils.__Global.FreeAndNil(ref tmpfree);
                FSignatureIdentifier = tmpfree as SBAlgorithmIdentifier.TElAlgorithmIdentifier;
            }
            FSubjectPublicKeyInfo.Clear();
            SBUtils.__Global.SetLength(ref FIssuerUniqueID, 0);
            SBUtils.__Global.SetLength(ref FSubjectUniqueID, 0);
        }

        /// <summary>
        /// The certificate's version.
        /// </summary>
        public byte Version{
            get {
                return FVersion;
            }
            set {
                FVersion = value;
            }
        }

        /// <summary>
        /// The certificate's serial number.
        /// </summary>
        public byte[] SerialNumber{
            get {
                return FSerialNumber;
            }
            // Stores the caller's array itself, not a copy, so later changes to that array show
            // here. IssuerUniqueID and SubjectUniqueID behave the same way.
            set {
                FSerialNumber = value;
            }
        }

        /// <summary>
        /// The certificate's signature identifier.
        /// </summary>
        public SBAlgorithmIdentifier.TElAlgorithmIdentifier SignatureIdentifier{
            get {
                return FSignatureIdentifier;
            }
        }

        /// <summary>
        /// Issuer's fully distinguished name.
        /// </summary>
        public SBStringList.TElStringList Issuer{
            get {
                return FIssuer;
            }
        }

        /// <summary>
        /// Subject's fully distinguished name.
        /// </summary>
        public SBStringList.TElStringList Subject{
            get {
                return FSubject;
            }
        }

        /// <summary>
        /// The public key information.
        /// </summary>
        public TElSubjectPublicKeyInfo SubjectPublicKeyInfo{
            get {
                return FSubjectPublicKeyInfo;
            }
        }

        /// <summary>
        /// The certificate issuer's unique ID.
        /// </summary>
        public byte[] IssuerUniqueID{
            get {
                return FIssuerUniqueID;
            }
            set {
                FIssuerUniqueID = value;
            }
        }

        /// <summary>
        /// The certificate subject's unique ID.
        /// </summary>
        public byte[] SubjectUniqueID{
            get {
                return FSubjectUniqueID;
            }
            set {
                FSubjectUniqueID = value;
            }
        }

        /// <summary>
        /// The validity period of the certificate.
        /// </summary>
        public TValidity Validity{
            get {
                return FValidity;
            }
            set {
                FValidity = value;
            }
        }
    }

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class TElX509CertificateChain : SBUtils.TSBControlBase {
        protected bool FDisposed;
        /// <summary>
        /// Holds this chain's own clones. Validate always checks the dates of index 0 and treats
        /// each later entry as the issuer of the one before it.
        /// </summary>
        protected SBUtils.ArrayList FCertificates;
        protected int GetCount()
        {
            return FCertificates.Count;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public TElX509Certificate GetCertificate(int Index)
        {
            return FCertificates[Index] as TElX509Certificate;
        }

        protected internal void DoAdd(TElX509Certificate Certificate)
        {
            // Stores a clone, so the caller keeps its own instance while the chain owns and later
            // disposes the copy. FChain links the copy back to this chain.
            TElX509Certificate tmp = new TElX509Certificate(null);
            Certificate.Clone(tmp, true);
            tmp.FChain = this;
            FCertificates.Add(tmp);
        }

        protected internal bool GetComplete()
        {
            // The chain is complete once its last entry is self-signed; an empty chain is never
            // complete.
            return (Count > 0) && (this[Count - 1].SelfSigned);
        }

        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed) {
                try {
                    if (Disposing) {
                        // Disposes entries from the end and removes each one, so no disposed
                        // certificate is left in the list, then frees the list itself. FDisposed
                        // is set only on explicit disposal.
                        while (FCertificates.Count > 0)
                        {
                            (FCertificates[FCertificates.Count - 1] as TElX509Certificate).Dispose();
                            FCertificates.RemoveAt(FCertificates.Count - 1);
                        }
                        {
                            object tmpfree = FCertificates;
                            SBUtils.__Global.FreeAndNil(ref tmpfree);
                            FCertificates = tmpfree as SBUtils.ArrayList;
                        }
                        FDisposed = true;
                    }
                }
                finally {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElX509CertificateChain(SBUtils.TSBComponentBase Owner) : base()
        {
            FCertificates = new SBUtils.ArrayList();
        }

        /// <summary>
        /// A simple method to build cert. chain.
        /// </summary>
        /// <param name="Certificate">Certificate to add at current chain position</param>
        public bool Add(TElX509Certificate Certificate)
        {
            TElX509Certificate tmpCert;
            bool Result = false;
            if (Certificate == null) return Result;
            // The first certificate is always accepted. Each later one needs a subject RDN
            // matching the issuer RDN of the current last entry, so certificates must be added
            // leaf first. A mismatch or null returns false and leaves the chain unchanged.
            if (FCertificates.Count > 0)
            {
                tmpCert = FCertificates[FCertificates.Count - 1] as TElX509Certificate;
                Result = SBRDN.__Global.CompareRDN(tmpCert.IssuerRDN, Certificate.SubjectRDN);
                if (!Result) return Result;
            }
            DoAdd(Certificate);
            return true;
        }

        /// <summary>
        /// Validates the certificate chain.
        /// </summary>
        public TSBCertificateValidity Validate(ref int Reason, System.DateTime ValidityMoment)
        {
            // With CheckCACertDates false, only the first certificate's dates are checked.
            return Validate(ref Reason, false, ValidityMoment);
        }

        /// <summary>
        /// Validates the certificate chain.
        /// </summary>
        public TSBCertificateValidity Validate(ref int Reason, bool CheckCACertDates, System.DateTime ValidityMoment)
        {
            // Reason starts as vrUnknownCA and Result as cvOk, and the walk goes from index 0
            // upward. Any date failure returns cvInvalid at once. Every entry except the last must
            // verify against the next, or the method returns cvInvalid with vrInvalidSignature. A
            // self-signed last entry gives cvSelfSigned, or cvInvalid if its own Validate fails.
            int I;
            TElX509Certificate tmp, nextcert;
            TSBCertificateValidity Result = TSBCertificateValidity.cvOk;
            Reason = __Global.vrUnknownCA;
            double moment = ValidityMoment.ToOADate();
            // A moment whose OLE Automation date is 0, which includes default(DateTime), is
            // replaced by the current UTC time.
            if (moment == 0.0)
            {
                System.DateTime now;
                now = System.DateTime.Now.ToUniversalTime();
                moment = now.ToOADate();
            }
            I = 0;
            {
                int lastIndex = FCertificates.Count - 1;
                while (I <= lastIndex) {
                    tmp = FCertificates[I] as TElX509Certificate;
                    if ((CheckCACertDates) || (I == 0))
                    {
                        System.DateTime validFrom;
                        validFrom = tmp.ValidFrom;
                        // The negated comparisons accept both boundaries: a ValidFrom equal to the
                        // moment is not flagged vrNotYetValid.
                        if (!(validFrom.ToOADate() <= moment))
                        {
                            Reason = Reason | __Global.vrNotYetValid;
                            Result = TSBCertificateValidity.cvInvalid;
                        }
                        System.DateTime validTo;
                        validTo = tmp.ValidTo;
                        if (!(validTo.ToOADate() >= moment))
                        {
                            Reason = Reason | __Global.vrExpired;
                            Result = TSBCertificateValidity.cvInvalid;
                        }

                    }
                    if (Result == TSBCertificateValidity.cvInvalid)
                    {
                        // 0xFFFF ^ vrUnknownCA is 0xFFDF, so the AND clears only that bit. A
                        // Reason of 40, which is vrUnknownCA plus vrExpired, becomes 8.
                        Reason = Reason & (0xFFFF ^ __Global.vrUnknownCA);
                        return Result;
                    }
                    // On success, both vrInvalidSignature and the initial vrUnknownCA are cleared.
                    if (I < FCertificates.Count - 1)
                    {
                        nextcert = FCertificates[I + 1] as TElX509Certificate;
                        if (tmp.ValidateWithCA(nextcert))
                        {
                            Reason = Reason & (0xFFFF ^ __Global.vrInvalidSignature);
                            Reason = Reason & (0xFFFF ^ __Global.vrUnknownCA);
                            Result = TSBCertificateValidity.cvOk;
                        }
                        else {
                            Reason = Reason | __Global.vrInvalidSignature;
                            Reason = Reason & (0xFFFF ^ __Global.vrUnknownCA);
                            Result = TSBCertificateValidity.cvInvalid;
                            return Result;
                        }

                    }
                    else if (tmp.SelfSigned)
                    {
                        // Only the last entry reaches this branch, and an invalid Result would
                        // already have returned, so cvSelfSigned is set here. The certificate's
                        // own Validate can still turn this into cvInvalid.
                        if (Result != TSBCertificateValidity.cvInvalid) Result = TSBCertificateValidity.cvSelfSigned;
                        Reason = Reason & (0xFFFF ^ __Global.vrUnknownCA);
                        if(!(tmp.Validate())) {
                            Result = TSBCertificateValidity.cvInvalid;
                            Reason = Reason | __Global.vrInvalidSignature;
                        }

                    }

                    I ++;
                }
            }
            // If the last entry is not self-signed, a one-entry chain returns cvOk with
            // vrUnknownCA still set, while a longer chain returns cvOk with that bit cleared. An
            // empty chain returns cvOk with Reason vrUnknownCA.
            return Result;
        }

        [System.Runtime.CompilerServices.IndexerName("Certificates")]
        public TElX509Certificate this[int Index]{
            get {
                return GetCertificate(Index);
            }
        }

        public bool Complete{
            get {
                return GetComplete();
            }
        }

        public int Count{
            get {
                return GetCount();
            }
        }
    }

}
