/*
 * Represents an X.509 certificate revocation list (CRL). It reads DER, Base64 or PEM input into an
 * issuer, update times, a signature algorithm, extensions and a list of revoked serial numbers,
 * and it checks the CRL signature against a certificate's public key. LoadFromBuffer is the
 * central step. The stream and PEM loaders feed it. It calls ParseCertList, which in turn calls
 * ParseRevokedCertificates. It keeps the raw to-be-signed bytes for Validate, and it keeps the
 * decoded CRL bytes, which SaveToBuffer and the PEM savers hand back. Add, Remove and IndexOf edit
 * the in-memory item list. They act on a certificate only when its issuer name has every attribute
 * of the CRL issuer. SaveCertList and SaveRevokedCertificates build a tbsCertList tree from the
 * current field values.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SBCRL
{
    using SystemIO = System.IO;
    using SBX509;
    using SBUtils;
    using SBRDN;
    using SBASN1Tree;
    using SBAlgorithmIdentifier;
    using SBCryptoProv;
    using SBCustomCrypto;
    using SBPublicKeyCrypto;
    using SBEncoding;
    using SBPEM;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCertificateRevocationList : TSBControlBase
    {
        /// <summary>
        /// Issuer name of the CRL. It is created in the constructor and filled in place by
        /// ParseCertList, so it is never null before Dispose.
        /// </summary>
        protected TElRelativeDistinguishedName FIssuer;
        protected DateTime FThisUpdate;
        /// <summary>
        /// DateTime.MinValue means the optional nextUpdate field is absent, both when parsing and
        /// when saving.
        /// </summary>
        protected DateTime FNextUpdate;
        /// <summary>
        /// Set to 2 only when the tbsCertList starts with a version INTEGER. Otherwise it stays 0
        /// after LoadFromBuffer resets it. Extensions, both CRL-wide and per entry, are accepted
        /// only when this is 2.
        /// </summary>
        protected Int32 FVersion;
        protected String FLocation;
        protected SBUtils.ArrayList FItems;
        protected Boolean FDisposed;
        /// <summary>
        /// Signature bits from the BIT STRING, with a leading zero unused-bits byte removed by
        /// LoadFromBuffer.
        /// </summary>
        protected byte[] FSignature;
        /// <summary>
        /// Stays null until a load succeeds far enough to parse the inner algorithm. Validate and
        /// GetSignatureAlgorithm depend on that.
        /// </summary>
        protected TElAlgorithmIdentifier FSignatureAlgorithm;
        protected TElCRLExtensions FExtensions;
        /// <summary>
        /// Exact encoded bytes of the tbsCertList as they appeared in the input. Validate checks
        /// the signature over these bytes, not over any re-encoding.
        /// </summary>
        protected byte[] FTBS;
        /// <summary>
        /// Decoded CRL bytes kept from the last successful load. SaveToBuffer returns only these
        /// bytes, so changes made through Add, Remove or the setters are not reflected in them.
        /// </summary>
        protected byte[] FCRLBinary;
        /// <summary>
        /// Walks the tbsCertList SEQUENCE field by field with a moving Index, because version and
        /// nextUpdate are optional. Returns 0 on success, or the first error code reached. 8705 is
        /// the general structure error and is reset after each step that may have changed Result.
        /// </summary>
        protected Int32 ParseCertList(TElASN1ConstrainedTag Tag)
        {
            TElASN1SimpleTag VersionTag;
            Int32 Result;
            Int32 Index;

            Result = 8705;
            if (Tag.TagId != 0x30)
                return Result;
            if (Tag.Count < 1)
                return Result;
            // A leading simple field must be the version INTEGER holding the single byte 1 or 2.
            // When the first field is constrained, no version is present and Index stays 0, so
            // that field is read as the algorithm.
            Index = 0;
            if (Tag.GetField(Index).IsConstrained == false)
            {
                if (Tag.GetField(Index).TagId != 0x02)
                    return Result;
                VersionTag = Tag.GetField(Index) as TElASN1SimpleTag;
                if (VersionTag.Content == null || VersionTag.Content.Length != 1 ||
                    (VersionTag.Content[0] != 2 && VersionTag.Content[0] != 1))
                    return Result;
                FVersion = 2;
                Index += 1;
            }
            // Frees the algorithm left over from an earlier load before it is replaced.
            if (FSignatureAlgorithm != null)
            {
                Object Temp = FSignatureAlgorithm; SBUtils.__Global.FreeAndNil(ref Temp); FSignatureAlgorithm = Temp as TElAlgorithmIdentifier;
            }
            // A failure to build the identifier from this field is caught and reported as 8706
            // rather than passed to the caller.
            try
            {
                FSignatureAlgorithm = TElAlgorithmIdentifier.CreateFromTag(Tag.GetField(Index) as TElASN1ConstrainedTag);
            }
            catch
            {
                Result = 8706;
                return Result;
            }
            Result = 8705;
            Index += 1;
            if (Index >= Tag.Count)
                return Result;
            if (Tag.GetField(Index).IsConstrained == false)
                return Result;
            // The issuer must be a constrained field that FIssuer can load. This overwrites the
            // issuer of any earlier CRL.
            if (FIssuer.LoadFromTag(Tag.GetField(Index) as TElASN1ConstrainedTag, false) == false)
                return Result;
            Index += 1;
            if (Index >= Tag.Count)
                return 8705;
            if (Tag.GetField(Index).IsConstrained)
                return Result;
            // thisUpdate is required and may be UTCTime (0x17) or GeneralizedTime (0x18). Any
            // other simple tag fails with 8705.
            if (Tag.GetField(Index).TagId == 0x17)
                FThisUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag.GetField(Index) as TElASN1SimpleTag).Content), false);
            else
                if (Tag.GetField(Index).TagId == 0x18)
                    FThisUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag.GetField(Index) as TElASN1SimpleTag).Content));
                else
                    return Result;
            Index += 1;
            // From here on the required fields are done, so Result is 0. A CRL that ends after
            // thisUpdate is valid and has no nextUpdate.
            Result = 0;
            if (Index >= Tag.Count)
            {
                FNextUpdate = DateTime.MinValue;
                return Result;
            }
            // nextUpdate is recognised only as a simple field. A constrained field here is passed
            // on to the revoked-list and extension checks.
            if (Tag.GetField(Index).IsConstrained == false)
            {
                if (Tag.GetField(Index).TagId == 0x17)
                    FNextUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag.GetField(Index) as TElASN1SimpleTag).Content), false);
                else
                    if (Tag.GetField(Index).TagId == 0x18)
                        FNextUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag.GetField(Index) as TElASN1SimpleTag).Content));
                    else
                        return Result;
                Index += 1;
            }
            if (Index >= Tag.Count)
                return Result;
            // The revoked-certificates sequence is optional. A parse error in it is returned at
            // once.
            if (Tag.GetField(Index).IsConstrained
            &&
            Tag.GetField(Index).TagId == 0x30)
            {
                Result = ParseRevokedCertificates(Tag.GetField(Index) as TElASN1ConstrainedTag);
                if (Result != 0)
                    return Result;
                Index += 1;
            }
            if (Index >= Tag.Count)
                return Result;
            // Extensions use the explicit context tag [0] (0xA0) and need a version field. For
            // example, a v1 layout with no version INTEGER leaves FVersion at 0 and gets 8709. A
            // trailing constrained field with another tag ends parsing with 0.
            if (Tag.GetField(Index).IsConstrained
            &&
            Tag.GetField(Index).TagId == 0xA0)
            {
                if (FVersion != 2)
                {
                    Result = 8709;
                    return Result;
                }
                FExtensions.LoadFromTag(Tag.GetField(Index) as TElASN1ConstrainedTag);
            }
            else
                return Result;
            return 0;
        }//TElCertificateRevocationList.ParseCertList

        /// <summary>
        /// Parses the revokedCertificates SEQUENCE. Each entry must be a SEQUENCE of serial
        /// INTEGER, revocation time and, optionally, an extensions field. Every accepted entry is
        /// appended to FItems, so the caller must clear the list first.
        /// </summary>
        protected Int32 ParseRevokedCertificates(TElASN1ConstrainedTag Tag)
        {
            byte[] SerialNumber;
            // Kept across loop passes, but every accepted entry assigns it before use, because the
            // time field is required.
            DateTime RevocationDate = DateTime.MinValue;
            TElRevocationItem CRLItem;

            Int32 Result;
            Int32 I;
            TElASN1ConstrainedTag SubTag;

            Result = 8705;
            if (Tag.TagId != 0x30)
                return Result;
            for (I = 0; I <= (Tag.Count - 1); I++)
            {
                if (Tag.GetField(I).IsConstrained == false || Tag.GetField(I).TagId != 0x30)
                    return Result;
                SubTag = Tag.GetField(I) as TElASN1ConstrainedTag;
                // Entries with fewer than two fields fail the whole parse. Entries already
                // appended by earlier passes stay in FItems.
                if (SubTag.Count < 2)
                    return Result;
                if (SubTag.GetField(0).IsConstrained || SubTag.GetField(0).TagId != 0x02)
                    return Result;
                // The serial is stored as the raw INTEGER content, including any leading zero byte
                // used for sign.
                SerialNumber = (SubTag.GetField(0) as TElASN1SimpleTag).Content;
                if (SubTag.GetField(1).IsConstrained == false && SubTag.GetField(1).TagId == 0x17)
                    RevocationDate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes((SubTag.GetField(1) as TElASN1SimpleTag).Content), false);
                else
                    if (SubTag.GetField(1).IsConstrained == false
                &&
                SubTag.GetField(1).TagId == 0x18)
                        RevocationDate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((SubTag.GetField(1) as TElASN1SimpleTag).Content));
                    else
                        return Result;
                // A third field, which holds entry extensions, is allowed only when the list has a
                // version field.
                if (SubTag.Count == 3 && FVersion != 2)
                {
                    Result = 8709;
                    return Result;
                }
                CRLItem = new TElRevocationItem();
                if (SubTag.Count == 3)
                    Result = CRLItem.Extensions.LoadFromTag(SubTag.GetField(2) as TElASN1ConstrainedTag);
                CRLItem.SerialNumber = SerialNumber;
                CRLItem.RevocationDate = RevocationDate;
                FItems.Add(CRLItem);
            }
            return 0;
        }//TElCertificateRevocationList.ParseRevokedCertificates

        /// <summary>
        /// Builds a tbsCertList into Tag from the current fields, in DER order: version INTEGER
        /// with content 1, signature algorithm, issuer, thisUpdate, optional nextUpdate, optional
        /// revoked list, optional [0] extensions. FSignatureAlgorithm must be non-null here.
        /// </summary>
        protected void SaveCertList(TElASN1ConstrainedTag Tag, TElX509Certificate Certificate)
        {
            TElASN1SimpleTag STag;
            TElASN1ConstrainedTag CTag;

            Tag.TagId = 0x30;
            STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
            STag.TagId = 0x02;
            STag.Content = SBUtils.__Global.GetByteArrayFromByte((byte)1);
            CTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FSignatureAlgorithm.SaveToTag(CTag);
            CTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FIssuer.SaveToTag(CTag);
            STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
            // Follows the X.509 time rule: years up to 2049 are written as UTCTime and years from
            // 2050 as GeneralizedTime. For example, 2049-12-31 becomes 0x17 and 2050-01-01 becomes
            // 0x18.
            if (FThisUpdate.Year < 2050)
            {
                STag.TagId = 0x17;
                STag.Content = (byte[])(TBufferTypeConst)SBUtils.__Global.DateTimeToUTCTime(FThisUpdate, false);
            }
            else
            {
                STag.TagId = 0x18;
                STag.Content = (byte[])(TBufferTypeConst)SBUtils.__Global.DateTimeToGeneralizedTime(FThisUpdate);
            }
            // A nextUpdate of DateTime.MinValue is omitted, which mirrors how ParseCertList marks
            // a missing field.
            if (FNextUpdate != DateTime.MinValue)
            {
                STag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag;
                if (FNextUpdate.Year < 2050)
                {
                    STag.TagId = 0x17;
                    STag.Content = (byte[])(TBufferTypeConst)SBUtils.__Global.DateTimeToUTCTime(FNextUpdate, false);
                }
                else
                {
                    STag.TagId = 0x18;
                    STag.Content = (byte[])(TBufferTypeConst)SBUtils.__Global.DateTimeToGeneralizedTime(FNextUpdate);
                }
            }
            // An empty revoked list is left out entirely instead of being written as an empty
            // SEQUENCE.
            if (FItems.Count > 0)
            {
                CTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                SaveRevokedCertificates(CTag);
            }

            // Extensions are written only when some are set, using the explicit [0] wrapper with a
            // nested tag that SaveToTag fills.
            if (FExtensions.Included != 0 || FExtensions.OtherCount > 0)
            {
                CTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                CTag.TagId = 0xA0;
                CTag = CTag.GetField(CTag.AddField(true)) as TElASN1ConstrainedTag;
                FExtensions.SaveToTag(CTag);
            }
        }//TElCertificateRevocationList.SaveCertList

        /// <summary>
        /// Writes one SEQUENCE per item in list order: serial, revocation time (with the same 2050
        /// switch as SaveCertList), and extensions only when the item has any.
        /// </summary>
        protected void SaveRevokedCertificates(TElASN1ConstrainedTag Tag)
        {
            Int32 J;
            TElASN1ConstrainedTag SubTag;
            TElASN1ConstrainedTag ExtTag;
            TElASN1SimpleTag STag;

            Tag.TagId = 0x30;
            for (J = 0; J <= (FItems.Count - 1); J++)
            {
                SubTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                SubTag.TagId = 0x30;
                STag = SubTag.GetField(SubTag.AddField(false)) as TElASN1SimpleTag;
                STag.TagId = 0x02;
                STag.Content = (FItems[J] as TElRevocationItem).SerialNumber;
                STag = SubTag.GetField(SubTag.AddField(false)) as TElASN1SimpleTag;
                if ((FItems[J] as TElRevocationItem).RevocationDate.Year < 2050)
                {
                    STag.TagId = 0x17;
                    STag.Content = (byte[])(TBufferTypeConst)SBUtils.__Global.DateTimeToUTCTime((FItems[J] as TElRevocationItem).RevocationDate, false);
                }
                else
                {
                    STag.TagId = 0x18;
                    STag.Content = (byte[])(TBufferTypeConst)SBUtils.__Global.DateTimeToGeneralizedTime((FItems[J] as TElRevocationItem).RevocationDate);
                }
                if ((FItems[J] as TElRevocationItem).Extensions.Included != 0 || (FItems[J] as TElRevocationItem).Extensions.OtherCount > 0)
                {
                    ExtTag = SubTag.GetField(SubTag.AddField(true)) as TElASN1ConstrainedTag;
                    (FItems[J] as TElRevocationItem).Extensions.SaveToTag(ExtTag);
                }
            }
        }//TElCertificateRevocationList.SaveRevokedCertificates

        /// <summary>
        /// Empties both the items and the stored CRL bytes. After this, SaveToBuffer reports 8719
        /// until another load succeeds.
        /// </summary>
        protected void ClearList()
        {
            FItems.Clear();
            SBUtils.__Global.SetLength(ref FCRLBinary, 0);
        }//TElCertificateRevocationList.ClearList

        protected Int32 GetCount()
        {
            return FItems.Count;
        }//TElCertificateRevocationList.GetCount

        /// <summary>
        /// Returns 32767 while no algorithm has been loaded.
        /// </summary>
        protected Int32 GetSignatureAlgorithm()
        {
            if (FSignatureAlgorithm != null)
                return FSignatureAlgorithm.Algorithm;
            return 32767;
        }//TElCertificateRevocationList.GetSignatureAlgorithm

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public TElRevocationItem GetItems(Int32 Index)
        {
            return FItems[Index] as TElRevocationItem;
        }//TElCertificateRevocationList.GetItems

        /// <summary>
        /// Runs only once, guarded by FDisposed. Owned objects are freed only on an explicit
        /// Dispose(true), and base.Dispose always runs, even if freeing throws.
        /// </summary>
        protected override void Dispose(Boolean Disposing)
        {
            if (FDisposed == false)
            {
                try
                {
                    if (Disposing)
                    {
                        // ClearList must run before FItems is freed, because it calls
                        // FItems.Clear.
                        ClearList();
                        { Object Temp = FItems; SBUtils.__Global.FreeAndNil(ref Temp); FItems = Temp as SBUtils.ArrayList; };
                        { Object Temp = FIssuer; SBUtils.__Global.FreeAndNil(ref Temp); FIssuer = Temp as TElRelativeDistinguishedName; };
                        { Object Temp = FExtensions; SBUtils.__Global.FreeAndNil(ref Temp); FExtensions = Temp as TElCRLExtensions; };
                        if (FSignatureAlgorithm != null)
                        {
                            { Object Temp = FSignatureAlgorithm; SBUtils.__Global.FreeAndNil(ref Temp); FSignatureAlgorithm = Temp as TElAlgorithmIdentifier; };
                        };
                        System.GC.SuppressFinalize(this);
                    };
                    FDisposed = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }//TElCertificateRevocationList.Dispose

        /// <summary>
        /// Owner is not stored. FSignatureAlgorithm stays null until LoadFromBuffer parses one.
        /// </summary>
        public TElCertificateRevocationList(SBUtils.Component Owner)
        {
            FIssuer = new TElRelativeDistinguishedName();
            FSignatureAlgorithm = null;
            FItems = new SBUtils.ArrayList();
            FExtensions = new TElCRLExtensions();
            FDisposed = false;
        }//TElCertificateRevocationList.Create

        /// <summary>
        /// Adds a revocation entry for Certificate and returns its index, or -1 if the
        /// certificate's issuer does not match or its serial is already listed. The revocation date
        /// is the current time in UTC.
        /// </summary>
        public Int32 Add(TElX509Certificate Certificate)
        {
            TElRevocationItem CRLItem;
            SBUtils.__Global.CheckLicenseKey();
            SBUtils.ArrayList attrs;
            Boolean found = false;
            Int32 J,I;

            attrs = new SBUtils.ArrayList();
            // Issuer match: for each attribute of the CRL issuer, the certificate's issuer must
            // hold a value with the same OID and identical bytes. If the CRL issuer is empty, the
            // loop does not run and any certificate passes.
            for (I = 0; I <= (FIssuer.Count - 1); I++)
            {
                Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(I), attrs);
                found = false;
                for (J = 0; J <= (attrs.Count - 1); J++)
                    if (SBUtils.__Global.CompareMem(attrs[J] as byte[], FIssuer[I]))
                    {
                        found = true;
                        break;
                    };
                if (found == false)
                {
                    return -1;
                }
            };
            for (J = 0; J <= (FItems.Count - 1); J++)
            {
                if (SBX509.__Global.SerialNumberCorresponds(Certificate, (FItems[J] as TElRevocationItem).FSerialNumber))
                {
                    return -1;
                }
            };
            CRLItem = new TElRevocationItem();
            // Takes the certificate's serial in its original encoded form, which is the form
            // SerialNumberCorresponds compares against in IndexOf and Remove.
            CRLItem.FSerialNumber = SBX509.__Global.GetOriginalSerialNumber(Certificate);
            CRLItem.FRevocationDate = DateTime.Now.ToUniversalTime();
            return FItems.Add(CRLItem);
        }//TElCertificateRevocationList.Add

        /// <summary>
        /// Adds an entry for a raw serial number and returns its index. It returns -1 when an entry
        /// with equal content already exists. No issuer check is done.
        /// </summary>
        public Int32 Add(byte[] SerialNumber)
        {
            Int32 J;
            TElRevocationItem CRLItem;

            for (J = 0; J <= (FItems.Count - 1); J++)
            {
                if (SBUtils.__Global.CompareContent((FItems[J] as TElRevocationItem).FSerialNumber, SerialNumber))
                    return -1;
            };
            CRLItem = new TElRevocationItem();
            // Copies the serial, so later changes to the caller's array do not alter the stored
            // entry.
            CRLItem.FSerialNumber = SBUtils.__Global.CloneBuffer(SerialNumber);
            CRLItem.FRevocationDate = DateTime.Now.ToUniversalTime();
            return FItems.Add(CRLItem);
        }// TElCertificateRevocationList.Add

        /// <summary>
        /// Copies Source by saving its stored CRL bytes and loading them here. This instance is
        /// cleared before parsing, and any load error is thrown as EElCRLError. Location is copied
        /// separately because it is not part of the encoded CRL.
        /// </summary>
        public void Assign(TElCertificateRevocationList Source)
        {
            byte[] TempBuffer;

            Source.SaveToBuffer(out TempBuffer);
            if (LoadFromBuffer(TempBuffer) != 0)
                throw new EElCRLError("Invalid CRL");
            FLocation = Source.Location;
        }// TElCertificateRevocationList.Assign

        /// <summary>
        /// Removes the first entry whose serial matches Certificate, after the same per-attribute
        /// issuer check as Add. Returns false when the issuer does not match or no entry matches.
        /// </summary>
        public Boolean Remove(TElX509Certificate Certificate)
        {
            SBUtils.ArrayList attrs;
            Boolean found = false;
            Int32 J, I;

            SBUtils.__Global.CheckLicenseKey();
            attrs = new SBUtils.ArrayList();
            for (I = 0; I <= (FIssuer.Count - 1); I++)
            {
                Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(I), attrs);
                if (attrs.IndexOf(FIssuer[I]) < 0)
                    found = false;
                for (J = 0; J <= (attrs.Count - 1); J++)
                    if (SBUtils.__Global.CompareMem(attrs[J] as byte[], FIssuer[I]))
                    {
                        found = true;
                        break;
                    }
                if (found == false)
                {
                    return false;
                }
            }
            for (J = 0; J <= (FItems.Count - 1); J++)
            {
                if (SBX509.__Global.SerialNumberCorresponds(Certificate, (FItems[J] as TElRevocationItem).FSerialNumber))
                {
                    FItems.RemoveAt(J);
                    return true;
                }
            }
            return false;
        }//TElCertificateRevocationList.Remove

        /// <summary>
        /// Returns false, with no change, for an index outside 0 to Count-1.
        /// </summary>
        public Boolean Remove(Int32 Index)
        {
            if (Index >= 0 && Index < FItems.Count)
            {
                FItems.RemoveAt(Index);
                return true;
            }
            return false;
        }//TElCertificateRevocationList.Remove

        public Boolean IsPresent(TElX509Certificate Certificate)
        {
            return (IndexOf(Certificate) >= 0);
        }//TElCertificateRevocationList.IsPresent

        /// <summary>
        /// Returns the index of the first entry matching the certificate's serial, or -1 when the
        /// issuer check fails or no entry matches.
        /// </summary>
        public Int32 IndexOf(TElX509Certificate Certificate)
        {
            SBUtils.ArrayList attrs;
            Boolean found;
            Int32 J,I;
            Int32 Result = -1;

            SBUtils.__Global.CheckLicenseKey();
            attrs = new SBUtils.ArrayList();
            for (I = 0; I <= (FIssuer.Count - 1); I++)
            {
                Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(I), attrs);
                found = false;
                for (J = 0; J <= (attrs.Count - 1); J++)
                    if (SBUtils.__Global.CompareMem(attrs[J] as byte[], FIssuer[I]))
                    {
                        found = true;
                        break;
                    };
                if (found == false)
                {
                    return Result;
                }
            };
            for (J = 0; J <= (FItems.Count - 1); J++)
            {
                if (SBX509.__Global.SerialNumberCorresponds(Certificate, (FItems[J] as TElRevocationItem).FSerialNumber))
                {
                    Result = J;
                    break;
                }
            };
            return Result;
        }//TElCertificateRevocationList.IndexOf

        public void Clear()
        {
            ClearList();
        }//TElCertificateRevocationList.Clear

        /// <summary>
        /// Loads a CRL from raw DER, Base64 or UTF-16 Base64 bytes and returns 0 or an error code.
        /// Earlier contents are cleared first, so a failed load leaves an empty list with no stored
        /// bytes.
        /// </summary>
        public Int32 LoadFromBuffer(byte[] Buffer)
        {
            TElASN1ConstrainedTag Tag;
            TElASN1ConstrainedTag SubTag;
            TElAlgorithmIdentifier Identifier;
            byte[] Data = null;
            Int32 Result;
            Int32 Err;

            SBUtils.__Global.CheckLicenseKey();
            FVersion = 0;
            SBUtils.__Global.SetLength(ref FCRLBinary, 0);
            ClearList();
            // Err first holds the input length. The Base64 decoders update it through ref. The
            // decoded output is never longer than the input, so Data sized to the input length is
            // large enough.
            Err = (Buffer != null ? Buffer.Length : 0);
            SBUtils.__Global.SetLength(ref Data, Err);
            if (SBPEM.__Global.IsBase64UnicodeSequence(Buffer))
                SBEncoding.__Global.Base64UnicodeDecode(Buffer, ref Data, ref Err);
            else
                if (SBPEM.__Global.IsBase64Sequence(Buffer))
                SBEncoding.__Global.Base64Decode(Buffer, ref Data, ref Err);
            else
                SBUtils.__Global.Move(Buffer, 0, Data, 0, Err);
            Tag = new TElASN1ConstrainedTag();
            Result = 8705;
            Err = Tag.LoadFromBufferSingle(Data);
            if (Err == -1)
            {
                return Result;
            }
            // The parsed tree must contain exactly one top-level element. This is the
            // CertificateList SEQUENCE, which must have exactly three fields: tbsCertList,
            // signatureAlgorithm and signatureValue.
            if (Tag.Count != 1)
            {
                return Result;
            }
            SubTag = Tag.GetField(0) as TElASN1ConstrainedTag;
            if (SubTag == null || SubTag.IsConstrained == false || SubTag.TagId != 0x30 || SubTag.Count != 3)
            {
                return Result;
            }
            if (SubTag.GetField(0).IsConstrained == false)
            {
                return Result;
            }

            Result = ParseCertList(SubTag.GetField(0) as TElASN1ConstrainedTag);
            if (Result != 0)
            {
                return Result;
            }

            // Copies the tbsCertList bytes from Data, using the tag's offset and full size, so
            // Validate can check the signature over the bytes exactly as they were encoded.
            SBUtils.__Global.SetLength(ref FTBS, (Int32)SubTag.GetField(0).TagSize);
            SBUtils.__Global.Move(Data, (Int32)SubTag.GetField(0).TagOffset, FTBS, 0, (FTBS != null ? FTBS.Length : 0));
            Result = 8708;
            if (SubTag.GetField(1).IsConstrained == false)
            {
                return Result;
            }

            try
            {
                Identifier = TElAlgorithmIdentifier.CreateFromTag(SubTag.GetField(1) as TElASN1ConstrainedTag);
            }
            catch
            {
                return Result;
            }
            // The outer signature algorithm must equal the one inside tbsCertList. A mismatch is
            // rejected with 8708, and the temporary identifier is freed on both paths.
            if (Identifier.Equals(FSignatureAlgorithm) == false)
            {
                { Object Temp = Identifier; SBUtils.__Global.FreeAndNil(ref Temp); Identifier = Temp as TElAlgorithmIdentifier; };
                return Result;
            }
            { Object Temp = Identifier; SBUtils.__Global.FreeAndNil(ref Temp); Identifier = Temp as TElAlgorithmIdentifier; };
            // signatureValue must be a BIT STRING (0x03).
            if (SubTag.GetField(2).IsConstrained
            ||
            SubTag.GetField(2).TagId != 0x03)
            {
                Result = 8705;
                return Result;
            }
            FSignature = (SubTag.GetField(2) as TElASN1SimpleTag).Content;
            // The first content byte of a BIT STRING counts its unused bits. When that count is
            // zero, the byte is removed so FSignature holds only the signature.
            if (FSignature != null && FSignature.Length > 0 && FSignature[0] == 0)
                FSignature = SBUtils.__Global.CloneBuffer(FSignature, 1, FSignature.Length - 1);
            // The CRL bytes are stored only after every check has passed. Any earlier return
            // leaves FCRLBinary empty.
            FCRLBinary = SBUtils.__Global.CloneBuffer(Data, 0, Err);
            return 0;
        }//TElCertificateRevocationList.LoadFromBuffer

        /// <summary>
        /// Two-pass wrapper around the sized overload. The first call, with a length of 0, only
        /// learns the needed size. The second call fills the buffer. On an error the buffer is cut
        /// to zero length, and the code from the second call is returned.
        /// </summary>
        public Int32 SaveToBuffer(out byte[] Buffer)
        {
            Int32 Len = 0;
            Int32 CRLBinaryLength;

            Buffer = null;
            SaveToBuffer(ref Buffer, ref Len);
            SBUtils.__Global.SetLength(ref Buffer, Len);
            CRLBinaryLength = SaveToBuffer(ref Buffer, ref Len);
            if (CRLBinaryLength == 0)
                SBUtils.__Global.SetLength(ref Buffer, Len);
            else
                SBUtils.__Global.SetLength(ref Buffer, 0);
            return CRLBinaryLength;
        }//TElCertificateRevocationList.SaveToBuffer

        /// <summary>
        /// Copies the stored CRL bytes into Buffer when Size is at least their length. Size is
        /// always set to the real length. If nothing is stored, the result is 8719. If the buffer
        /// is too small, the result is 8717. For example, with 300 stored bytes, Size 0 gives 8717
        /// and Size 300, while Size 512 copies the bytes and returns 0 with Size 300.
        /// </summary>
        public Int32 SaveToBuffer(ref byte[] Buffer, ref Int32 Size)
        {
            Int32 BinaryLength = (FCRLBinary != null ? FCRLBinary.Length : 0);

            if (BinaryLength == 0)
            {
                return 8719;
            };
            if (Size >= BinaryLength)
            {
                Size = BinaryLength;
                SBUtils.__Global.Move(FCRLBinary, 0, Buffer, 0, Size);
                return 0;
            }
            else
            {
                Size = BinaryLength;
                return 8717;
            }
        }//TElCertificateRevocationList.SaveToBuffer

        /// <summary>
        /// Decodes PEM (with Passphrase if it is encrypted) and loads the result. The first Decode
        /// call only sizes BinBuffer through ResultLeng. The header it returns is not used.
        /// </summary>
        public Int32 LoadFromBufferPEM(byte[] Buffer, String Passphrase)
        {
            String header = null;
            Int32 ResultLeng;
            byte[] BinBuffer = default(byte[]);
            Int32 Result;

            ResultLeng = 0;
            SBPEM.__Global.Decode(Buffer, ref BinBuffer, Passphrase, ref ResultLeng, ref header);
            SBUtils.__Global.SetLength(ref BinBuffer, ResultLeng);
            Result = SBPEM.__Global.Decode(Buffer, ref BinBuffer, Passphrase, ref ResultLeng, ref header);
            if (Result != 0)
                return Result;
            SBUtils.__Global.SetLength(ref BinBuffer, ResultLeng);
            return LoadFromBuffer(BinBuffer);
        }//TElCertificateRevocationList.LoadFromBufferPEM

        /// <summary>
        /// Same two-pass sizing as SaveToBuffer(out). Only the second result counts, and the buffer
        /// is cut to its final length or to zero on error.
        /// </summary>
        public Int32 SaveToBufferPEM(out byte[] Buffer, String Passphrase)
        {
            Int32 BufferLength;
            Int32 Result;

            Buffer = null;
            BufferLength = 0;
            SaveToBufferPEM(ref Buffer, ref BufferLength, Passphrase);
            SBUtils.__Global.SetLength(ref Buffer, BufferLength);
            Result = SaveToBufferPEM(ref Buffer, ref BufferLength, Passphrase);
            if (Result == 0)
            {
                SBUtils.__Global.SetLength(ref Buffer, BufferLength);
            }
            else
                SBUtils.__Global.SetLength(ref Buffer, 0);
            return Result;
        }//TElCertificateRevocationList.SaveToBufferPEM

        /// <summary>
        /// PEM-encodes the stored CRL bytes with the "X509 CRL" label. Errors from SaveToBuffer are
        /// passed through unchanged, and an Encode failure gives 8716.
        /// </summary>
        public Int32 SaveToBufferPEM(ref byte[] Buffer, ref Int32 Size, String Passphrase)
        {
            Int32 Result;
            byte[] BinBuffer;

            Result = SaveToBuffer(out BinBuffer);
            if (Result != 0)
                return Result;
            if (SBPEM.__Global.Encode(BinBuffer, ref Buffer, ref Size, "X509 CRL", false, Passphrase) == false)
                Result = 8716;
            return Result;
        }//TElCertificateRevocationList.SaveToBufferPEM

        /// <summary>
        /// A Count of 0 reads the rest of the stream. Any other Count is capped at the bytes
        /// remaining. For example, Count 500 with 200 bytes left reads 200. The buffer is trimmed
        /// to what Read actually returned.
        /// </summary>
        public Int32 LoadFromStream(SystemIO.Stream Stream, [DefaultParameterValue(0)] Int32 Count)
        {
            byte[] buf = null;
            Int32 ResultLength;

            if (Count == 0)
                Count = (Int32)(Stream.Length - Stream.Position);
            else
                Count = (Int32)(SBUtils.__Global.Min((Int64)Count, Stream.Length - Stream.Position));
            SBUtils.__Global.SetLength(ref buf, Count);
            ResultLength = Stream.Read(buf, 0, Count);
            SBUtils.__Global.SetLength(ref buf, ResultLength);
            return LoadFromBuffer(buf);
        }//TElCertificateRevocationList.LoadFromStream

        /// <summary>
        /// A Count of 0 reads the rest of the stream. Other counts are used as given, with a single
        /// Read into a buffer of that size, and the whole buffer is passed to the PEM decoder.
        /// </summary>
        public Int32 LoadFromStreamPEM(SystemIO.Stream Stream, String Passphrase, [DefaultParameterValue(0)] Int32 Count)
        {
            byte[] buf = null;

            if (Count == 0)
                Count = (Int32)(Stream.Length - Stream.Position);
            SBUtils.__Global.SetLength(ref buf, Count);
            Stream.Read(buf, 0, (buf != null ? buf.Length : 0));
            return LoadFromBufferPEM(buf, Passphrase);
        }//TElCertificateRevocationList.LoadFromStreamPEM

        /// <summary>
        /// Decides whether CRL covers the same scope as this one: the issuers must be equal, and
        /// the issuing distribution points must match. When CheckUpdateTime is true, both update
        /// times must also be equal.
        /// </summary>
        public Boolean SameCRL(TElCertificateRevocationList CRL, Boolean CheckUpdateTime)
        {
            TElIssuingDistributionPointCRLExtension IDPString, IDPPassed;
            Boolean Result = false;

            if (SBRDN.__Global.CompareRDN(FIssuer, CRL.Issuer))
            {
                // The code reads IssuingDistributionPoint only when bit 0x10 of Included is set.
                // When neither CRL has it, the issuer match alone decides.
                if ((0x10 & FExtensions.Included) == 0 && (0x10 & CRL.Extensions.Included) == 0)
                {
                    Result = true;;
                    if (CheckUpdateTime)
                        Result = (FThisUpdate == CRL.ThisUpdate) && (FNextUpdate == CRL.NextUpdate);
                    return Result;
                }
                // When exactly one of the two CRLs has the distribution point, they are not the
                // same CRL.
                if ((0x10 & FExtensions.Included) != 0x10 || (0x10 & CRL.Extensions.Included) != 0x10)
                {
                    return Result;
                }
                IDPString = FExtensions.IssuingDistributionPoint;
                IDPPassed = CRL.Extensions.IssuingDistributionPoint;
                if (IDPString == null || IDPPassed == null)
                {
                    return Result;
                }
                // Every flag of the distribution point must be equal before the distribution point
                // names are compared.
                if (IDPString.FReasonFlags != IDPPassed.FReasonFlags || IDPString.FOnlyContainsUserCerts != IDPPassed.FOnlyContainsUserCerts || IDPString.FOnlyContainsCACerts != IDPPassed.FOnlyContainsCACerts || IDPString.FOnlyContainsAttributeCerts != IDPPassed.FOnlyContainsAttributeCerts || IDPString.FIndirectCRL != IDPPassed.FIndirectCRL)
                {
                    return Result;
                }
                Result = IDPString.FDistributionPoint.Equals(IDPPassed.FDistributionPoint);
                if (CheckUpdateTime && Result)
                    Result = (FThisUpdate == CRL.ThisUpdate) && (FNextUpdate == CRL.NextUpdate);
            };
            return Result;
        }//TElCertificateRevocationList.SameCRL

        /// <summary>
        /// Checks that Certificate issued this CRL and that the CRL signature verifies with its
        /// public key. Returns 0 on success or an error code. The check needs a prior successful
        /// load, because it uses FTBS, FSignature and FSignatureAlgorithm.
        /// </summary>
        public Int32 Validate(TElX509Certificate Certificate)
        {
            SBUtils.ArrayList attrs;
            Int32 J,I;
            Boolean found;
            TElPublicKeyCrypto Engine;
            TElKeyMaterial Key;
            TElPublicKeyCryptoFactory Factory;
            Int32 Result;

            SBUtils.__Global.CheckLicenseKey();
            if (Certificate == null)
            {
                return 8711;
            }
            attrs = new SBUtils.ArrayList();
            Result = 0;
            // Here the certificate's subject, not its issuer, must contain each CRL issuer
            // attribute, since the signer is the CRL issuer. A mismatch gives 8707.
            for (I = 0; I <= (FIssuer.Count - 1); I++)
            {
                Certificate.SubjectRDN.GetValuesByOID(FIssuer.get_OIDs(I), attrs);
                found = false;
                for (J = 0; J <= (attrs.Count - 1); J++)
                    if (SBUtils.__Global.CompareMem(attrs[J] as byte[], FIssuer[I]))
                    {
                        found = true;
                        break;
                    };
                if (found == false)
                {
                    Result = 8707;
                    break;
                }
            };
            if (Result != 0)
                return Result;
            Engine = null;
            // Exceptions from creating the engine are swallowed and end as 8710. This includes the
            // case where FSignatureAlgorithm is still null because nothing has been loaded.
            try
            {
                Factory = new TElPublicKeyCryptoFactory((TElCustomCryptoProvider)null);
                try { Engine = Factory.CreateInstance(FSignatureAlgorithm.Algorithm); }
                finally
                { { Object Temp = Factory; SBUtils.__Global.FreeAndNil(ref Temp); Factory = Temp as TElPublicKeyCryptoFactory; }; }
            }
            catch
            {
            }
            if (Engine == null)
                Result = 8710;
            if (Result != 0)
                return Result;
            // The finally block frees Engine on every path, including the early returns inside it.
            try
            {
                if (Engine is TElRSAPublicKeyCrypto)
                    (Engine as TElRSAPublicKeyCrypto).UseAlgorithmPrefix = true;
                // A missing key gives 8710. An exception while setting parameters or the key gives
                // 8711.
                try
                {
                    Key = Certificate.KeyMaterial;
                    if (Key == null)
                    {
                        Result = 8710;
                        return Result;
                    }
                    Engine.LoadParameters(FSignatureAlgorithm);
                    Engine.KeyMaterial = Key as TElPublicKeyMaterial;
                }
                catch
                {
                    Result = 8711;
                    return Result;
                }

                // An empty FTBS means no CRL was loaded, and this gives 8718. A failed
                // verification gives 8708, and an exception during verification gives 8716.
                if ((FTBS != null ? FTBS.Length : 0) != 0)
                {
                    try
                    {
                        if (Engine.VerifyDetached(FTBS, 0, FTBS.Length, FSignature, 0, (FSignature != null ? FSignature.Length : 0)) == TSBPublicKeyVerificationResult.pkvrSuccess)
                            Result = 0;
                        else
                            Result = 8708;
                    }
                    catch
                    {
                        Result = 8716;
                    }
                }
                else
                    Result = 8718;
            }
            finally
            { { Object Temp = Engine; SBUtils.__Global.FreeAndNil(ref Temp); Engine = Temp as TElPublicKeyCrypto; }; }
            return Result;
        }//TElCertificateRevocationList.Validate

        /// <summary>
        /// Not read or written by the parsing or saving code. Only this property and Assign set it.
        /// </summary>
        public String Location
        {
            get
            {
                return FLocation;
            }
            set
            {
                FLocation = value;
            }
        }

        /// <summary>
        /// Returns the live issuer object, so changes made through it alter this CRL's issuer
        /// matching in Add, Remove, IndexOf and Validate.
        /// </summary>
        public TElRelativeDistinguishedName Issuer
        {
            get
            {
                return FIssuer;
            }
        }

        /// <summary>
        /// Setting these times changes the fields used by SaveCertList and SameCRL, but not the
        /// bytes returned by SaveToBuffer.
        /// </summary>
        public DateTime ThisUpdate
        {
            get
            {
                return FThisUpdate;
            }
            set
            {
                FThisUpdate = value;
            }
        }

        public DateTime NextUpdate
        {
            get
            {
                return FNextUpdate;
            }
            set
            {
                FNextUpdate = value;
            }
        }

        public Int32 SignatureAlgorithm
        {
            get
            {
                return GetSignatureAlgorithm();
            }
        }

        /// <summary>
        /// Exposed under the name Items, and it delegates to GetItems.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public TElRevocationItem this[Int32 Index]
        {
            get
            {
                return GetItems(Index);
            }
        }

        public Int32 Count
        {
            get
            {
                return GetCount();
            }
        }

        /// <summary>
        /// Returns the live extensions object, which ParseCertList loads into and SameCRL inspects.
        /// </summary>
        public TElCRLExtensions Extensions
        {
            get
            {
                return FExtensions;
            }
        }
    }
}
