/*
 * Holds the parts of a PKCS#7 authenticated-data structure in memory: version, originator
 * certificates, MAC and digest algorithm identifiers, content type, content, two attribute sets,
 * the MAC value and a recipient list. It also defines an exception type for PKCS#7 errors. Content
 * is kept as a list of ASN.1 data sources. Reading Content joins every part, writing it replaces
 * all parts with one part, and DataSource hands out the first part, creating an empty one if none
 * exists. The encoding of the authenticated attributes is cached on first request and rebuilt only
 * after RecalculateAuthenticatedAttributes empties the cache.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

using SBUtils;
using SBHashFunction;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using SBBlowfish;
using SBCustomCertStorage;
using SBAES;
using SBRC2;
using SBRIPEMD;
using SBDES;
using SBSHA2;
using SBPKCS7Utils;
using SBX509;
using SBRDN;

namespace SBPKCS7
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPKCS7AuthenticatedData : IDisposable
    {
        internal int FVersion;
        internal TElCustomCertStorage FOriginatorCerts;
        internal byte[] FMacAlgorithm;
        internal byte[] FMacAlgorithmParams;
        internal byte[] FDigestAlgorithm;
        internal byte[] FDigestAlgorithmParams;
        internal byte[] FContentType;
        /// <summary>
        /// Ordered list of TElASN1DataSource parts; the logical content is their concatenation in
        /// list order.
        /// </summary>
        internal ArrayList FContentParts;
        internal TElPKCS7Attributes FAuthenticatedAttributes;
        internal TElPKCS7Attributes FUnauthenticatedAttributes;
        internal byte[] FMac;
        /// <summary>
        /// Holds TElPKCS7Recipient objects created by AddRecipient; the indices of later recipients
        /// shift down by one after RemoveRecipient.
        /// </summary>
        internal ArrayList FRecipientList;
        /// <summary>
        /// Cached encoding of FAuthenticatedAttributes; null or zero length means it is rebuilt on
        /// the next read.
        /// </summary>
        internal byte[] FAuthenticatedAttributesPlain;
        internal bool FDisposed;

        public TElPKCS7AuthenticatedData()
        {
            FRecipientList = new ArrayList();
            FAuthenticatedAttributes = new TElPKCS7Attributes();
            FUnauthenticatedAttributes = new TElPKCS7Attributes();
            // The originator certificates live in a memory storage that this object creates here
            // and frees in Dispose.
            FOriginatorCerts = new TElMemoryCertStorage(null);
            FContentParts = new ArrayList();
            // now defaults:
            FVersion = 0;
            FDisposed = false;
        }

        internal int GetRecipientCount()
        {
            return FRecipientList.Count;
        }

        /// <summary>
        /// Guarded by FDisposed, so a second call does nothing. The lists are emptied before they
        /// are freed, and every byte-array field is set to null, so members read after Dispose see
        /// null data.
        /// </summary>
        public virtual void Dispose()
        {
            TElPKCS7AuthenticatedData Self = this;
            if (!FDisposed)
            {
                FRecipientList.Clear();
                Self.ClearContentParts();

                object tempObject;
                tempObject = FContentParts;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FContentParts = tempObject as ArrayList;

                tempObject = FRecipientList;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FRecipientList = tempObject as ArrayList;

                tempObject = FAuthenticatedAttributes;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FAuthenticatedAttributes = tempObject as TElPKCS7Attributes;

                tempObject = FUnauthenticatedAttributes;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FUnauthenticatedAttributes = tempObject as TElPKCS7Attributes;

                tempObject = FOriginatorCerts;
                SBUtils.__Global.FreeAndNil(ref tempObject);
                FOriginatorCerts = tempObject as TElCustomCertStorage;

                FMacAlgorithm = null;
                FMacAlgorithmParams = null;
                FDigestAlgorithm = null;
                FDigestAlgorithmParams = null;
                FContentType = null;
                FMac = null;
                FAuthenticatedAttributesPlain = null;
                FDisposed = true;
            }
        }

        /// <summary>
        /// Returns the cached encoding when it has at least one byte. Otherwise it encodes the
        /// authenticated attributes under a SET tag (49, 0x31) and stores the result in the cache.
        /// Edits made to AuthenticatedAttributes after that are not seen here until
        /// RecalculateAuthenticatedAttributes empties the cache.
        /// </summary>
        internal byte[] GetAuthenticatedAttributesPlain()
        {
            int plainLength;

            if (FAuthenticatedAttributesPlain != null)
                plainLength = FAuthenticatedAttributesPlain.Length;
            else
                plainLength = 0;

            if (plainLength > 0)
                return FAuthenticatedAttributesPlain;
            else
            {
                int len;
                SBASN1Tree.TElASN1ConstrainedTag ctag = new SBASN1Tree.TElASN1ConstrainedTag();
                SBPKCS7Utils.__Global.SaveAttributes(ctag, FAuthenticatedAttributes, 49);

                // Two-pass save: the first call starts from an empty buffer and leaves the needed
                // size in len, and the buffer is grown to that size before the second call writes
                // the bytes.
                len = 0;
                SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, len);
                ctag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref len);
                SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, len);
                ctag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref len);
                return FAuthenticatedAttributesPlain;
            }
        }

        /// <summary>
        /// Appends a new empty recipient and returns its index, which is the position ArrayList.Add
        /// reports.
        /// </summary>
        public int AddRecipient()
        {
            return FRecipientList.Add(new TElPKCS7Recipient());
        }

        /// <summary>
        /// Out-of-range indices, negative ones included, return false and leave the list unchanged.
        /// </summary>
        public bool RemoveRecipient(int Index)
        {
            if ((Index >= 0) && (Index < FRecipientList.Count))
            {
                FRecipientList.RemoveAt(Index);
                return true;
            }
            else
                return false;
        }

        public int Version
        {
            get {
                return FVersion;
            }
            set {
                FVersion = value;
            }
        }

        public TElCustomCertStorage OriginatorCerts
        {
            get {
                return FOriginatorCerts;
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public TElPKCS7Recipient GetRecipient(int Index)
        {
            // Unlike GetContentPart, an out-of-range index yields null rather than an exception.
            if ((Index >= 0) && (Index < FRecipientList.Count))
                return FRecipientList[Index] as SBPKCS7.TElPKCS7Recipient;
            else
                return null;
        }

        [System.Runtime.CompilerServices.IndexerName("Recipients")]
        public SBPKCS7.TElPKCS7Recipient this[int Index]
        {
            get
            {
                TElPKCS7AuthenticatedData Self = this;

                return Self.GetRecipient(Index);
            }
        }

        public int RecipientCount
        {
            get
            {
                TElPKCS7AuthenticatedData Self = this;

                return Self.GetRecipientCount();
            }
        }

        public byte[] MacAlgorithm
        {
            get {
                return FMacAlgorithm;
            }
            set {
                FMacAlgorithm = value;
            }
        }

        public byte[] DigestAlgorithm
        {
            get {
                return FDigestAlgorithm;
            }
            set {
                FDigestAlgorithm = value;
            }
        }

        public byte[] ContentType
        {
            get {
                return FContentType;
            }
            set {
                FContentType = value;
            }
        }

        /// <summary>
        /// The caller's source is cloned into a freshly created part, so the list keeps its own
        /// object rather than the caller's.
        /// </summary>
        internal int AddContentPart(SBASN1Tree.TElASN1DataSource DataSource)
        {
            SBASN1Tree.TElASN1DataSource Part = new SBASN1Tree.TElASN1DataSource();
            DataSource.Clone(Part);
            return FContentParts.Add(Part);
        }

        internal int AddContentPart(byte[] Value)
        {
            SBASN1Tree.TElASN1DataSource Part = new SBASN1Tree.TElASN1DataSource();
            Part.Init(Value);
            return FContentParts.Add(Part);
        }

        /// <summary>
        /// Wraps Size bytes of Buffer starting at StartIndex as one more part, appended after the
        /// existing ones.
        /// </summary>
        internal int AddContentPart(byte[] Buffer, int StartIndex, int Size)
        {
            SBASN1Tree.TElASN1DataSource Part = new SBASN1Tree.TElASN1DataSource();
            Part.Init(Buffer, StartIndex, Size);
            return FContentParts.Add(Part);
        }

        internal void ClearContentParts()
        {
            FContentParts.Clear();
        }

        /// <summary>
        /// Indexes the part list directly, so an index outside 0..ContentPartCount-1 throws the
        /// ArrayList out-of-range exception.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public SBASN1Tree.TElASN1DataSource GetContentPart(int Index)
        {
            return FContentParts[Index] as SBASN1Tree.TElASN1DataSource;
        }

        public SBASN1Tree.TElASN1DataSource get_ContentParts(int Index)
        {
            TElPKCS7AuthenticatedData Self = this;

            return Self.GetContentPart(Index);
        }

        internal int GetContentPartCount()
        {
            return FContentParts.Count;
        }

        public int ContentPartCount
        {
            get
            {
                TElPKCS7AuthenticatedData Self = this;

                return Self.GetContentPartCount();
            }
        }

        /// <summary>
        /// Concatenates each part's ToBuffer output in list order. With parts {1,2} and {3} the
        /// result is {1,2,3}; with no parts it is the empty buffer.
        /// </summary>
        internal byte[] GetContent()
        {
            TElPKCS7AuthenticatedData Self = this;
            int i;
            byte[] tempBuff;
            tempBuff = SBUtils.__Global.EmptyBuffer;
            // The bound is raised by one so that the do-while visits indices 0 through
            // ContentPartCount-1. When the count is zero, the body is skipped.
            int stop17 = Self.ContentPartCount - 1;
            i = 0;
            if (i <= stop17) {
                stop17++;
                do {
                    tempBuff = (byte[])((SBUtils.TBufferTypeConst)tempBuff + Self.get_ContentParts(i).ToBuffer());
                i ++;
                } while (i != stop17);
            }
            return tempBuff;
        }

        /// <summary>
        /// Replaces all existing parts with a single part holding Value, so a later read of Content
        /// returns exactly Value.
        /// </summary>
        internal void SetContent(byte[] Value)
        {
            TElPKCS7AuthenticatedData Self = this;
            Self.ClearContentParts();
            Self.AddContentPart(Value);
        }

        /// <summary>
        /// Makes sure at least one part exists and returns the first one; any further parts are not
        /// part of the returned source.
        /// </summary>
        internal SBASN1Tree.TElASN1DataSource GetDataSource()
        {
            TElPKCS7AuthenticatedData Self = this;
            if (Self.ContentPartCount == 0)
                FContentParts.Add(new TElASN1DataSource());

            return Self.GetContentPart(0);
        }

        public byte[] Content
        {
            get
            {
                TElPKCS7AuthenticatedData Self = this;

                return Self.GetContent();
            }
            set
            {
                TElPKCS7AuthenticatedData Self = this;

                Self.SetContent(value);
            }
        }

        public TElPKCS7Attributes AuthenticatedAttributes
        {
            get {
                return FAuthenticatedAttributes;
            }
        }

        public TElPKCS7Attributes UnauthenticatedAttributes
        {
            get {
                return FUnauthenticatedAttributes;
            }
        }

        public byte[] Mac
        {
            get {
                return FMac;
            }
            set {
                FMac = value;
            }
        }

        public byte[] AuthenticatedAttributesPlain
        {
            get {
                TElPKCS7AuthenticatedData Self = this;

                return Self.GetAuthenticatedAttributesPlain();
            }
        }

        /// <summary>
        /// Empties the cache and re-encodes at once. Call this after changing
        /// AuthenticatedAttributes and before reading AuthenticatedAttributesPlain.
        /// </summary>
        public void RecalculateAuthenticatedAttributes()
        {
            TElPKCS7AuthenticatedData Self = this;
            SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, 0);
            Self.GetAuthenticatedAttributesPlain();
        }

        public SBASN1Tree.TElASN1DataSource DataSource
        {
            get
            {
                TElPKCS7AuthenticatedData Self = this;

                return Self.GetDataSource();
            }
        }
    }


    /// <summary>
    /// Exception type for PKCS#7 errors; each constructor passes its arguments straight to the base
    /// class.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElPKCS7Error : SBUtils.EZalreNoError
    {
        public EElPKCS7Error(string Message) : base(Message)
        {
        }

        public EElPKCS7Error(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
        {
        }

        public EElPKCS7Error(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
