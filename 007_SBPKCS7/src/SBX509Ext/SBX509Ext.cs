/*
 * Models X.509 general names, lists of them and the Authority Key Identifier extension, and
 * converts each between property form and ASN.1 tag trees. TElGeneralName reads one context-tagged
 * choice in LoadFromTag, setting FNameType to the kind it found. SaveToTag writes the name back
 * out according to that same FNameType. A permanent-identifier other name is decoded into its own
 * fields on load and folded back into the other-name OID and value before save. TElGeneralNames
 * keeps an ordered list of these, loads and saves a SEQUENCE of them, and offers set-style
 * comparisons built on TElGeneralName.Equals. TElAuthorityKeyIdentifierExtension uses
 * TElGeneralNames for its issuer and parses or builds a SEQUENCE of optional [0], [1] and [2]
 * elements.
 */
using System;
using System.Collections.Generic;

using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBRDN;

namespace SBX509Ext
{
/// <summary>
/// Holds one general name. Each kind has its own field, and FNameType says which one LoadFromTag
/// filled and which one SaveToTag writes. The four object fields are created in the constructor,
/// exposed read-only, and freed in Dispose.
/// </summary>
public class TElGeneralName : TSBDisposableBase
{
protected internal String FRFC822Name;
protected internal String FDNSName;
protected internal TElRelativeDistinguishedName FDirectoryName;
protected internal TElEDIPartyName FEdiPartyName;
protected internal String FUniformResourceIdentifier;
protected internal String FIpAddress;
protected internal byte[] FRegisteredID;
protected internal TElOtherName FOtherName;
protected internal TElPermanentIdentifier FPermanentIdentifier;
/// <summary>
/// Reset to gnUnknown at the start of every LoadFromTag call, while the other fields keep whatever
/// they held before.
/// </summary>
protected internal TSBGeneralName FNameType;


/// <summary>
/// Runs after an other name is loaded. When its OID is the permanent-identifier OID, the value
/// bytes are decoded into FPermanentIdentifier and the name is reclassified, so callers see
/// gnPermanentIdentifier rather than gnOtherName. A null value is passed with a count of zero. Any
/// other OID leaves the type as gnOtherName.
/// </summary>
protected internal void TryKnownOtherNames()
{
	if (SBUtils.__Global.CompareContent(FOtherName.FOID, SBUtils.__Global.SB_CERT_OID_PERMANENT_IDENTIFIER))
    {
		ParsePermanentIdentifier(FOtherName.FValue, 0, (FOtherName.FValue != null) ? FOtherName.FValue.Length : 0);
        FNameType = TSBGeneralName.gnPermanentIdentifier;
    }
    
}

/// <summary>
/// The inverse of TryKnownOtherNames, called at the start of SaveToTag. A permanent identifier is
/// re-encoded into FOtherName's OID and value, and NameType becomes gnOtherName, so it is then
/// written through the ordinary other-name branch. After a save the object therefore reports
/// gnOtherName until it is loaded again.
/// </summary>
protected internal void SaveKnownOtherNames()
{
byte[] OID = null;
byte[] Content = null;
	if (NameType == TSBGeneralName.gnPermanentIdentifier)
    {
		SavePermanentIdentifier(ref OID, ref Content);
		FOtherName.OID = OID;
        FOtherName.Value = Content;
        NameType = TSBGeneralName.gnOtherName;
    }
    
}

/// <summary>
/// Expects exactly one top-level SEQUENCE, holding an optional UTF8String followed by an optional
/// OBJECT IDENTIFIER. A buffer that does not load, or whose top level has another shape, returns
/// without touching FPermanentIdentifier.
/// </summary>
protected internal void ParsePermanentIdentifier(byte[] Buffer, int StartIndex, int Count)
{
TElASN1ConstrainedTag Tag;
TElASN1ConstrainedTag SubTag;
int i;
	Tag = new TElASN1ConstrainedTag();
    try
    {
        if (Tag.LoadFromBuffer(Buffer, StartIndex, Count))
        {
			if ((Tag.Count != 1) || (!Tag.GetField(0).CheckType(0x30, true)))
				return;
			SubTag = (TElASN1ConstrainedTag)((Tag.GetField(0) as TElASN1ConstrainedTag));
			i = 0;
			// An empty SEQUENCE is accepted and sets nothing.
			if (i >= SubTag.Count)
				return;
			if (SubTag.GetField(i).CheckType(0x0C, false)) {
				FPermanentIdentifier.FPermanentIdentifier = ((SubTag.GetField(i) as TElASN1SimpleTag)).Content;
				i++;
			}
			// Because i advances only past a string that was present, the OID is accepted at
			// position 0 or 1. For example, a SEQUENCE holding just an OID is read with i still 0.
			if ((i < SubTag.Count) && (SubTag.GetField(i).CheckType(0x06, false)))
				FPermanentIdentifier.FAssigner = ((SubTag.GetField(i) as TElASN1SimpleTag)).Content;
        }
    }
    finally
    {
// FreeAndNil takes an object by reference, so the tag is placed in an object variable and cast
// back afterwards; the same pattern recurs in every finally below.
object TagObj = Tag;
        SBUtils.__Global.FreeAndNil(ref TagObj);
Tag = TagObj as TElASN1ConstrainedTag;
    }
    
}

/// <summary>
/// Builds the SEQUENCE that ParsePermanentIdentifier reads back as its single top-level field. Null
/// or empty parts are left out, so an identifier with neither part encodes as an empty SEQUENCE.
/// OID receives the fixed permanent-identifier OID, and Content receives the encoded bytes.
/// </summary>
protected internal void SavePermanentIdentifier(ref byte[] OID, ref byte[] Content)
{
TElASN1ConstrainedTag Tag;
TElASN1SimpleTag Tag1;
int i;
	Tag = new TElASN1ConstrainedTag();
    try
    {
        Tag.TagId = 0x30;
        if ((FPermanentIdentifier.FPermanentIdentifier != null) && (FPermanentIdentifier.FPermanentIdentifier.Length > 0)) {
			Tag1 = ((Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag));
			Tag1.TagId = 0x0C;
			Tag1.Content = FPermanentIdentifier.FPermanentIdentifier;
	        }
        if ((FPermanentIdentifier.FAssigner != null) && (FPermanentIdentifier.FAssigner.Length > 0)) {
			Tag1 = ((Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag));
			Tag1.TagId = 0x06;
			Tag1.Content = FPermanentIdentifier.FAssigner;
	        }
        OID = (byte[])(SBUtils.__Global.SB_CERT_OID_PERMANENT_IDENTIFIER);
        // Two-call pattern, repeated below: the first SaveToBuffer call sets i to the size
        // required, SetLength sizes the buffer to it, the second call fills it, and a final
        // SetLength keeps the length written.
        i = 0;
        Tag.SaveToBuffer(ref Content, ref i);
        SBUtils.__Global.SetLength(ref Content, i);
        Tag.SaveToBuffer(ref Content, ref i);
        SBUtils.__Global.SetLength(ref Content, i);
    }
    finally
    {
object TagObj = Tag;
        SBUtils.__Global.FreeAndNil(ref TagObj);
Tag = TagObj as TElASN1ConstrainedTag;
    }
    
}

/// <summary>
/// Two names match only when they agree on emptiness and NameType, and then only on the field of
/// that kind. Strings use ordinal ==, so DNS names that differ only in case do not match. gnUnknown
/// has no case, so two unknown names never compare equal.
/// </summary>
protected internal bool Equals(TElGeneralName Other)
{
bool Result;
	Result = false;
    if ((GetIsEmpty() == Other.GetIsEmpty()) && (NameType == Other.NameType))
        switch (NameType)
        {
            case TSBGeneralName.gnRFC822Name:
                Result = RFC822Name == Other.RFC822Name;
                break;
            case TSBGeneralName.gnDNSName:
                Result = DNSName == Other.DNSName;
                break;
            case TSBGeneralName.gnDirectoryName:
                Result = SBRDN.__Global.CompareRDN(DirectoryName, Other.DirectoryName);
                break;
            case TSBGeneralName.gnEdiPartyName:
                // EDI party names need both the assigner and the party name to match.
                Result = (EdiPartyName.NameAssigner == Other.EdiPartyName.NameAssigner) && (EdiPartyName.PartyName == Other.EdiPartyName.PartyName);
                break;
            case TSBGeneralName.gnUniformResourceIdentifier:
                Result = UniformResourceIdentifier == Other.UniformResourceIdentifier;
                break;
            case TSBGeneralName.gnIPAddress:
                Result = IpAddress == Other.IpAddress;
                break;
            case TSBGeneralName.gnRegisteredID:
                Result = SBUtils.__Global.CompareBufferType(RegisteredID, Other.RegisteredID);
                break;
            case TSBGeneralName.gnOtherName:
                Result = SBUtils.__Global.CompareBufferType(OtherName.OID, Other.OtherName.OID) && SBUtils.__Global.CompareBufferType(OtherName.Value, Other.OtherName.Value);
                break;
            case TSBGeneralName.gnPermanentIdentifier:
                Result = SBUtils.__Global.CompareBufferType(PermanentIdentifier.Assigner, Other.PermanentIdentifier.Assigner) && SBUtils.__Global.CompareBufferType(PermanentIdentifier.PermanentIdentifier, Other.PermanentIdentifier.PermanentIdentifier);
                break;
        }
    return Result;
}

/// <summary>
/// True when none of the listed string, byte or directory fields holds data; FNameType is not
/// consulted.
/// </summary>
protected internal bool GetIsEmpty()
{
bool Result;
	Result = !(((FRFC822Name != null) && (FRFC822Name.Length > 0)) ||
        ((FDNSName != null) && (FDNSName.Length > 0)) ||
        (FDirectoryName.Count > 0) ||
        ((FEdiPartyName.FNameAssigner != null) && (FEdiPartyName.FNameAssigner.Length > 0)) ||
        ((FEdiPartyName.FPartyName != null) && (FEdiPartyName.FPartyName.Length > 0)) ||
        ((FUniformResourceIdentifier != null) && (FUniformResourceIdentifier.Length > 0)) ||
        ((FIpAddress != null) && (FIpAddress.Length > 0)) ||
        ((FRegisteredID != null) && (FRegisteredID.Length > 0)));
    return Result;
}

/// <summary>
/// Frees the four owned objects only when Disposing is true. base.Dispose runs in the finally, so
/// base cleanup still happens if freeing one of them throws.
/// </summary>
protected override void Dispose(bool Disposing)
{
	if (em)
		return;
	try {
		if (Disposing) {
			object DirectoryNameObj = FDirectoryName;
			SBUtils.__Global.FreeAndNil(ref DirectoryNameObj);
FDirectoryName = DirectoryNameObj as TElRelativeDistinguishedName;
			object EdiPartyNameObj = FEdiPartyName;
			SBUtils.__Global.FreeAndNil(ref EdiPartyNameObj);
FEdiPartyName = EdiPartyNameObj as TElEDIPartyName;
			object OtherNameObj = FOtherName;
			SBUtils.__Global.FreeAndNil(ref OtherNameObj);
FOtherName = OtherNameObj as TElOtherName;
			object PermanentIdentifierObj = FPermanentIdentifier;
			SBUtils.__Global.FreeAndNil(ref PermanentIdentifierObj);
FPermanentIdentifier = PermanentIdentifierObj as TElPermanentIdentifier;
		}
	}
	finally {
		base.Dispose(Disposing);
	}
	
}

/// <summary>
/// Every object field is created here, so the other methods dereference them without null checks
/// until Dispose.
/// </summary>
public TElGeneralName()
{
	FDirectoryName = new TElRelativeDistinguishedName();
    FEdiPartyName = new TElEDIPartyName();
    FOtherName = new TElOtherName();
    FPermanentIdentifier = new TElPermanentIdentifier();
    
}

/// <summary>
/// Copies every field whatever NameType is, so the target becomes the same kind of name. The is
/// test fails only for null, which throws. Byte arrays are copied by reference and so are shared
/// with Source. The directory name is copied through its own Assign.
/// </summary>
public void Assign(TElGeneralName Source)
{
	if (!(Source is TElGeneralName))
		throw new EElCertificateError("Invalid type cast");
	FRFC822Name = Source.FRFC822Name;
    FDNSName = Source.FDNSName;
    FDirectoryName.Assign(Source.FDirectoryName);
    FEdiPartyName.FNameAssigner = Source.FEdiPartyName.FNameAssigner;
    FEdiPartyName.FPartyName = Source.FEdiPartyName.FPartyName;
    FUniformResourceIdentifier = Source.FUniformResourceIdentifier;
    FIpAddress = Source.FIpAddress;
    FRegisteredID = Source.FRegisteredID;
    FOtherName.FOID = Source.FOtherName.FOID;
    FOtherName.FValue = Source.FOtherName.FValue;
    FPermanentIdentifier.FPermanentIdentifier = Source.FPermanentIdentifier.FPermanentIdentifier;
    FPermanentIdentifier.FAssigner = Source.FPermanentIdentifier.FAssigner;
    FNameType = Source.FNameType;
	
}

/// <summary>
/// Throws for a null Dest; otherwise Dest copies this object.
/// </summary>
public void AssignTo(TElGeneralName Dest)
{
	if (!(Dest is TElGeneralName))
		throw new EElCertificateError("Invalid type cast");
	Dest.Assign(this);
	
}

/// <summary>
/// Dispatches on the context tag of one GeneralName choice: [0] other name, [1] email, [2] DNS
/// name, [3] x400 address, [4] directory name, [5] EDI party name, [6] URI, [7] IP address, [8]
/// registered ID. Returns false for any other tag or a malformed other name.
/// </summary>
public bool LoadFromTag(TElASN1CustomTag Tag)
{
byte[] s = null;
bool OldWH, Result;
int l;
int i;
	Result = true;
	FNameType = TSBGeneralName.gnUnknown;
	if (Tag.CheckType(0xA0, true))
	{
		// An other name must have exactly two children: the OID, then an explicit [0] wrapper
		// around the value.
		if ((((Tag as TElASN1ConstrainedTag)).Count == 2) && (((Tag as TElASN1ConstrainedTag).GetField(0).CheckType(0x06, false))) && (((Tag as TElASN1ConstrainedTag).GetField(1).CheckType(0xA0, true)))) {
			FOtherName.OID = (((Tag as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag)).Content;
			// WriteHeader is switched off so that only the wrapper's content, not its [0] header,
			// is captured as the value. It is restored afterwards, and SaveToTag adds the [0]
			// header back when writing.
			OldWH = ((Tag as TElASN1ConstrainedTag).GetField(1)).WriteHeader;
			((Tag as TElASN1ConstrainedTag).GetField(1)).WriteHeader = (false);
			l = 0;
			((Tag as TElASN1ConstrainedTag).GetField(1)).SaveToBuffer(ref s, ref l);
	        SBUtils.__Global.SetLength(ref s, l);
			((Tag as TElASN1ConstrainedTag).GetField(1)).SaveToBuffer(ref s, ref l);
	        SBUtils.__Global.SetLength(ref s, l);
			((Tag as TElASN1ConstrainedTag).GetField(1)).WriteHeader = (OldWH);
			FOtherName.Value = s;
			FNameType = TSBGeneralName.gnOtherName;
			TryKnownOtherNames();
		}
		else
			Result = false; // ASN.1 not valid in our case
	
	}
	else if (Tag.CheckType(0x81, false))
	{
		FRFC822Name = SBUtils.__Global.StringOfBytes(((Tag as TElASN1SimpleTag)).Content);
		FNameType = TSBGeneralName.gnRFC822Name;
	}
	else if (Tag.CheckType(0x82, false))
	{
		FDNSName = SBUtils.__Global.StringOfBytes(((Tag as TElASN1SimpleTag)).Content);
		FNameType = TSBGeneralName.gnDNSName;
	}
	else if (Tag.CheckType(0xA3, true))
	{
		// x400Address is accepted but not parsed
	}
	else if (Tag.CheckType(0xA4, true))
	{
		// The RDN is loaded only when [4] wraps exactly one SEQUENCE, but NameType becomes
		// gnDirectoryName even when that check fails.
		if ((((Tag as TElASN1ConstrainedTag)).Count == 1) && (((Tag as TElASN1ConstrainedTag).GetField(0).CheckType(0x30, true))))
			FDirectoryName.LoadFromTag(((Tag as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag), true);
		FNameType = TSBGeneralName.gnDirectoryName;
	}
	else if (Tag.CheckType(0xA5, true))
	{
		// Both EDI parts are optional and read in order, assigner [0] and then party name [1]. A
		// missing assigner is reset to an empty string, while a missing party name leaves
		// PartyName unchanged.
		i = 0;
		if ((i < ((Tag as TElASN1ConstrainedTag)).Count) && (((Tag as TElASN1ConstrainedTag).GetField(i).CheckType(0x80, false))))
		{
			FEdiPartyName.NameAssigner = SBUtils.__Global.StringOfBytes(((((Tag as TElASN1ConstrainedTag).GetField(i) as TElASN1SimpleTag)).Content));
			i++;
		}
		else
			FEdiPartyName.NameAssigner = "";
		if ((i < ((Tag as TElASN1ConstrainedTag)).Count) && (((Tag as TElASN1ConstrainedTag).GetField(i).CheckType(0x81, false))))
			FEdiPartyName.PartyName = SBUtils.__Global.StringOfBytes(((((Tag as TElASN1ConstrainedTag).GetField(i) as TElASN1SimpleTag)).Content));
		FNameType = TSBGeneralName.gnEdiPartyName;
	}
	else if (Tag.CheckType(0x86, false))
	{
		FUniformResourceIdentifier = SBUtils.__Global.StringOfBytes(((Tag as TElASN1SimpleTag)).Content);
		FNameType = TSBGeneralName.gnUniformResourceIdentifier;
	}
	else if (Tag.CheckType(0x87, false))
	{
		// The octets are stored as text; SaveToTag converts them back with IPAddressToOctets.
		FIpAddress = __Global.OctetsToIPAddress(((Tag as TElASN1SimpleTag)).Content);
		FNameType = TSBGeneralName.gnIPAddress;
	}
	else if (Tag.CheckType(0x88, false))
	{
		FRegisteredID = ((Tag as TElASN1SimpleTag)).Content;
		FNameType = TSBGeneralName.gnRegisteredID;
	}
	else
		Result = false;
	// An x400 address reaches here with true but NameType still gnUnknown, so a later SaveToTag
	// returns false for it.
	return Result;
}

/// <summary>
/// Writes the name into the given simple tag by setting its TagId and Content. Constructed kinds
/// are first encoded into a temporary tree, and those bytes become the content under a constructed
/// tag id. For gnUnknown the method returns false and leaves Tag untouched.
/// </summary>
public bool SaveToTag(TElASN1SimpleTag Tag)
{
TElASN1SimpleTag ST;
TElASN1ConstrainedTag CT;
bool Result;
int i;
byte[] Content = null;
object CTObj;
	Result = true;
	// Must run before the dispatch: gnPermanentIdentifier has no branch of its own and is written
	// only after being turned into an other name here.
	SaveKnownOtherNames();
	if (NameType == TSBGeneralName.gnRFC822Name)
	{
		Tag.Content = SBUtils.__Global.StrToUTF8(FRFC822Name);
		Tag.TagId = 0x81;
	}
	else if (NameType == TSBGeneralName.gnDNSName)
	{
		Tag.Content = SBUtils.__Global.StrToUTF8(FDNSName);
		Tag.TagId = 0x82;
	}
	else if (NameType == TSBGeneralName.gnDirectoryName)
	{
		CT = new TElASN1ConstrainedTag();
		try 
		{
			FDirectoryName.SaveToTag(CT);
			i = 0;
			// WriteHeader stays on so the RDN's own SEQUENCE header is kept inside [4], matching
			// LoadFromTag, which expects [4] to wrap one SEQUENCE.
			CT.WriteHeader = true;
			CT.SaveToBuffer(ref Content, ref i);
			SBUtils.__Global.SetLength(ref Content, i);
			CT.SaveToBuffer(ref Content, ref i);
			SBUtils.__Global.SetLength(ref Content, i);
			Tag.TagId = (0xA4);
			Tag.Content = SBUtils.__Global.CloneBuffer(Content);
	    }
		finally
		{
			CTObj = CT;
			SBUtils.__Global.FreeAndNil(ref CTObj);
			CT = CTObj as TElASN1ConstrainedTag;
		}
		
	}
	else if (NameType == TSBGeneralName.gnEdiPartyName)
	{
		CT = new TElASN1ConstrainedTag();
		try 
		{
    		// The assigner is written as [0] only when non-empty, while the party name [1] is
    		// written in every case.
    		if ((FEdiPartyName.NameAssigner != null) && (FEdiPartyName.NameAssigner.Length > 0))
    		{
				ST = ((CT.GetField(CT.AddField(false)) as TElASN1SimpleTag));
				ST.TagId = (0x80);
				ST.Content = SBUtils.__Global.StrToUTF8(FEdiPartyName.NameAssigner);
    		}
			ST = ((CT.GetField(CT.AddField(false)) as TElASN1SimpleTag));
			ST.TagId = (0x81);
			ST.Content = SBUtils.__Global.StrToUTF8(FEdiPartyName.PartyName);
			// With WriteHeader off, only the children are emitted, and they become the content of
			// the [5] tag.
			CT.WriteHeader = (false);
			i = 0;
			CT.SaveToBuffer(ref Content, ref i);
			SBUtils.__Global.SetLength(ref Content, i);
			CT.SaveToBuffer(ref Content, ref i);
			SBUtils.__Global.SetLength(ref Content, i);
			Tag.TagId = (0xA5);
			Tag.Content = SBUtils.__Global.CloneBuffer(Content);
	    }
		finally
		{
			CTObj = CT;
			SBUtils.__Global.FreeAndNil(ref CTObj);
			CT = CTObj as TElASN1ConstrainedTag;
		}
		
	}
	else if (NameType == TSBGeneralName.gnUniformResourceIdentifier)
	{
		Tag.Content = SBUtils.__Global.StrToUTF8(FUniformResourceIdentifier);
		Tag.TagId = (0x86);
	}
	else if (NameType == TSBGeneralName.gnIPAddress)
	{
		Tag.Content = __Global.IPAddressToOctets(FIpAddress);
		Tag.TagId = (0x87);
	}
	else if (NameType == TSBGeneralName.gnRegisteredID)
	{
		Tag.Content = FRegisteredID;
		Tag.TagId = (0x88);
	}
	else if (NameType == TSBGeneralName.gnOtherName)
	{
		CT = new TElASN1ConstrainedTag();
		try 
		{
			// Writes the OID and a [0] holding FValue, mirroring the layout LoadFromTag accepts.
			// FValue was captured without its [0] header on load, so this puts the header back.
			ST = ((CT.GetField(CT.AddField(false)) as TElASN1SimpleTag));
			ST.TagId = (0x06);
			ST.Content = FOtherName.FOID;
			ST = ((CT.GetField(CT.AddField(false)) as TElASN1SimpleTag));
			ST.TagId = (0xA0);
			ST.Content = FOtherName.FValue;
			CT.WriteHeader = (false);
			i = 0;
			CT.SaveToBuffer(ref Content, ref i);
			SBUtils.__Global.SetLength(ref Content, i);
			CT.SaveToBuffer(ref Content, ref i);
			SBUtils.__Global.SetLength(ref Content, i);
			Tag.TagId = (0xA0);
			Tag.Content = SBUtils.__Global.CloneBuffer(Content);
	    }
		finally
		{
			CTObj = CT;
			SBUtils.__Global.FreeAndNil(ref CTObj);
			CT = CTObj as TElASN1ConstrainedTag;
		}
		
	}
	else
		Result = false;

    return Result;
}

public String RFC822Name {
	get { return FRFC822Name; }
	set { FRFC822Name = value; }
}

public String DNSName {
	get { return FDNSName; }
	set { FDNSName = value; }
}

public TElRelativeDistinguishedName DirectoryName {
	get { return FDirectoryName; }
}

public TElEDIPartyName EdiPartyName {
	get { return FEdiPartyName; }
}

public String UniformResourceIdentifier {
	get { return FUniformResourceIdentifier; }
	set { FUniformResourceIdentifier = value; }
}

public String IpAddress {
	get { return FIpAddress; }
	set { FIpAddress = value; }
}

public byte[] RegisteredID {
	get { return FRegisteredID; }
	set { FRegisteredID = value; }
}

public TElOtherName OtherName {
	get { return FOtherName; }
}

public TElPermanentIdentifier PermanentIdentifier {
	get { return FPermanentIdentifier; }
}

public TSBGeneralName NameType {
	get { return FNameType; }
	set { FNameType = value; }
}

public bool IsEmpty { get {
	return GetIsEmpty(); } }
}


/// <summary>
/// Ordered list of TElGeneralName objects held in an ArrayList. Indexes returned by Add are
/// positions in that list and shift down when Remove deletes an earlier entry.
/// </summary>
public class TElGeneralNames : TSBDisposableBase
{
	private ArrayList FNames;

protected override void Dispose(bool Disposing)
{
	if (em)
		return;
	try {
		if (Disposing) {
			Clear();
			object NamesObj = FNames;
			SBUtils.__Global.FreeAndNil(ref NamesObj);
FNames = NamesObj as ArrayList;
		}
	}
	finally {
		base.Dispose(Disposing);
	}
	
}

protected int GetCount()
{
int Result;
	Result = FNames.Count;
	return Result;
}

/// <summary>
/// Index is not range-checked here; an out-of-range value raises the ArrayList's own exception.
/// </summary>
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
public TElGeneralName GetNames(int Index)
{
TElGeneralName Result;
	Result = (FNames[Index] as TElGeneralName);
	return Result;
}

/// <summary>
/// True when every name in Other has an Equals match somewhere in this list, so an empty Other
/// gives true. Returns false at the first unmatched name. The scans are nested, so the cost is the
/// product of the two counts.
/// </summary>
public bool Contains(TElGeneralNames Other)
{
int i, j;
TElGeneralName Rec;
bool Found;
bool Result;
	Result = true;
	i = 0;
	while (i < Other.Count)
	{
		Rec = Other[i];
		Found = false;
		j = 0;
		while (j < Count)
		{
			if (Rec.Equals(((TElGeneralName)(FNames[j]))))
			{
				Found = true;
				break;
			}
			j++;
		}
		if (!Found)
		{
			Result = false;
			return Result;
		}
		i++;
	}
	return Result;
}

public TElGeneralNames()
{
	FNames = new ArrayList();
	
}

/// <summary>
/// Clears this list, then adds one new name per source entry and copies into it. Because the list
/// starts empty, the index returned by Add equals i, which the cast on FNames[i] relies on. A null
/// Source throws.
/// </summary>
public void Assign(TElGeneralNames Source)
{
int i;
	if (!(Source is TElGeneralNames))
		throw new EElCertificateError("Invalid type cast");
	Clear();
	i = 0;
    while (i < Source.Count)
    {
        Add();
        ((TElGeneralName)(FNames[i])).Assign(Source[i]);
		i++;
    }
	
}

public void AssignTo(TElGeneralNames Dest)
{
	if (!(Dest is TElGeneralNames))
		throw new EElCertificateError("Invalid type cast");
	Dest.Assign(this);
	
}

/// <summary>
/// Requires equal counts plus mutual containment. Duplicates are not counted separately, so [A, A,
/// B] and [A, B, B] compare equal.
/// </summary>
public bool Equals(TElGeneralNames Other)
{
bool Result;
	Result = (Count == Other.Count) && (Contains(Other) && Other.Contains(this));
	return Result;
}

/// <summary>
/// Returns true at the first pair of equal names across the two lists; if either list is empty the
/// result is false.
/// </summary>
public bool HasCommon(TElGeneralNames Other)
{
int i, j;
TElGeneralName Rec;
bool Result;
	Result = false;
    i = 0;
	while (i < Count)
    {
        Rec = ((TElGeneralName)(FNames[i]));
        j = 0;
		while (j < Other.Count)
        {
            if (Rec.Equals(Other[j]))
            {
                Result = true;
                return Result;
            }
            j++;
        }
        i++;
    }
	return Result;
}

/// <summary>
/// Appends a new blank name and returns its index, which callers pass to the indexer to fill it.
/// </summary>
public int Add()
{
int Result;
	Result = FNames.Add(new TElGeneralName());
	return Result;
}

/// <summary>
/// Out-of-range indexes throw EElCertificateError rather than the ArrayList exception.
/// </summary>
public void Remove(int Index)
{
	if ((Index < 0) || (Index >= FNames.Count))
		throw new EElCertificateError("List index out of bounds");
	FNames.RemoveAt(Index);
	
}

public void Clear()
{
	FNames.Clear();
	
}

/// <summary>
/// Compares lowercased forms, so matching ignores case. Each search restarts one past the previous
/// hit, so every gnRFC822Name entry is visited in order until FindNameByType returns -1. Example:
/// with [DNS, email, email], the searches start at 0, 2 and 3 and return 1, 2 and -1.
/// </summary>
public bool ContainsEmailAddress(String Addr)
{
bool Result;
int Idx;
	Idx = -1;
    Result = false;
    do
    {
        Idx = FindNameByType(TSBGeneralName.gnRFC822Name, Idx + 1);
        if ((Idx >= 0) && (String.Compare(this[Idx].RFC822Name.ToLower(), Addr.ToLower()) == 0))
        {
            Result = true;
            break;
        }
    } while (!(Idx < 0));
    return Result;
}

/// <summary>
/// Linear search from StartIndex for the first name of the given kind. Returns its index, or -1
/// when none is found or StartIndex is at or past Count. Example: kinds [DNS, email, DNS] searched
/// for DNS from 1 return 2.
/// </summary>
public int FindNameByType(TSBGeneralName NameType, [System.Runtime.InteropServices.DefaultParameterValue(0)] int StartIndex)
{
int Result;
int i;
	i = StartIndex;
	while (!((i >= Count) || (this[i].NameType == NameType)))
		i++;
	if (i < Count)
		Result = i;
	else
		Result = -1;
	return Result;
}

/// <summary>
/// Replaces the list with one entry per child tag. A child that TElGeneralName rejects is removed
/// and makes the result false, but loading goes on with the remaining children. With AllowRDN set,
/// a bare SEQUENCE child is kept as a directory name instead.
/// </summary>
public bool LoadFromTag(TElASN1ConstrainedTag Tag, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool AllowRDN)
{
int i, j;
bool Result;
	Clear();
	Result = true;
    i = 0;
	while (i < Tag.Count)
	{
		j = Add();
		if (!this[j].LoadFromTag(Tag.GetField(i)))
			if (AllowRDN && Tag.GetField(i).CheckType(0x30, true))
			{
				// Here the SEQUENCE child itself is the RDN, with no [4] wrapper around it.
				this[j].DirectoryName.LoadFromTag((Tag.GetField(i) as TElASN1ConstrainedTag), false);
				this[j].NameType = TSBGeneralName.gnDirectoryName;
			}
			else
			{
				Remove(j);
				Result = false;
			}
		i++;
	}
	return Result;
}

/// <summary>
/// Appends one field per name and removes it again when that name cannot be saved, so unknown names
/// are left out; the return value is true in every case. The container gets the SEQUENCE tag id
/// after its children are added.
/// </summary>
public bool SaveToTag(TElASN1ConstrainedTag Tag)
{
int i;
TElASN1SimpleTag SubTag;
int SubTagIdx;
	i = 0;
    while (i < Count)
    {
        SubTagIdx = Tag.AddField(false);
        SubTag = ((Tag.GetField(SubTagIdx) as TElASN1SimpleTag));
        if (!this[i].SaveToTag(SubTag))
            Tag.RemoveField(SubTagIdx);
		i++;
    }
	Tag.TagId = 0x30;
    return true;
}

[System.Runtime.CompilerServices.IndexerName("Names")]
public TElGeneralName this[int Index] {
	 get {
	return GetNames(Index); }
}

public int Count { get {
	return GetCount(); } }
}

// TElAuthorityKeyIdentifierExtension
public class TElAuthorityKeyIdentifierExtension : TElCustomExtension
{
/// <summary>
/// Key identifier bytes, written as [0].
/// </summary>
protected internal byte[] FKeyIdentifier;
/// <summary>
/// Issuer names, owned by this extension and freed in Dispose.
/// </summary>
protected internal TElGeneralNames FAuthorityCertIssuer;
/// <summary>
/// Serial bytes read from [2], written back as [2] when non-empty.
/// </summary>
protected internal byte[] FAuthorityCertSerial;


/// <summary>
/// Sets both byte fields to zero length and replaces the issuer list with a new empty one.
/// </summary>
protected internal override void Clear()
{
	SBUtils.__Global.SetLength(ref FKeyIdentifier, (0));
    FAuthorityCertIssuer = new TElGeneralNames();
	SBUtils.__Global.SetLength(ref FAuthorityCertSerial, (0));
	
}

/// <summary>
/// The OID is fixed for this extension type, and SetOID ignores any value passed.
/// </summary>
protected internal override byte[] GetOID()
{
	return (byte[])(__Global.SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER);
}

protected internal override void SetOID(byte[] Value)
{	// no way to set OID for different types of extensions
	
}

/// <summary>
/// Hands the raw bytes to the base class first, then decodes a single top-level SEQUENCE whose
/// optional parts come in order: key identifier [0], issuer names [1], serial [2]. Any other
/// top-level shape raises the invalid-extension error, and the finally still frees the parse tree.
/// </summary>
protected internal override void SetValue(byte[] Value)
{
TElASN1ConstrainedTag Tag;
TElASN1ConstrainedTag SubTag;
int i;
	base.SetValue(Value);
	Tag = new TElASN1ConstrainedTag();
    try
    {
        if (Tag.LoadFromBuffer(Value))
        {
			if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(0x30, true)))
			{
				SubTag = ((Tag.GetField(0) as TElASN1ConstrainedTag));
		        i = 0;
				if ((i < SubTag.Count) && (SubTag.GetField(i).CheckType(0x80, false)))
				{
					FKeyIdentifier = ((SubTag.GetField(i) as TElASN1SimpleTag)).Content;
					i++;
				}
				else
					if ((i < SubTag.Count) && (SubTag.GetField(i).CheckType(0xA0, true)))
				{
					 // some certificates wrap the key identifier in a constructed [0] tag
					if ((((SubTag.GetField(i) as TElASN1ConstrainedTag)).Count > 0) && (((SubTag.GetField(i) as TElASN1ConstrainedTag).GetField(0).CheckType(0x04, false))))
						FKeyIdentifier = ((((SubTag.GetField(i) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag)).Content);
					// A constructed [0] is stepped past even when it holds no OCTET STRING, so
					// parsing still moves on to [1].
					i++;
				}
				if ((i < SubTag.Count) && (SubTag.GetField(i).CheckType(0xA1, true)))
				{
					// AllowRDN is on, so an issuer given as a bare SEQUENCE is still taken as a
					// directory name.
					FAuthorityCertIssuer.LoadFromTag((SubTag.GetField(i) as TElASN1ConstrainedTag), true);
			        i++;
				}
				// The serial goes through CloneBuffer, while the key identifier takes the tag
				// content directly.
				if ((i < SubTag.Count) && (SubTag.GetField(i).CheckType(0x82, false)))
					FAuthorityCertSerial = SBUtils.__Global.CloneBuffer(((SubTag.GetField(i) as TElASN1SimpleTag)).Content);
	        }
			else
				RaiseInvalidExtensionError();
        }
        else
			RaiseInvalidExtensionError();
    }
    finally
    {
object TagObj = Tag;
        SBUtils.__Global.FreeAndNil(ref TagObj);
Tag = TagObj as TElASN1ConstrainedTag;
    }
    
}

/// <summary>
/// When FValue holds bytes they are returned as they are, so the properties shape the output only
/// when no raw value is held. Otherwise a SEQUENCE is built from [0] key identifier, optional [1]
/// issuer names and optional [2] serial.
/// </summary>
protected internal override byte[] GetValue()
{
ArrayList Fields;
TElASN1ConstrainedTag Container;
byte[] Tag;
byte[] Result;
int i;
object Obj;
	if ((FValue != null) && (FValue.Length > 0))
	{
		Result = FValue;
		return Result;
	}
	Fields = new ArrayList();
	try 
    {
		// Overwriting the first byte, the OCTET STRING tag, with 0x80 retags it as implicit [0]
		// and keeps its length and content. [0] is written even when KeyIdentifier is empty.
		Tag = SBASN1.__Global.WriteOctetString(KeyIdentifier);
	    Tag[0] = 0x80;
        Fields.Add(Tag);
        if (AuthorityCertIssuer.Count > 0)
        {
			Container = new TElASN1ConstrainedTag();
			try 
	        {
				AuthorityCertIssuer.SaveToTag(Container);
				i = 0;
		        Container.SaveToBuffer(ref Tag, ref i);
				SBUtils.__Global.SetLength(ref Tag, i);
		        Container.SaveToBuffer(ref Tag, ref i);
				SBUtils.__Global.SetLength(ref Tag, i);
	        }
			finally
			{
				Obj = Container;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Container = Obj as TElASN1ConstrainedTag;
			}
				
            // SaveToTag gave the container the SEQUENCE tag 0x30; replacing that first byte with
            // 0xA1 makes it the constructed [1] around the issuer names.
            Tag[0] = 0xA1;
            Fields.Add(Tag);
        }
		Tag = AuthorityCertSerial;
		// A null or empty serial is left out.
		if ((Tag != null) && (Tag.Length > 0))
	        Fields.Add(SBASN1.__Global.WritePrimitive(0x82, Tag));
        Result = SBASN1.__Global.WriteSequence(Fields);
    }
	finally
	{
		// The field list is freed only after WriteSequence has produced the result bytes.
		Obj = Fields;
		SBUtils.__Global.FreeAndNil(ref Obj);
		Fields = Obj as ArrayList;
	}
	
	return Result;
}

/// <summary>
/// Only the issuer list is owned here; the byte arrays need no freeing.
/// </summary>
protected override void Dispose(bool Disposing)
{
	if (em)
		return;
	try {
		if (Disposing) {
			object AuthorityCertIssuerObj = FAuthorityCertIssuer;
			SBUtils.__Global.FreeAndNil(ref AuthorityCertIssuerObj);
FAuthorityCertIssuer = AuthorityCertIssuerObj as TElGeneralNames;
		}
	}
	finally {
		base.Dispose(Disposing);
	}
	
}

/// <summary>
/// The issuer list exists from construction, so AuthorityCertIssuer is not null before Dispose.
/// </summary>
public TElAuthorityKeyIdentifierExtension()
{
	FAuthorityCertIssuer = new TElGeneralNames();
	
}

public byte[] KeyIdentifier {
	get { return FKeyIdentifier; }
	set { FKeyIdentifier = value; }
}

/// <summary>
/// Read-only: callers change the issuer list in place rather than replacing it.
/// </summary>
public TElGeneralNames AuthorityCertIssuer {
	get { return FAuthorityCertIssuer; }
}

public byte[] AuthorityCertSerial {
	get { return FAuthorityCertSerial; }
	set { FAuthorityCertSerial = value; }
}
}
}
