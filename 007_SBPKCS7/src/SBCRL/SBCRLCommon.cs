/*
 * Represents X.509 CRL extensions and CRL entry extensions, converting them between parsed ASN.1
 * tag trees and typed objects. Three extension classes here turn their DER value bytes into fields
 * in SetValue and rebuild those bytes in GetValue. Two container classes each hold one instance
 * per recognised OID, a list of other extensions, and an FIncluded bitmask. LoadFromTag walks the
 * extension SEQUENCE and passes each OID, critical flag and value to AddExtension, which picks the
 * slot and sets its bit. SaveToTag writes the flagged slots in a fixed bit order and then the
 * other extensions in list order.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;
using SBConstants;
using SBRDN;
using SBX509;
using SBX509Ext;
using SBASN1;
using SBASN1Tree;
using SBPublicKeyCrypto;

using static SBUtils.__Global;
using static SBASN1.__Global;
using static SBASN1Tree.__Global;
using static SBCRL.__Global;

namespace SBCRL
{
/// <summary>
///  Represents the Invalidity Date CRL Entry Extension.
/// </summary>
[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]  public class TElInvalidityDateCRLExtension : TElCustomExtension
{
    /// <summary>
    /// Holds the decoded invalidity date. Clear resets it to the OLE Automation zero date, while
    /// SetValue uses DateTime.MinValue when the input is not a usable GeneralizedTime encoding.
    /// </summary>
    private DateTime FDate;

    protected internal override void Clear() 
    {
        FDate = DateTime.FromOADate(0); // 0 in Delphi.
    } 
    
    protected internal override byte[] GetOID()
    {
        return SB_OID_EXT_INVALIDITYDATE;
    }
    
    /// <summary>
    /// Ignores the value, so this extension always reports the fixed OID returned by GetOID.
    /// </summary>
    protected internal override void SetOID(byte[] Value) 
    {
        // do nothing
    }
    
    protected internal override void SetValue(byte[] Value)
    {
        int L;

        byte[] tmp;
        base.SetValue(Value);

        // Accepts only a GeneralizedTime tag (0x18) with a short-form length that fits in the
        // buffer. For example, 18 0F followed by 15 time bytes needs a buffer of at least 17
        // bytes, and then copies bytes 2 to 16. A null buffer, a buffer of three bytes or fewer,
        // another tag, or a length byte larger than Length - 2 leaves FDate at DateTime.MinValue.
        if ((Value != null) && (Value.Length > 3) && (Value[0] == 0x18) && (Value[1] <= Value.Length - 2))
        {
            L = Value[1];
            tmp = new byte[L];
            Array.Copy(Value, 2, tmp, 0, L);
            try
            {
                // If the text does not parse as GeneralizedTime, the same bytes are parsed as
                // UTCTime. An exception from that second parse reaches the caller.
                FDate = GeneralizedTimeToDateTime(StringOfBytes(tmp));
            }
            catch
            {
                FDate = UTCTimeToDateTime(StringOfBytes(tmp), false);
            }
        }
        else
            FDate = DateTime.MinValue;
    } 
    
    protected internal override byte[] GetValue()
    {
        // Always encodes as GeneralizedTime with tag 0x18, even when the date was read from a
        // UTCTime string.
        string S = DateTimeToGeneralizedTime(FDate);
        return WriteStringPrimitive(0x18, S);
    }

    public TElInvalidityDateCRLExtension()
        : base()
    {
        // do nothing
    }

    /// <summary>
    /// Contains the date on which the certificate became invalid.
    /// </summary>
    public DateTime InvalidityDate
    {
        get
        {
            return FDate;
        }

        set
        {
            FDate = value;
        }
    }
    
}

/// <summary>
///  Represents the Certificate Issuer CRL Entry Extension.
/// </summary>
[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]  public class TElCertificateIssuerCRLExtension : TElCustomExtension 
{
    /// <summary>
    /// Created in the constructor and released in Dispose. The Issuer property returns this same
    /// instance, so callers edit the names in place.
    /// </summary>
    private TElGeneralNames FIssuer;

    protected internal override void Clear() 
    {
        FIssuer.Clear();
    }

    protected internal override byte[] GetOID()
    {
        return SB_OID_EXT_CERTIFICATEISSUER;
    }
    
    protected internal override void SetOID(byte[] Value) 
    {
        // do nothing
    } 
    
    protected internal override void SetValue(byte[] Value)
    {
    	//Unpack the sequence of TElAlternativeName 
        TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
        
        base.SetValue(Value);

        // The value is expected to be a buffer whose first parsed element is constructed, and that
        // element is read as the GeneralNames list. If parsing fails or the first element is
        // primitive, FIssuer keeps whatever names it already held.
        if (tag.LoadFromBuffer(Value) && tag.Count >= 1 && tag.GetField(0).IsConstrained)
             FIssuer.LoadFromTag(tag.GetField(0) as TElASN1ConstrainedTag, false);
                
         
    }
    
    protected internal override byte[] GetValue()
    {
        byte[] ret;
        int offset = 0;
        TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
 
        // The names are written into a fresh tag, and the tag is then serialised into the returned
        // byte array with SaveToBuffer.
        FIssuer.SaveToTag(tag);
        
        ret = new byte[0];
        tag.SaveToBuffer(ref ret, ref offset);
        SetLength(ref ret, offset);
        tag.SaveToBuffer(ref ret, ref offset);
        SetLength(ref ret, offset);
        return ret;
    }
    
    protected override void Dispose(bool Disposing)
    {
        // The owned FIssuer is freed only on an explicit Dispose while Destroying is false. The
        // base Dispose runs in the finally block, so it still runs if freeing the names throws.
        if (!Destroying)
        {
            try
            {
                if (Disposing)
                {
                    object obj = FIssuer;
                    FreeAndNil(ref obj);
                    FIssuer = obj as TElGeneralNames;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
    }
    
    public TElCertificateIssuerCRLExtension() 
    {
        FIssuer = new TElGeneralNames();
    }

    /// <summary>
    /// Contains the alternative names of the certificate issuer.
    /// </summary>
    public TElGeneralNames Issuer
    {
        get
        {
            return FIssuer;
        }
    }
    
}

/// <summary>
///  Represents the Issuing Distribution Point.
/// </summary>
[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]  public class TElIssuingDistributionPointCRLExtension : TElCustomExtension 
{
    
    /// <summary>
    /// Holds the fullName form of the distribution point. It is created in the constructor, freed
    /// in Dispose, and exposed directly through DistributionPoint.
    /// </summary>
    protected internal TElGeneralNames FDistributionPoint;
    /// <summary>
    /// Holds reason flags in this class's own layout, not in the bit order of the encoding.
    /// SetValue maps encoded bit 0x0040 to flag 0x0002, through encoded bit 0x0002 to flag 0x0040,
    /// and passes 0x0080 to 0x0400 through unchanged.
    /// </summary>
    protected internal int FReasonFlags;
    protected internal bool FOnlyContainsUserCerts;
    protected internal bool FOnlyContainsCACerts;
    protected internal bool FOnlyContainsAttributeCerts;
    protected internal bool FIndirectCRL;
    /// <summary>
    /// Controls whether GetValue writes the [3] reasons field at all. SetValue sets it only when
    /// that field is present.
    /// </summary>
    protected internal bool FReasonFlagsIncluded;

    protected internal override void Clear() 
    {
        FDistributionPoint.Clear();
        FReasonFlags = 0;
        FOnlyContainsUserCerts = false;
        FOnlyContainsCACerts = false;
        FOnlyContainsAttributeCerts = false;
        FIndirectCRL = false;
        FReasonFlagsIncluded = false;
    } 
    
    protected internal override byte[] GetOID()
    {
        return SB_OID_EXT_ISSUINGDISTRIBUTIONPOINT;
    }
    
    protected internal override void SetOID(byte[] Value) 
    {
        // do nothing
    } 
    
    protected internal override void SetValue(byte[] Value)
    {
        TElASN1ConstrainedTag tag, tag3;
        int pos;
        byte[] xbuf;
        ushort reasonBits;
        int tus;

        base.SetValue(Value);
        
        tag = new TElASN1ConstrainedTag();
        // Parses the IssuingDistributionPoint SEQUENCE. Only fields that are found are assigned.
        // Fields missing from the input are not reset here.
        if (tag.LoadFromBuffer(Value) && tag.Count >= 1 && tag.GetField(0).IsConstrained)
        {
            TElASN1ConstrainedTag tbufftag = tag.GetField(0) as TElASN1ConstrainedTag;
            pos = 0;
            // The fields are matched by position in their fixed order [0] to [5], with one cursor.
            // A field out of order stops the fields after it from being read. For example, the
            // order 0x82 then 0x81 sets OnlyContainsCACerts, but 0x81, now at position 1, is never
            // checked.
            if ((pos < tbufftag.Count) && tbufftag.GetField(pos).CheckType(0xa0, true))
            {
                tag3 = tbufftag.GetField(pos) as TElASN1ConstrainedTag;
                // Only an inner [0] (fullName) element is loaded into FDistributionPoint. Any
                // other inner form is skipped, but the outer element still advances the cursor.
                if ((tag3.Count > 0) && tag3.GetField(0).CheckType(0xa0, true))
                {
                    FDistributionPoint.LoadFromTag(tag3.GetField(0) as TElASN1ConstrainedTag, false);
                }
                    
                pos++;
            }
            // The booleans use implicit context tags 0x81, 0x82, 0x84 and 0x85 on primitive
            // fields, so the content is read directly as a BOOLEAN.
            if ((pos < tbufftag.Count) && tbufftag.GetField(pos).CheckType(0x81, false))
            {
                FOnlyContainsUserCerts = ASN1ReadBoolean(tbufftag.GetField(pos) as TElASN1SimpleTag);
                pos++;
            }

            if ((pos < tbufftag.Count) && tbufftag.GetField(pos).CheckType(0x82, false))
            {
                FOnlyContainsCACerts = ASN1ReadBoolean(tbufftag.GetField(pos) as TElASN1SimpleTag);
                pos++;
            }

            if ((pos < tbufftag.Count) && tbufftag.GetField(pos).CheckType(0x83, false))
            {
                FReasonFlagsIncluded = true;
                xbuf = (tbufftag.GetField(pos) as TElASN1SimpleTag).Content;
                // In a BIT STRING the first content byte is the unused-bit count, so the reason
                // bits start at xbuf[1]. The first reason octet becomes the low byte and the
                // second octet the high byte. For example, content 07 80 gives reasonBits = 0x0080, and
                // content 00 00 04 gives reasonBits = 0x0400.
                if ((xbuf != null) && (xbuf.Length > 2))
                    reasonBits = (ushort) (xbuf[1] + (xbuf[2] << 8));
                else if ((xbuf != null) && (xbuf.Length == 2))
                    reasonBits = (ushort) xbuf[1];
                else
                    reasonBits = 0;

                // Maps the encoded bits into the FReasonFlags layout. For example, content 00 0C
                // gives reasonBits 0x000C. Bit 0x0008 becomes flag 0x0010 and bit 0x0004 becomes
                // flag 0x0020, so FReasonFlags is 0x0030. Encoded bit 0x0001 has no mapping here
                // and is dropped when reading.
                tus = 0;
                if ((reasonBits & 0x0400) == 0x0400) tus |= 0x00000400;
                if ((reasonBits & 0x0200) == 0x0200) tus |= 0x00000200;
                if ((reasonBits & 0x0100) == 0x0100) tus |= 0x00000100;
                if ((reasonBits & 0x0080) == 0x0080) tus |= 0x00000080;
                if ((reasonBits & 0x0040) == 0x0040) tus |= 0x00000002;
                if ((reasonBits & 0x0020) == 0x0020) tus |= 0x00000004;
                if ((reasonBits & 0x0010) == 0x0010) tus |= 0x00000008;
                if ((reasonBits & 0x0008) == 0x0008) tus |= 0x00000010;
                if ((reasonBits & 0x0004) == 0x0004) tus |= 0x00000020;
                if ((reasonBits & 0x0002) == 0x0002) tus |= 0x00000040;
                FReasonFlags = tus;
                pos++;
            }

            if ((pos < tbufftag.Count) && tbufftag.GetField(pos).CheckType(0x84, false))
            {
                FIndirectCRL = ASN1ReadBoolean(tbufftag.GetField(pos) as TElASN1SimpleTag);
                pos++;
            }
                
            // This is the last field, so the cursor is not advanced after it.
            if ((pos < tbufftag.Count) && tbufftag.GetField(pos).CheckType(0x85, false))
                FOnlyContainsAttributeCerts = ASN1ReadBoolean(tbufftag.GetField(pos) as TElASN1SimpleTag);
        } 
    }
        
    protected internal override byte[] GetValue()
    {
        byte[] tus;
        TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
        TElASN1SimpleTag tag2;
        int offset;
        ushort reasonBits;
        byte[] ret = null;

        try
        {
            // 48 is 0x30, the SEQUENCE tag that wraps all IssuingDistributionPoint fields.
            tag.TagId = 48;
            if (FDistributionPoint.Count > 0)
            {
                // Builds the nesting [0] { [0] GeneralNames }. The outer constructed field marks
                // distributionPoint, and the inner one carries the fullName form.
                TElASN1ConstrainedTag tag3 = tag.GetField(tag.AddField(true)) as TElASN1ConstrainedTag;
                tag3.TagId = 0xa0;
                tag3 = tag3.GetField(tag3.AddField(true)) as TElASN1ConstrainedTag;
                FDistributionPoint.SaveToTag(tag3);
                // TagId is set after SaveToTag so that the inner element ends up tagged 0xa0,
                // whatever tag SaveToTag assigned to it.
                tag3.TagId = 0xa0;
            }

            // Booleans are written only when true, so a false flag is left out of the encoding
            // instead of being written as an explicit FALSE.
            if (FOnlyContainsUserCerts)
            {
                tag2 = tag.GetField(tag.AddField(false)) as TElASN1SimpleTag;
                ASN1WriteBoolean(tag2, true);
                tag2.TagId = 0x81;
            }

            if (FOnlyContainsCACerts)
            {
                tag2 = tag.GetField(tag.AddField(false)) as TElASN1SimpleTag;
                ASN1WriteBoolean(tag2, true);
                tag2.TagId = 0x82;
            }

            if (FReasonFlagsIncluded)
            {
                tag2 = tag.GetField(tag.AddField(false)) as TElASN1SimpleTag;
                // This mirrors the mapping used when reading, with one addition: flag 0x0001 is
                // written to bit 0x0001. For example, OnlySomeReasons = 0x0006 gives reasonBits =
                // 0x0040 | 0x0020 = 0x0060, which fits in one byte.
                reasonBits = 0;
                if ((FReasonFlags & 0x00000400) == 0x00000400) reasonBits |= 0x0400;
                if ((FReasonFlags & 0x00000200) == 0x00000200) reasonBits |= 0x0200;
                if ((FReasonFlags & 0x00000100) == 0x00000100) reasonBits |= 0x0100;
                if ((FReasonFlags & 0x00000080) == 0x00000080) reasonBits |= 0x0080;
                if ((FReasonFlags & 0x00000001) == 0x00000001) reasonBits |= 0x0001;
                if ((FReasonFlags & 0x00000002) == 0x00000002) reasonBits |= 0x0040;
                if ((FReasonFlags & 0x00000004) == 0x00000004) reasonBits |= 0x0020;
                if ((FReasonFlags & 0x00000008) == 0x00000008) reasonBits |= 0x0010;
                if ((FReasonFlags & 0x00000010) == 0x00000010) reasonBits |= 0x0008;
                if ((FReasonFlags & 0x00000020) == 0x00000020) reasonBits |= 0x0004;
                if ((FReasonFlags & 0x00000040) == 0x00000040) reasonBits |= 0x0002;

                // Values above 255 need two bytes, low byte first to match the reader. Otherwise a single byte is
                // written, which keeps the encoding short when no high reason bits are set.
                if (reasonBits > 255)
                    tus = WriteBitString(new byte[] { (byte)(reasonBits & 0xff), (byte)(reasonBits >> 8) });
                else
                    tus = WriteBitString(GetByteArrayFromByte( (byte)reasonBits));

                // The first byte of the encoding from WriteBitString is replaced with the implicit
                // [3] tag 0x83. WriteHeader is turned off so these prepared bytes are used as the
                // field's content without a second header being added.
                tus[0] = 0x83;
                tag2.WriteHeader = false;
                tag2.Content = CloneBuffer(tus);
            }

            if (FIndirectCRL)
            {
                tag2 = tag.GetField(tag.AddField(false)) as TElASN1SimpleTag;
                ASN1WriteBoolean(tag2, true);
                tag2.TagId = 0x84;
            }

            if (FOnlyContainsAttributeCerts)
            {
                tag2 = tag.GetField(tag.AddField(false)) as TElASN1SimpleTag;
                ASN1WriteBoolean(tag2, true);
                tag2.TagId = 0x85;
            }

            offset = 0;
            tag.SaveToBuffer(ref ret, ref offset);
            SetLength(ref ret, offset);
            tag.SaveToBuffer(ref ret, ref offset);
            SetLength(ref ret, offset);
            return ret;
        }
        finally
        {
            // The temporary tag tree is freed even when encoding throws. The returned array is a
            // separate buffer from SaveToBuffer, so freeing the tag leaves ret intact.
            object obj = tag;
            FreeAndNil(ref obj);
            tag = obj as TElASN1ConstrainedTag;
        }
    }
        
    protected override void Dispose(bool Disposing)
    {
        if (!Destroying)
        {
            try
            {
                if (Disposing)
                {
                    object obj = FDistributionPoint;
                    FreeAndNil(ref obj);
                    FDistributionPoint = obj as TElGeneralNames;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
    }
    
    public TElIssuingDistributionPointCRLExtension() 
    {
        // Only the distribution-point list needs creating. The other fields keep their default
        // values of zero and false.
        FDistributionPoint = new TElGeneralNames();
        FReasonFlagsIncluded = false;
    }

    /// <summary>
    /// Contains the Distribution point of the issuing CRL.
    /// </summary>
    public TElGeneralNames DistributionPoint
    {
        get
        {
            return FDistributionPoint;
        }
    }

    /// <summary>
    /// Contains the flags that indicate which reasons that are covered by the CRL.
    /// </summary>
    public int OnlySomeReasons
    {
        get
        {
            return FReasonFlags;
        }

        // Setting flags here does not write them on its own: ReasonFlagsIncluded must also be true
        // for GetValue to emit the reasons field.
        set
        {
            FReasonFlags = value;
        }
    }

    /// <summary>
    /// Specifies whether the CRL covers only end entity certificates.
    /// </summary>
    public bool OnlyContainsUserCerts
    {
        get
        {
            return FOnlyContainsUserCerts;
        }

        set
        {
            FOnlyContainsUserCerts = value;
        }
    }

    /// <summary>
    /// Specifies whether the CRL covers only CA certificates.
    /// </summary>
    public bool OnlyContainsCACerts
    {
        get
        {
            return FOnlyContainsCACerts;
        }

        set
        {
            FOnlyContainsCACerts = value;
        }
    }

    /// <summary>
    /// Specifies whether the CRL covers only attribute certificates.
    /// </summary>
    public bool OnlyContainsAttributeCerts
    {
        get
        {
            return FOnlyContainsAttributeCerts;
        }

        set
        {
            FOnlyContainsAttributeCerts = value;
        }
    }
    
    /// <summary>
    /// Specifies whether the CRL is an indirect CRL.
    /// </summary>
    public bool IndirectCRL
    {
        get
        {
            return FIndirectCRL;
        }

        set
        {
            FIndirectCRL = value;
        }
    }

    /// <summary>
    /// When true, GetValue emits the reasons field even if OnlySomeReasons is 0, and then writes a
    /// bit string with no reason bits set.
    /// </summary>
    public bool ReasonFlagsIncluded
    {
        get
        {
            return FReasonFlagsIncluded;
        }
        set
        {
            FReasonFlagsIncluded = value;
        }
    }
}

/// <summary>
/// Contains a list of CRL extensions.
/// </summary>
[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]  public class TElCRLExtensions : TSBDisposableBase
{
    /// <summary>
    /// Each dedicated field below is created in the constructor. AddExtension replaces it with a
    /// new instance when its OID is loaded, and sets the bit for it in FIncluded.
    /// </summary>
    internal TElAuthorityKeyIdentifierCRLExtension FAuthorityKeyIdentifier;
    internal TElAlternativeNameExtension FIssuerAlternativeName;
    internal TElCRLNumberCRLExtension FCRLNumber;
    internal TElDeltaCRLIndicatorCRLExtension FDeltaCRLIndicator;
    internal TElIssuingDistributionPointCRLExtension FDistributionPoint;
    /// <summary>
    /// Holds a TElCustomExtension for each extension whose OID matches none of the dedicated slots,
    /// in the order they were added.
    /// </summary>
    internal ArrayList FOtherExtensions;
    /// <summary>
    /// Bitmask that decides which dedicated extensions SaveToTag writes: 1 for
    /// AuthorityKeyIdentifier, 2 for IssuerAlternativeName, 4 for CRLNumber, 8 for
    /// DeltaCRLIndicator and 16 for IssuingDistributionPoint.
    /// </summary>
    internal int FIncluded;

    internal void ClearList()
    {
        FOtherExtensions.Clear();
    } 
    
    internal int LoadFromTag(TElASN1ConstrainedTag Tag)
    {
    	// expecting SEQUENCE
        //Unpack the sequence of TElExtension 
        
        const int eUnknownExtension = 0x2201;

        int tint;
        int tind;
        int valueIndex;
        TElASN1ConstrainedTag tag2;
        byte[] toid;
        bool crit;

        // At CRL level the extensions come wrapped in an explicit [0] tag (0xa0). This is unlike
        // the entry-level loader, which receives the SEQUENCE directly.
        if (Tag.TagId != 0xa0)
        {
            return eUnknownExtension;
        }

        // The wrapper must hold exactly one child, the SEQUENCE OF Extension. That child is then
        // iterated.
        if (Tag.Count != 1)
        {
            return eUnknownExtension;
        }

        Tag = Tag.GetField(0) as TElASN1ConstrainedTag;

        tint = Tag.Count - 1;

        for (tind = 0; tind <= tint; tind++)
        {
            // Every element must be a constructed SEQUENCE holding an OID, an optional BOOLEAN and
            // an OCTET STRING. Any mismatch returns 0x2201 at once, and extensions already passed
            // to AddExtension stay in this list.
            if (!Tag.GetField(tind).IsConstrained || Tag.GetField(tind).TagId != 0x30)
            {
                return eUnknownExtension;
            }

            tag2 = Tag.GetField(tind) as TElASN1ConstrainedTag;

            if (tag2.Count < 2)
            {
                return eUnknownExtension;
            }

            if (tag2.GetField(0).IsConstrained || tag2.GetField(0).TagId != 0x06)
            {
                return eUnknownExtension;
            }
            toid = (tag2.GetField(0) as TElASN1SimpleTag).Content;

            // A count of exactly 3 means the critical flag is present. Any other count of 2 or
            // more takes the value from index 1. With four fields, for example, field 1 must be
            // the OCTET STRING and the extra field is ignored.
            if (tag2.Count == 3)
            {
                if (tag2.GetField(1).IsConstrained || tag2.GetField(1).TagId != 0x01)
                {
                    return eUnknownExtension;
                }

                // Critical is true when the BOOLEAN content has a nonzero first byte. Empty or
                // null content counts as false.
                crit = ((tag2.GetField(1) as TElASN1SimpleTag).Content != null) && ((tag2.GetField(1) as TElASN1SimpleTag).Content.Length > 0) && ( (tag2.GetField(1) as TElASN1SimpleTag).Content[0] != 0);
                valueIndex = 2;
            }
            else
            {
                crit = false;
                valueIndex = 1;
            }

            if (tag2.GetField(valueIndex).IsConstrained || tag2.GetField(valueIndex).TagId != 0x04)
            {
                return eUnknownExtension;
            }

            // Returns 0 on success. An empty SEQUENCE also returns 0 and adds nothing.
            this.AddExtension(toid, crit, ( tag2.GetField(valueIndex) as TElASN1SimpleTag).Content);
        }
        return 0;
    } 
    
    internal void SaveToTag(TElASN1ConstrainedTag Tag)
    {
        TElASN1ConstrainedTag maintag;
        int tind, tint;
	    // framing sequence
        Tag.TagId = 0x30;
        // The dedicated extensions are written in fixed bit order, not in load order. For example,
        // a CRL loaded as [CRLNumber, AuthorityKeyIdentifier] is saved as [AuthorityKeyIdentifier,
        // CRLNumber], followed by the other extensions in list order.
        if ((1 & FIncluded) == 1)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FAuthorityKeyIdentifier.SaveToTag(maintag);
        }

        if ((2 & FIncluded) == 2)
        {
            // The issuer alternative name object is given its OID explicitly before saving, so the
            // saved extension always carries the issuer-alternative-name OID.
            FIssuerAlternativeName.OID = (byte[]) SB_OID_EXT_ISSUERALTERNATIVENAME.Data.Clone();
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FIssuerAlternativeName.SaveToTag(maintag);
        }

        if ((4 & FIncluded) == 4)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FCRLNumber.SaveToTag(maintag);
        }

        if ((8 & FIncluded) == 8)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FDeltaCRLIndicator.SaveToTag(maintag);
        }

        if ((16 & FIncluded) == 16)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FDistributionPoint.SaveToTag(maintag);
        }

        // The other extensions are saved through the indexer, one child tag each, after all the
        // dedicated ones.
        tint = this.OtherCount - 1;

        for (tind = 0; tind <= tint; tind++)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            this[tind].SaveToTag(maintag);
        }
    } 
        
    internal int AddExtension(byte[] OID, bool Critical, byte[] Value)
    {
        TElCustomExtension ext;

        // A recognised OID creates a new slot instance, so a second extension with the same OID
        // replaces the first. Unrecognised OIDs are appended, so duplicates of those are all kept.
        if (CompareContent(OID, SB_OID_EXT_AUTHORITYKEYIDENTIFIER))
        {
            FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierCRLExtension();
            FIncluded |= 1;
            ext = FAuthorityKeyIdentifier;
        }
        else if (CompareContent(OID, SB_OID_EXT_ISSUERALTERNATIVENAME))
        {
            FIssuerAlternativeName = new TElAlternativeNameExtension(true);
            FIncluded |= 2;
            ext = FIssuerAlternativeName;
        }
        else if (CompareContent(OID, SB_OID_EXT_CRLNUMBER))
        {
            FCRLNumber = new TElCRLNumberCRLExtension();
            FIncluded |= 4;
            ext = FCRLNumber;
        }
        else if (CompareContent(OID, SB_OID_EXT_DELTACRLINDICATOR))
        {
            FDeltaCRLIndicator = new TElDeltaCRLIndicatorCRLExtension();
            FIncluded |= 8;
            ext = FDeltaCRLIndicator;
        }
        else if (CompareContent(OID, SB_OID_EXT_ISSUINGDISTRIBUTIONPOINT))
        {
            FDistributionPoint = new TElIssuingDistributionPointCRLExtension();
            FIncluded |= 16;
            ext = FDistributionPoint;
        }
        else
        {
            // Unrecognised extensions keep their raw value bytes, their OID and their critical
            // flag, which is enough for SaveToTag to write them back.
            ext = new TElCustomExtension();
            FOtherExtensions.Add(ext);
        }

        // The value and OID are stored as copies of the caller's buffers, so later changes to the
        // tag tree do not affect the stored extension. The method always returns 0.
        ext.Critical = Critical;
        ext.Value = CloneBuffer(Value);
        ext.OID = CloneBuffer(OID);
        return 0;
    }
        
    internal int GetOtherCount()
    {
        return FOtherExtensions.Count;
    }
        
    /// <summary>
    /// Grows the list with blank TElCustomExtension objects or cuts it from the end. For example,
    /// with 3 entries, a value of 1 removes the 2 entries from index 1 onward.
    /// </summary>
    internal void SetOtherCount(int Value)
    {
        while (FOtherExtensions.Count < Value)
        {
            FOtherExtensions.Add(new TElCustomExtension());
        }

        if (FOtherExtensions.Count > Value)
        {
            // A negative Value reaches RemoveRange with a negative index, which makes ArrayList
            // throw ArgumentOutOfRangeException.
            FOtherExtensions.RemoveRange(Value, FOtherExtensions.Count - Value);
        }
    }
    
    /// <summary>
    /// Index refers only to the other-extensions list. An index outside 0 to OtherCount - 1 makes
    /// ArrayList throw ArgumentOutOfRangeException.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public TElCustomExtension GetOther(int Index)
    {    
        return (FOtherExtensions[Index] as TElCustomExtension);
    } 
    
    /// <summary>
    /// The other (custom) extensions present in this list.
    /// </summary>
    [IndexerName("OtherExtensions")]
    public TElCustomExtension this[int Index]
    {
        get 
        {
            return GetOther(Index);
        }
    }

    /// <summary>
    /// Disposes the object.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
        // Clears the list before freeing it. Each dedicated slot is freed, and the reference left
        // by FreeAndNil is stored back into its field. All of this runs only on an explicit
        // Dispose while Destroying is false.
        if (!Destroying)
        {
            try
            {
                if (Disposing)
                {
                    ClearList();
                    object obj = FIssuerAlternativeName;
                    FreeAndNil(ref obj);
                    FIssuerAlternativeName = obj as TElAlternativeNameExtension;
                    obj = FAuthorityKeyIdentifier;
                    FreeAndNil(ref obj);
                    FAuthorityKeyIdentifier = obj as TElAuthorityKeyIdentifierCRLExtension;
                    obj = FCRLNumber;
                    FreeAndNil(ref obj);
                    FCRLNumber = obj as TElCRLNumberCRLExtension;
                    obj = FDistributionPoint;
                    FreeAndNil(ref obj);
                    FDistributionPoint = obj as TElIssuingDistributionPointCRLExtension;
                    obj = FDeltaCRLIndicator;
                    FreeAndNil(ref obj);
                    FDeltaCRLIndicator = obj as TElDeltaCRLIndicatorCRLExtension;
                    obj = FOtherExtensions;
                    FreeAndNil(ref obj);
                    FOtherExtensions = obj as ArrayList;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
    }
    
    /// <summary>
    /// Every dedicated slot starts as an empty instance, so the properties never return null before
    /// Dispose, even though FIncluded is 0 and nothing is saved.
    /// </summary>
    public TElCRLExtensions()
    {
        FOtherExtensions = new ArrayList();
        FIssuerAlternativeName = new TElAlternativeNameExtension(true);
        FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierCRLExtension();
        FCRLNumber = new TElCRLNumberCRLExtension();
        FDeltaCRLIndicator = new TElDeltaCRLIndicatorCRLExtension();
        FDistributionPoint = new TElIssuingDistributionPointCRLExtension();
    }

    /// <summary>
    /// Contains Authority Key Identifier extension.
    /// </summary>
    public TElAuthorityKeyIdentifierCRLExtension AuthorityKeyIdentifier
    {
        get
        {
            return FAuthorityKeyIdentifier;
        }
    }
    
    /// <summary>
    /// Contains Issuer Alternative Name extension.
    /// </summary>
    public TElAlternativeNameExtension IssuerAlternativeName
    {
        get
        {
            return FIssuerAlternativeName;
        }
    }
    
    public TElCRLNumberCRLExtension CRLNumber
    {
        get
        {
            return FCRLNumber;
        }
    }

    public TElDeltaCRLIndicatorCRLExtension DeltaCRLIndicator
    {
        get
        {
            return FDeltaCRLIndicator;
        }
    }
    
    public TElIssuingDistributionPointCRLExtension IssuingDistributionPoint
    {
        get
        {
            return FDistributionPoint;
        }
    }
    
    /// <summary>
    /// Contains the number of the other extensions.
    /// </summary>
    public int OtherCount
    {
        set
        {
            SetOtherCount(value);
        }

        get
        {
            return GetOtherCount();
        }
    }

    /// <summary>
    /// Contains the IDs of the included CRL extensions.
    /// </summary>
    public int Included
    {
        get
        {
            return FIncluded;
        }

        // Setting bits here makes SaveToTag write the matching slot, even one never loaded.
        // Clearing a bit leaves that extension out of the output even if it was loaded.
        set
        {
            FIncluded = value;
        }
    }
   
} // TElCRLExtensions class

/// <summary>
/// Contains a list of CRL entry extensions.
/// </summary>
[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]  public class TElCRLEntryExtensions : TSBDisposableBase
{
    /// <summary>
    /// Each dedicated field below is created in the constructor and tracked in FIncluded with 1 for
    /// ReasonCode, 2 for HoldInstructionCode, 4 for InvalidityDate and 8 for CertificateIssuer.
    /// </summary>
    internal TElReasonCodeCRLExtension FReasonCode;
    internal TElHoldInstructionCodeCRLExtension FHoldInstructionCode;
    internal TElInvalidityDateCRLExtension FInvalidityDate;
    internal TElCertificateIssuerCRLExtension FCertificateIssuer;
    internal ArrayList FOtherExtensions;
    internal int FIncluded;

    internal void ClearList()
    {
        FOtherExtensions.Clear();
    } 
    
    internal int LoadFromTag(TElASN1ConstrainedTag Tag)
    {
    	// expecting SEQUENCE
        //Unpack the sequence of TElExtension 
        
        const int eUnknownExtension = 0x2201;

        int tint;
        int tind;
        int valueIndex;
        TElASN1ConstrainedTag tag2;
        byte[] toid;
        bool crit;

        // At entry level the SEQUENCE OF Extension is passed directly, with no [0] wrapper. The
        // checks on each element below match the CRL-level loader.
        if (Tag.TagId != 0x30)
        {
            return eUnknownExtension;
        }

        tint = Tag.Count - 1;

        for (tind = 0; tind <= tint; tind++)
        {
            if (!Tag.GetField(tind).IsConstrained || Tag.GetField(tind).TagId != 0x30)
            {
                return eUnknownExtension;
            }
            tag2 = Tag.GetField(tind) as TElASN1ConstrainedTag;

            if (tag2.Count < 2)
            {
                return eUnknownExtension;
            }

            if (tag2.GetField(0).IsConstrained || tag2.GetField(0).TagId != 0x06)
            {
                return eUnknownExtension;
            }

            toid = (tag2.GetField(0) as TElASN1SimpleTag).Content;

            // A count of 3 takes the critical BOOLEAN from index 1 and the value from index 2.
            // Otherwise the value must be at index 1.
            if (tag2.Count == 3)
            {

                if (tag2.GetField(1).IsConstrained || tag2.GetField(1).TagId != 0x01)
                {
                    return eUnknownExtension;
                }
                crit = ((tag2.GetField(1) as TElASN1SimpleTag).Content != null) && ((tag2.GetField(1) as TElASN1SimpleTag).Content.Length > 0) && ( (tag2.GetField(1) as TElASN1SimpleTag).Content[0] != 0);
                valueIndex = 2;
            }
            else
            {
                crit = false;
                valueIndex = 1;
            }

            if (tag2.GetField(valueIndex).IsConstrained || tag2.GetField(valueIndex).TagId != 0x04)
            {
                return eUnknownExtension;
            }

            this.AddExtension(toid, crit, ( tag2.GetField(valueIndex) as TElASN1SimpleTag).Content);
        }
        return 0;
    } 
    
    internal void SaveToTag(TElASN1ConstrainedTag Tag)
    {
        TElASN1ConstrainedTag maintag;
        int tind, tint;
        Tag.TagId = 0x30;
        // The dedicated entry extensions are written in bit order 1, 2, 4, 8, and then the other
        // extensions in list order.
        if ((1 & FIncluded) == 1)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FReasonCode.SaveToTag(maintag);
        }

        if ((2 & FIncluded) == 2)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FHoldInstructionCode.SaveToTag(maintag);
        }

        if ((4 & FIncluded) == 4)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FInvalidityDate.SaveToTag(maintag);
        }

        if ((8 & FIncluded) == 8)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            FCertificateIssuer.SaveToTag(maintag);
        }

        tint = this.OtherCount - 1;

        for (tind = 0; tind <= tint; tind++)
        {
            maintag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
            this[tind].SaveToTag(maintag);
        }
    } 
        
    internal int AddExtension(byte[] OID, bool Critical, byte[] Value)
    {
        TElCustomExtension ext;

        if (CompareContent(OID, SB_OID_EXT_REASONCODE))
        {
            FReasonCode = new TElReasonCodeCRLExtension();
            FIncluded |= (1 << 0);
            ext = FReasonCode;
        }
        else if (CompareContent(OID, SB_OID_EXT_HOLDINSTRUCTIONCODE))
        {
            FHoldInstructionCode = new TElHoldInstructionCodeCRLExtension();
            FIncluded |= (1 << 1);
            ext = FHoldInstructionCode;
        }
        else if (CompareContent(OID, SB_OID_EXT_INVALIDITYDATE))
        {
            // Unlike the other recognised OIDs, this branch reuses the instance created in the
            // constructor, so its OID, critical flag and value are overwritten in place.
            FIncluded |= (1 << 2);
            ext = FInvalidityDate;
        }
        else if (CompareContent(OID, SB_OID_EXT_CERTIFICATEISSUER))
        {
            FCertificateIssuer = new TElCertificateIssuerCRLExtension();
            FIncluded |= (1 << 3);
            ext = FCertificateIssuer;
        }
        else
        {
            // Unrecognised entry extensions are kept in FOtherExtensions in load order and are
            // written back after the dedicated ones.
            ext = new TElCustomExtension();
            FOtherExtensions.Add(ext);
        }

        ext.OID = CloneBuffer(OID);
        ext.Critical = Critical;
        ext.Value = CloneBuffer(Value);
        return 0;
    }
        
    internal int GetOtherCount()
    {
        return FOtherExtensions.Count;
    }
        
    /// <summary>
    /// Works the same way as the CRL-level version: it pads with blank extensions or truncates from
    /// the end. A negative value throws from RemoveRange.
    /// </summary>
    internal void SetOtherCount(int Value)
    {
        while (FOtherExtensions.Count < Value)
        {
            FOtherExtensions.Add(new TElCustomExtension());
        }

        if (FOtherExtensions.Count > Value)
        {
            FOtherExtensions.RemoveRange(Value, FOtherExtensions.Count - Value);
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public TElCustomExtension GetOther(int Index)
    {    
        return (FOtherExtensions[Index] as TElCustomExtension);
    } 
    
    /// <summary>
    /// Specifies the other extensions (if any).
    /// </summary>
    [IndexerName("OtherExtensions")]
    public TElCustomExtension this[int Index] { get { return GetOther(Index); } }

    /// <summary>
    /// Disposes the object.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
        if (!Destroying)
        {
            try
            {
                if (Disposing)
                {
                    // Clears the list before freeing the four dedicated slots and the list itself.
                    // This happens only on an explicit Dispose while Destroying is false.
                    ClearList();
                    object obj = FReasonCode;
                    FreeAndNil(ref obj);
                    FReasonCode = obj as TElReasonCodeCRLExtension;
                    obj = FHoldInstructionCode;
                    FreeAndNil(ref obj);
                    FHoldInstructionCode = obj as TElHoldInstructionCodeCRLExtension;
                    obj = FInvalidityDate;
                    FreeAndNil(ref obj);
                    FInvalidityDate = obj as TElInvalidityDateCRLExtension;
                    obj = FCertificateIssuer;
                    FreeAndNil(ref obj);
                    FCertificateIssuer = obj as TElCertificateIssuerCRLExtension;
                    obj = FOtherExtensions;
                    FreeAndNil(ref obj);
                    FOtherExtensions = obj as ArrayList;
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
    }
    
    /// <summary>
    /// All four dedicated slots start as empty instances. FIncluded starts at 0, so none of them is
    /// written until it is loaded or Included is set.
    /// </summary>
    public TElCRLEntryExtensions()
    {
        FOtherExtensions = new ArrayList();
        FReasonCode = new TElReasonCodeCRLExtension();
        FHoldInstructionCode = new TElHoldInstructionCodeCRLExtension();
        FInvalidityDate = new TElInvalidityDateCRLExtension();
        FCertificateIssuer = new TElCertificateIssuerCRLExtension();
    }

    /// <summary>
    /// Contains Reason Code extension.
    /// </summary>
    public TElReasonCodeCRLExtension ReasonCode
    {
        get
        {
            return FReasonCode;
        }
    }
    
    /// <summary>
    /// Contains Hold Instruction Code extension.
    /// </summary>
    public TElHoldInstructionCodeCRLExtension HoldInstructionCode
    {
        get
        {
            return FHoldInstructionCode;
        }
    }
    
    /// <summary>
    /// Contains Invalidity Date extension.
    /// </summary>
    public TElInvalidityDateCRLExtension InvalidityDate
    {
        get
        {
            return FInvalidityDate;
        }
    }
    
    /// <summary>
    /// Contains Certificate Issuer extension.
    /// </summary>
    public TElCertificateIssuerCRLExtension CertificateIssuer
    {
        get
        {
            return FCertificateIssuer;
        }
    }
    
    /// <summary>
    /// Contains the number of the other extensions.
    /// </summary>
    public int OtherCount 
    {
        set
        {
            SetOtherCount(value);
        }

        get
        {
            return GetOtherCount();
        }
    }

    /// <summary>
    /// Contains the IDs of the included CRL extensions.
    /// </summary>
    public int Included 
    {
        get
        {
            return FIncluded;
        }
        
        // Writing a bitmask here directly controls which of the four dedicated entry extensions
        // SaveToTag emits, whether or not they were loaded.
        set
        {
            FIncluded = value;
        }
    }
} // TElCRLEntryExtensions class

}
