/*
 * Decodes the DER value of several X.509 and Netscape certificate extensions into typed fields.
 * Each extension class derives from TElCustomExtension and overrides SetValue. SetValue loads the
 * buffer into a TElASN1ConstrainedTag tree, checks that exactly one top-level element of the
 * expected type is present, copies the decoded content into fields, and frees the tree in a
 * finally block. GetOID reports the extension's fixed identifier. TElNetscapeString serves all the
 * string-valued subclasses, which add no members, and picks the OID from the runtime type. The
 * policy and policy-mapping extensions keep an ArrayList of item objects whose size the Count
 * setter grows or shrinks.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;

using SBASN1Tree;
using SBUtils;
using SBConstants;
using SBX509;

namespace SBX509Ext
{
    /// <summary>
    /// Holds the key identifier from a value that must be a single primitive OCTET STRING
    /// (universal tag 4); its content bytes become KeyIdentifier.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElSubjectKeyIdentifierExtension : TElCustomExtension
    {
	    protected internal byte[] FKeyIdentifier;
	    protected internal override void Clear() 
	    {
	    	// Resizes the identifier to zero length, so after Clear the property holds an empty
	    	// array.
	    	SBUtils.__Global.SetLength(ref FKeyIdentifier, 0);
	    }

	    protected internal override byte[] GetOID() 
	    {
	    	return (byte[])__Global.SB_CERT_OID_SUBJECT_KEY_IDENTIFIER;
	    }

	    /// <summary>
	    /// The OID comes from GetOID, so assigning one here has no effect.
	    /// </summary>
	    protected internal override void SetOID(byte[] Value) 
	    {
	    }

	    protected internal override void SetValue(byte[] Value) 
	    {
	    	// The raw value goes to the base class first, so it is passed on before any structural
	    	// check can raise an error.
	    	base.SetValue(Value);
	    	TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
    try
    {
		    if (Tag.LoadFromBuffer(Value))
		    {
		    	// Exactly one top-level element is accepted. A second argument of false is paired
		    	// with a simple-tag cast, and a wrong tag or extra elements raise the
		    	// invalid-extension error.
		    	if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(4, false)))
		    	{
		    		FKeyIdentifier = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
		    	}
		    	else
		    	{
		    		RaiseInvalidExtensionError();
		    	}
		    }
		    else
		    {
		    	RaiseInvalidExtensionError();
		    }
	    }
	    finally
	    {
		    // FreeAndNil takes a ref object, so the tree goes through an object local and the
		    // result is cast back into Tag.
		    object ff = Tag;
		    SBUtils.__Global.FreeAndNil(ref ff);
		    Tag = ff as TElASN1ConstrainedTag;
	    }
	    
	    }
	    
	    public TElSubjectKeyIdentifierExtension()
	    {
		    
	    }

	    public byte[] KeyIdentifier
	    {
	    	get { return FKeyIdentifier; }
	    	set { FKeyIdentifier = value; }
	    }
	    
    }

    /// <summary>
    /// Holds the key usage bits from a BIT STRING (universal tag 3).
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElKeyUsageExtension : TElCustomExtension
    {
        protected internal bool FDigitalSignature;

        protected internal bool FNonRepudiation;

        protected internal bool FKeyEncipherment;

        protected internal bool FDataEncipherment;

        protected internal bool FKeyAgreement;

        protected internal bool FKeyCertSign;

        protected internal bool FCRLSign;

        protected internal bool FEncipherOnly;

        protected internal bool FDecipherOnly;
        /// <summary>
        /// Resets all nine usage flags to false.
        /// </summary>
        protected internal override void Clear() 
        {
    		FDigitalSignature = false;
    		FNonRepudiation = false;
    		FKeyEncipherment = false;
    		FDataEncipherment = false;
    		FKeyAgreement = false;
    		FKeyCertSign = false;
    		FCRLSign = false;
    		FEncipherOnly = false;
    		FDecipherOnly = false;
	    	
        }

        protected internal override byte[] GetOID() 
        {
	    	return (byte[])__Global.SB_CERT_OID_KEY_USAGE;
	    }

        protected internal override void SetOID(byte[] Value) 
        {
	    }

        /// <summary>
        /// In a DER BIT STRING the first content byte counts the unused trailing bits, so the flags
        /// start at Content[1]. Its most significant bit (0x80) is DigitalSignature and its lowest
        /// (0x01) is EncipherOnly.
        /// </summary>
        protected internal override void SetValue(byte[] Value) 
        {
	    	base.SetValue(Value);
	    	
	    	TElASN1ConstrainedTag Tag;
	    	int ContentSize;
	    	byte[] Content = SBUtils.__Global.EmptyBuffer;
	    
    Tag = new TElASN1ConstrainedTag();
    try
    {
		    if (Tag.LoadFromBuffer(Value))
		    {
		    	if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(3, false)))
		    	{
		    		Content = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
		    		ContentSize = (Content != null) ? Content.Length : 0;
		    		// For example, content {0x01, 0x06} sets KeyCertSign (0x04) and CRLSign (0x02)
		    		// and clears the other six flags from that byte. With fewer than two bytes,
		    		// none of these flags is assigned here.
		    		if (ContentSize >= 2)
		    		{
			    		FDigitalSignature = ((Content[1] & (Byte)(128)) == (Byte)(128));
			    		FNonRepudiation = ((Content[1] & (Byte)(64)) == (Byte)(64));
			    		FKeyEncipherment = ((Content[1] & (Byte)(32)) == (Byte)(32));
			    		FDataEncipherment = ((Content[1] & (Byte)(16)) == (Byte)(16));
			    		FKeyAgreement = ((Content[1] & (Byte)(8)) == (Byte)(8));
			    		FKeyCertSign = ((Content[1] & (Byte)(4)) == (Byte)(4));
			    		FCRLSign = ((Content[1] & (Byte)(2)) == (Byte)(2));
			    		FEncipherOnly = ((Content[1] & (Byte)(1)) == (Byte)(1));
			    	}
		    		// DecipherOnly is the ninth bit, the top bit of Content[2], so it is read only
		    		// when a second data byte exists. Otherwise it keeps its current value.
		    		if (ContentSize >= 3)
		    		{
			    		FDecipherOnly = ((Content[2] & (Byte)(128)) == (Byte)(128));			    		
			    	}
		    	}
		    	else
		    	{
		    		RaiseInvalidExtensionError();
		    	}
		    }
		    else
		    {
		    	RaiseInvalidExtensionError();
		    }
	    }
	    finally
	    {
		    object ff = Tag;
		    SBUtils.__Global.FreeAndNil(ref ff);
		    Tag = ff as TElASN1ConstrainedTag;
	    }

	    }

	    public TElKeyUsageExtension()
	    {
		    
	    }

	    public bool DigitalSignature
	    {
	    	get { return FDigitalSignature; }
	    	set { FDigitalSignature = value; }
	    }
    
	    public bool NonRepudiation
	    {
	    	get { return FNonRepudiation; }
	    	set { FNonRepudiation = value; }
	    }
    
	    public bool KeyEncipherment
	    {
	    	get { return FKeyEncipherment; }
	    	set { FKeyEncipherment = value; }
	    }
    
	    public bool DataEncipherment
	    {
	    	get { return FDataEncipherment; }
	    	set { FDataEncipherment = value; }
	    }
    
	    public bool KeyAgreement
	    {
	    	get { return FKeyAgreement; }
	    	set { FKeyAgreement = value; }
	    }
    
	    public bool KeyCertSign
	    {
	    	get { return FKeyCertSign; }
	    	set { FKeyCertSign = value; }
	    }
    
	    public bool CRLSign
	    {
	    	get { return FCRLSign; }
	    	set { FCRLSign = value; }
	    }
    
	    public bool EncipherOnly
	    {
	    	get { return FEncipherOnly; }
	    	set { FEncipherOnly = value; }
	    }
    
	    public bool DecipherOnly
	    {
	    	get { return FDecipherOnly; }
	    	set { FDecipherOnly = value; }
	    }
    }
    
    /// <summary>
    /// Holds the optional start and end of the private key's validity period.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPrivateKeyUsagePeriodExtension : TElCustomExtension
    {
        protected internal DateTime FNotBefore;

        protected internal DateTime FNotAfter;
        protected internal override void Clear() 
        {
    		// MinValue and MaxValue mean that no bound is set on that side.
    		FNotBefore = DateTime.MinValue;
    		FNotAfter = DateTime.MaxValue;
	    }

        protected internal override byte[] GetOID() 
        {
	    	return (byte[])__Global.SB_CERT_OID_PRIVATE_KEY_USAGE_PERIOD;
	    }

        protected internal override void SetOID(byte[] Value) 
        {
	    }

        protected internal override void SetValue(byte[] Value) 
        {
	    	base.SetValue(Value);
	    	
	    	TElASN1ConstrainedTag Tag, ST;
	    	int TagSz;
	    
    Tag = new TElASN1ConstrainedTag();
    try
    {
		    if (Tag.LoadFromBuffer(Value))
		    {
		    	// The value must be one SEQUENCE. Both members are optional context-tagged
		    	// primitives: [0] (0x80) for the start and [1] (0x81) for the end, each holding
		    	// GeneralizedTime text.
		    	if ((Tag.Count == 1) && (Tag.GetField(0).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true)))
		    	{
		    		ST = (TElASN1ConstrainedTag)Tag.GetField(0);
		    		TagSz = 0;
		    		// TagSz advances only when [0] is present, so a sequence holding only [1] is
		    		// still found at index 0. For example, a value with just [1] sets NotAfter and
		    		// leaves NotBefore unchanged.
		    		if ((TagSz < ST.Count) && (ST.GetField(TagSz).CheckType(128, false)))
		    		{
		    			FNotBefore = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)ST.GetField(TagSz)).Content));
		    			TagSz++;
		    		}
		    		// An element in the wrong order or with another tag is ignored without an
		    		// error.
		    		if ((TagSz < ST.Count) && (ST.GetField(TagSz).CheckType(129, false)))
		    		{
		    			FNotAfter = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)ST.GetField(TagSz)).Content));
		    		}
		    	}
		    	else
		    	{
		    		RaiseInvalidExtensionError();
		    	}
		    }
		    else
		    {
		    	RaiseInvalidExtensionError();
		    }
	    }
	    finally
	    {
		    object ff = Tag;
		    SBUtils.__Global.FreeAndNil(ref ff);
		    Tag = ff as TElASN1ConstrainedTag;
	    }
	    							
	    }

	    public TElPrivateKeyUsagePeriodExtension()
	    {
		    
	    }

	    public DateTime NotBefore
	    {
	    	get { return FNotBefore; }
	    	set { FNotBefore = value; }
	    }
    
	    public DateTime NotAfter
	    {
	    	get { return FNotAfter; }
	    	set { FNotAfter = value; }
	    }   
    }
    
    /// <summary>
    /// Maps the Netscape certificate-type BIT STRING onto an integer bit set held in CertType.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeCertTypeExtension : TElCustomExtension
    {
        protected internal int FCertType;
	    protected internal override void Clear() 
	    {
	    	base.Clear();
	    	FCertType = 0;
	    }

	    protected internal override void SetValue(byte[] Value) 
	    {
	    	base.SetValue(Value);
    
	    	SBASN1Tree.TElASN1ConstrainedTag Tag;
		    Byte Flags;
	    	
    Tag = new SBASN1Tree.TElASN1ConstrainedTag();
    try
    {
		    if (Tag.LoadFromBuffer(Value))
		    {
		    	// As with key usage, Content[0] is the unused-bits count, so the flags are in
		    	// Content[1]. A missing byte is treated as 0.
		    	if ((Tag.Count == 1) && (Tag.GetField(0).CheckType(3, false)))
		    	{
		    		byte[] Content = ((TElASN1SimpleTag)Tag.GetField(0)).Content;
		    		if (((Content != null) ? Content.Length : 0) > 1)
		    			Flags = ((TElASN1SimpleTag)Tag.GetField(0)).Content[1];
		    		else
		    			Flags = 0;
		    			
		    		// Bits are packed downward: 0x80→1, 0x40→2, 0x20→4, 0x10→8, 0x04→16, 0x02→32,
		    		// 0x01→64. Input bit 0x08 is not mapped. For example, Flags 0xA0 yields 1|4 =
		    		// 5. The results are OR-ed into the current CertType, so bits already set
		    		// remain.
		    		if ((Flags & (Byte)(128)) == (Byte)(128))
		    			CertType = CertType | 1;
		    		if ((Flags & (Byte)(64)) == (Byte)(64))
		    			CertType = CertType | 2;
		    		if ((Flags & (Byte)(32)) == (Byte)(32))
		    			CertType = CertType | 4;
		    		if ((Flags & (Byte)(16)) == (Byte)(16))
		    			CertType = CertType | 8;
		    		if ((Flags & (Byte)(4)) == (Byte)(4))
		    			CertType = CertType | 16;
		    		if ((Flags & (Byte)(2)) == (Byte)(2))
		    			CertType = CertType | 32;
		    		if ((Flags & (Byte)(1)) == (Byte)(1))
		    			CertType = CertType | 64;
		    	}
		    	else
		    	{
		    		RaiseInvalidExtensionError();
		    	}
		    }
		    else
		    {
		    	RaiseInvalidExtensionError();
		    }
	    }
	    finally
	    {
		    object ff = Tag;
		    SBUtils.__Global.FreeAndNil(ref ff);
		    Tag = ff as SBASN1Tree.TElASN1ConstrainedTag;
	    }	    
	    }
	    
	    public TElNetscapeCertTypeExtension()
	    {
		    
	    }

	    public int CertType
	    {
	    	get { return FCertType; }
	    	set { FCertType = value; }
	    }
    }
    
    /// <summary>
    /// Reads one text value shared by the Netscape string extensions and TElCommonName. Subclasses
    /// differ only in the OID that GetOID reports.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeString : TElCustomExtension
    {    
        protected internal string FContent;
	    protected internal override void Clear() 
	    {
	    	base.Clear();
	    	SBUtils.__Global.SetLength(ref FContent, 0);	    	
	    }

	    protected internal override void SetValue(byte[] Value) 
	    {
	    	// Unlike the other SetValue overrides here, this one does not call base.SetValue.
	    	SBASN1Tree.TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
    try
    {
		    if (Tag.LoadFromBuffer(Value))
		    {
		    	// Only a single primitive PrintableString (19), IA5String (22) or VisibleString
		    	// (26) is copied. Any other shape leaves Content unchanged and raises no error.
		    	if ((Tag.Count == 1) && (!Tag.GetField(0).IsConstrained) && 
		    	(
		    	   	(Tag.GetField(0).TagId == 19) ||
		    	  	(Tag.GetField(0).TagId == 22) ||
		    	  	(Tag.GetField(0).TagId == 26)
		    	)) 
		    		FContent = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)Tag.GetField(0)).Content);		    		
		    }
		    else
		    {
		    	// Only a buffer that fails to load is reported as invalid.
		    	RaiseInvalidExtensionError();
		    }
	    }
	    finally
	    {
		    object ff = Tag;
		    SBUtils.__Global.FreeAndNil(ref ff);
		    Tag = ff as SBASN1Tree.TElASN1ConstrainedTag;
	    }
	    	    					
	    }

	    /// <summary>
	    /// Picks the OID by testing the runtime type in turn. A plain TElNetscapeString, or any
	    /// type not listed, gets the empty buffer.
	    /// </summary>
	    protected internal override byte[] GetOID() 
	    {
		    if (this is TElNetscapeBaseURL)
		    	
				return (byte[])__Global.SB_CERT_OID_NETSCAPE_BASE_URL;
		    	
			else if (this is TElNetscapeRevokeURL)
				
				return (byte[])__Global.SB_CERT_OID_NETSCAPE_REVOKE_URL;
				
			else if (this is TElNetscapeCARevokeURL)
		    
				return (byte[])__Global.SB_CERT_OID_NETSCAPE_CA_REVOKE_URL;
				
			else if (this is TElNetscapeRenewalURL)
				
				return (byte[])__Global.SB_CERT_OID_NETSCAPE_RENEWAL_URL;
				
			else if (this is TElNetscapeCAPolicy)
				
				return (byte[])__Global.SB_CERT_OID_NETSCAPE_CA_POLICY;
				
			else if (this is TElNetscapeServerName)
				
				return (byte[])__Global.SB_CERT_OID_NETSCAPE_SERVER_NAME;
				
			else if (this is TElNetscapeComment)
				
				return (byte[])__Global.SB_CERT_OID_NETSCAPE_COMMENT;
			
			else if (this is TElCommonName)
				
				return (byte[])SBUtils.__Global.SB_CERT_OID_COMMON_NAME;
				
			else
		    	return SBUtils.__Global.EmptyBuffer;	    
	    }
	    
	    public TElNetscapeString()
	    {
	    	
	    }

	    public string Content
	    {
	    	get { return FContent; }
	    	set { FContent = value; }
	    }
    }
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeBaseURL : TElNetscapeString
    {
	    public TElNetscapeBaseURL()
	    {
		    
	    }
    }
                
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeRevokeURL : TElNetscapeString
    {
    	public TElNetscapeRevokeURL()
    	{
	
    	}
    }
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeCARevokeURL : TElNetscapeString
    {
	    public TElNetscapeCARevokeURL()
	    {
	   	
	    }
    }
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeRenewalURL : TElNetscapeString
    {
	    public TElNetscapeRenewalURL()
	    {
		    
	    }
    }
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeCAPolicy : TElNetscapeString
    {
	    public TElNetscapeCAPolicy()
	    {
		    
	    }
    }
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeServerName : TElNetscapeString
    {
	    public TElNetscapeServerName()
	    {
		    
	    }
    }
		    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElNetscapeComment : TElNetscapeString
    {
		public TElNetscapeComment()
		{
		    
		}
	}

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCommonName : TElNetscapeString
    {
    	public TElCommonName()
    	{
	    	
    	}
    }
    
    
    /// <summary>
    /// Holds the fields of a certificate-policy user notice: organization, a list of notice
    /// numbers, and explicit text.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElUserNotice
    {
        protected internal string FOrganization;

        protected internal int[] FNoticeNumbers;

        protected internal string FExplicitText;
        protected internal int GetNoticeNumbersCount() 
        {
    		// A null array counts as zero numbers.
    		int[] Numbers = FNoticeNumbers;
    		int Count;
    	    if (Numbers != null)
    	      	Count = Numbers.Length;
    	    else
    	      	Count = 0;
    	    return Count;
	    }

        protected internal void SetNoticeNumbersCount(int Value) 
        {
    		// The size is set through SetLength, which is also how ParseUserNotice grows the array
    		// one entry at a time.
    		SBUtils.__Global.SetLength(ref FNoticeNumbers, Value);
	    }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetNoticeNumbers(int Index) 
        {
    		int[] Numbers = FNoticeNumbers;
    		int Count;
    	    if (Numbers != null)
    	      	Count = Numbers.Length;
    	    else
    	      	Count = 0;
    	    // Only the upper bound is checked here. A negative index reaches the array access,
    	    // which throws the runtime's index exception instead of EElCertificateError.
    	    if (Index >= Count)
	    		throw new EElCertificateError("List index out of bounds");
		    return FNoticeNumbers[Index];
		}
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetNoticeNumbers(int Index, int Value) 
        {
    		int[] Numbers = FNoticeNumbers;
    		int Count;
    	    if (Numbers != null)
    	      	Count = Numbers.Length;
    	    else
    	      	Count = 0;
    	    if (Index >= Count)
	    		throw new EElCertificateError("List index out of bounds");
		    FNoticeNumbers[Index] = Value;
		}
	    
		public TElUserNotice()
		{
		    
		}
		
	    public string Organization
	    {
	    	get { return FOrganization; }
	    	set { FOrganization = value; }
	    }
    
	    /// <summary>
	    /// Exposes the notice numbers as an indexer named NoticeNumbers, with the same bounds rules
	    /// as Get/SetNoticeNumbers.
	    /// </summary>
	    [IndexerName("NoticeNumbers")]
	    public int this[int Index]
	    {
	    	get { return GetNoticeNumbers(Index); }
	    	set { SetNoticeNumbers(Index, value); }
	    }

	    public int NoticeNumbersCount
	    {
	    	get {  return GetNoticeNumbersCount();}
	    	set {SetNoticeNumbersCount(value);}
	    }

	    public string ExplicitText
	    {
	    	get { return FExplicitText; }
	    	set { FExplicitText = value; }
	    }
    }
    
	/// <summary>
	/// Holds one policy: its OID content bytes, an optional CPS URI, and a user notice that this
	/// object owns.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSinglePolicyInformation : TSBDisposableBase
	{	
		protected internal byte[] FPolicyIdentifier;

		protected internal string FCPSURI;

		/// <summary>
		/// Created in the constructor and freed when disposing, so it is never null during the
		/// object's normal lifetime.
		/// </summary>
		protected internal TElUserNotice FUserNotice;
		protected override void Dispose(bool Disposing) 
		{
			if (!em)
			{
			    try
			    {
			    	if (Disposing)
			    	{
						object ff = FUserNotice;
			    		SBUtils.__Global.FreeAndNil(ref ff);
			    		FUserNotice = ff as TElUserNotice;
			    	}
			    }
			   	finally
			   	{
			   		base.Dispose(Disposing);
			   	}
			}
			
		}
		
		public TElSinglePolicyInformation()
		{
			FUserNotice = new TElUserNotice();
		}
		
	    public byte[] PolicyIdentifier
	    {
	    	get { return FPolicyIdentifier; }
	    	set { FPolicyIdentifier = value; }
	    }
    
	    public string CPSURI
	    {
	    	get { return FCPSURI; }
	    	set { FCPSURI = value; }
	    }
    
	    /// <summary>
	    /// Read-only, so callers fill in the owned notice instead of replacing it.
	    /// </summary>
	    public TElUserNotice UserNotice
	    {
	    	get { return FUserNotice; }
	    }
	}
	
	/// <summary>
	/// Holds a list of TElSinglePolicyInformation decoded from the certificate policies extension.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCertificatePoliciesExtension : TElCustomExtension
	{
    
		/// <summary>
		/// Contains only TElSinglePolicyInformation objects, as added by SetValue and SetCount.
		/// </summary>
		protected internal ArrayList FList;
		
		protected internal void ClearList() 
		{
		    FList.Clear();
		}
		
		protected internal override void Clear() 
		{
		    ClearList();
		}
		
		protected internal override byte[] GetOID() 
		{
	    	return (byte[])__Global.SB_CERT_OID_CERTIFICATE_POLICIES;
	    }
	    
		protected internal override void SetOID(byte[] Value) 
		{
		}
		
		/// <summary>
		/// Expects SEQUENCE OF SEQUENCE { OID, optional SEQUENCE OF qualifiers }. Entries are
		/// appended to FList, which is not cleared here.
		/// </summary>
		protected internal override void SetValue(byte[] Value) 
		{
		    base.SetValue(Value);
    
    TElASN1ConstrainedTag Tag, PTag, QTag, RTag;
    int I, J, K, Idx, QIdx;
    byte[] TempB;
    
    Tag = new TElASN1ConstrainedTag();
    try
    {
	    if (Tag.LoadFromBuffer(Value))
	    {
	    	if ((Tag.Count == 1) && (Tag.GetField(0).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true)))
	    	{
	    		PTag = (TElASN1ConstrainedTag)Tag.GetField(0);
	    		// A policy entry that is not a SEQUENCE raises the invalid-extension error.
	    		for (I = 0; I <= PTag.Count - 1; I++)
	    		{
	    			if (PTag.GetField(I).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
	    			{
	    				QTag = (TElASN1ConstrainedTag)PTag.GetField(I);
	    				Idx = 0;
	    				// An entry without a leading OID is skipped silently, and no list item is
	    				// created for it.
	    				if ((Idx < QTag.Count) && (QTag.GetField(Idx).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_OBJECT, false)))
	    				{
	    					TempB = ((TElASN1SimpleTag)QTag.GetField(Idx)).Content;
							Idx++;
	    				}
	    				else 
	    					continue;
	    					
    					// J keeps the index of the new item so that qualifiers found below are
    					// stored on it.
    					J = FList.Add(new TElSinglePolicyInformation());
						((TElSinglePolicyInformation)FList[J]).PolicyIdentifier = TempB;
							
	    				if ((Idx < QTag.Count) && (QTag.GetField(Idx).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true)))
	    				{
	    					// QIdx keeps the position of the qualifiers sequence because Idx is
	    					// reset to 0 for each qualifier.
	    					QIdx = Idx;
	    					for (K = 0; K <= ((TElASN1ConstrainedTag)QTag.GetField(QIdx)).Count - 1; K++)
	    					{
	    						if (((TElASN1ConstrainedTag)QTag.GetField(QIdx)).GetField(K).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
	    						{
	    							RTag  = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)QTag.GetField(QIdx)).GetField(K);
	    							Idx = 0;
	    							if ((Idx < RTag.Count) && (RTag.GetField(Idx).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_OBJECT, false)))
	    							{
	    								TempB = ((TElASN1SimpleTag)RTag.GetField(Idx)).Content;
	    								Idx++;
	    							}
	    							else 
	    								continue;
	    							// A qualifier with an OID but no value, or a qualifier that is
	    							// not a SEQUENCE, is ignored.
	    							if (Idx < RTag.Count)
	    							{
		    							// A CPS qualifier needs an IA5String and a user-notice
		    							// qualifier needs a SEQUENCE, and any other combination is
		    							// ignored. A later CPS qualifier overwrites an earlier
		    							// one.
		    							if (
		    							(
		    								SBUtils.__Global.CompareContent(TempB, SBConstants.__Global.SB_OID_QT_CPS)) && 
		    									(RTag.GetField(Idx).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_IA5STRING, false)
		    								)) 
		    								((TElSinglePolicyInformation)FList[J]).FCPSURI = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)RTag.GetField(Idx)).Content); 
		    							else if ((SBUtils.__Global.CompareContent(TempB, SBConstants.__Global.SB_OID_QT_UNOTICE)) && (RTag.GetField(Idx).CheckType((byte)(SBASN1Tree.__Global.SB_ASN1_SEQUENCE), true))) 
											ParseUserNotice((TElASN1ConstrainedTag)RTag.GetField(Idx), ((TElSinglePolicyInformation)FList[J]).FUserNotice);
								    }
	    						}
	    					}
	    				}
	    			}
	    			else
	    			{
	    				RaiseInvalidExtensionError();
	    			}
	    		}
	    	}
	    	else
	    	{
	    		RaiseInvalidExtensionError();
	    	}
	    }
	    else
	    {
	    	RaiseInvalidExtensionError();
	    }
	    }
	    finally
	    {
	    	object ff = Tag;
	    	SBUtils.__Global.FreeAndNil(ref ff);
	    	Tag = ff as TElASN1ConstrainedTag;
	    }
	    
		}
		
		protected internal int GetCount() 
		{
		    return FList.Count;
		}
		
		/// <summary>
		/// Truncates or pads the list. For example, from 3 items, setting 1 removes items 1 and 2,
		/// and setting 5 appends two new empty items.
		/// </summary>
		protected internal void SetCount(int Value) 
		{
		    if (Value < FList.Count)
		      	FList.RemoveRange(Value, FList.Count - Value);
		    else
		    {
		      	while (FList.Count < Value)
		        	FList.Add(new TElSinglePolicyInformation());
		    }
		}

		/// <summary>
		/// Empties the list and frees it only when disposing; the base class is disposed in every
		/// case.
		/// </summary>
		protected override void Dispose(bool Disposing) 
		{
			if (!em)
			{
			    try
			    {
			    	if (Disposing)
			    	{
			    		ClearList();
						object ff = FList;
			    		SBUtils.__Global.FreeAndNil(ref ff);
			    		FList = ff as ArrayList;
			    	}
			    }
			   	finally
			   	{
			   		base.Dispose(Disposing);
			   	}
			}
			
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElSinglePolicyInformation GetPolicyInformation(int Index) 
		{
			// Index range checks come from ArrayList. The "as" cast returns null for an element of
			// another type.
			return FList[Index] as TElSinglePolicyInformation;
		}
		
		public TElCertificatePoliciesExtension()
		{
			FList = new ArrayList();
		}
		
		
		/// <summary>
		/// Removes the item from the list without disposing it.
		/// </summary>
		public void Remove(int Index) 
		{
			FList.RemoveAt(Index);
		}
		
		[IndexerName("PolicyInformation")]
	    public TElSinglePolicyInformation this[int Index]
		{
	    	get { return GetPolicyInformation(Index); }
		}

	    public int Count
	    {
			get { return GetCount();}
			set { SetCount(value);}
	    }
	    
		/// <summary>
		/// Reads UserNotice ::= SEQUENCE { noticeRef SEQUENCE OPTIONAL, explicitText OPTIONAL }
		/// into Notice.
		/// </summary>
		private void ParseUserNotice(TElASN1ConstrainedTag Tag, TElUserNotice Notice) 
		{
		    int I;
		    TElASN1ConstrainedTag ST;
		    int TC;
		    int NC;
		    byte T;
		    
		    I = 0;
		    
		    if ((I < Tag.Count) && (Tag.GetField(I).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true)))
		    {
		    	ST = (TElASN1ConstrainedTag)Tag.GetField(I);
		    
		    	I++;
		    	
				// The notice reference must hold exactly two elements: an organization string and
				// a SEQUENCE of numbers.
				if (ST.Count == 2)
				{
					T = ST.GetField(0).TagId;

					if (
						(
							(T == 12) || 
							(T == 22) || 
							(T == 26)
						) && (
							!ST.GetField(0).IsConstrained) && 
								(ST.GetField(1).CheckType((byte)(SBASN1Tree.__Global.SB_ASN1_SEQUENCE), true)
						)
					)
		    		{		  
	    				// An organization in UTF8String (12), IA5String (22) or VisibleString (26)
	    				// is decoded through UTF8ToStr.
	    				Notice.FOrganization = SBUtils.__Global.UTF8ToStr(((TElASN1SimpleTag)ST.GetField(0)).Content);
		    	
		    			// INTEGER elements are appended one at a time after any existing numbers.
		    			// Other elements are skipped.
		    			for (TC = 0; TC <= ((TElASN1ConstrainedTag)ST.GetField(1)).Count - 1; TC++)
		    			{
		        			if (((TElASN1ConstrainedTag)ST.GetField(1)).GetField(TC).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
		        			{
								NC = Notice.NoticeNumbersCount;
								SBUtils.__Global.SetLength(ref Notice.FNoticeNumbers, NC + 1);
		            			Notice.FNoticeNumbers[NC] = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)((TElASN1ConstrainedTag)ST.GetField(1)).GetField(TC));
		       	 			}
		    			}
					}
				}
		    }
				
		    // Explicit text in UTF8String (12) or VisibleString (26) is decoded as UTF-8.
		    if ((I < Tag.Count) && 
		    	(
		    		(
		    			Tag.GetField(I).TagId == 12)  || 
		    			(Tag.GetField(I).TagId == 26
		    		)
		    	) && 
		    	(!Tag.GetField(I).IsConstrained)
		    	)
		    		Notice.FExplicitText = SBUtils.__Global.UTF8ToStr(((TElASN1SimpleTag)Tag.GetField(I)).Content);  	
		    		
		    // BMPString (30) holds big-endian UTF-16, so its byte order is swapped before
		    // wide-string conversion. Only one of these two checks can match a given element.
		    if ((I < Tag.Count) && 
		    	(Tag.GetField(I).TagId == 30) && 
		    	(!Tag.GetField(I).IsConstrained)
		    	)
		    		Notice.FExplicitText = SBUtils.__Global.WideStrToStr(SBUtils.__Global.BigEndianToLittleEndianUnicode(((TElASN1SimpleTag)Tag.GetField(I)).Content));
	    	
		}
	
	}
    
    /// <summary>
    /// Pairs an issuer-domain policy OID with the subject-domain policy OID it maps to, both as raw
    /// content bytes.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPolicyMapping
    {
        protected internal byte[] FIssuerDomainPolicy;

        protected internal byte[] FSubjectDomainPolicy;
	    
		public TElPolicyMapping()
		{
		    
		}
		
		
	    public byte[] IssuerDomainPolicy
	    {
	    	get { return FIssuerDomainPolicy; }
	    	set { FIssuerDomainPolicy = value; }
	    }
    
	    public byte[] SubjectDomainPolicy
	    {
	    	get { return FSubjectDomainPolicy; }
	    	set { FSubjectDomainPolicy = value; }
	    }
 
    }

    /// <summary>
    /// Holds a list of TElPolicyMapping decoded from the policy mappings extension.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElPolicyMappingsExtension : TElCustomExtension
    {
        protected internal ArrayList FList;
		
		protected internal void ClearList() 
		{
		    FList.Clear();
		}
		
		protected internal override void Clear() 
		{
		    ClearList();
		}

    	protected internal int GetCount() 
    	{
		    return FList.Count;
		}

        protected internal void SetCount(int Value) 
        {
		    if (Value < FList.Count)
		      	FList.RemoveRange(Value, FList.Count - Value);
		    else
		    {
		      	while (FList.Count < Value)
		        	FList.Add(new TElPolicyMapping());
		    }
		}
		
		protected internal override byte[] GetOID() 
		{
	    	return (byte[])__Global.SB_CERT_OID_POLICY_MAPPINGS;
	    }	    
	    
		protected internal override void SetOID(byte[] Value) 
		{
		}

	    /// <summary>
	    /// Expects SEQUENCE OF SEQUENCE { OID, OID }. Mappings are appended to the existing list.
	    /// </summary>
	    protected internal override void SetValue(byte[] Value) 
	    {
	    	base.SetValue(Value);
	    	
	    	TElASN1ConstrainedTag Tag, ST;
	    
    Tag = new TElASN1ConstrainedTag();
    try
    {
		    if (Tag.LoadFromBuffer(Value))
		    {
		    	if ((Tag.Count == 1) && (Tag.GetField(0).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true)))
		    	{
		    		for (int I = 0; I <= ((TElASN1ConstrainedTag)Tag.GetField(0)).Count - 1; I++)
		    		{
		    			// Unlike certificate policies, any malformed entry here raises the
		    			// invalid-extension error: a non-SEQUENCE, a wrong element count, or a
		    			// non-OID member.
		    			if (((TElASN1ConstrainedTag)Tag.GetField(0)).GetField(I).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
		    			{
		    				ST = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag.GetField(0)).GetField(I);
		    				if ((ST.Count == 2) && (ST.GetField(0).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_OBJECT, false)) && (ST.GetField(1).CheckType((byte)SBASN1Tree.__Global.SB_ASN1_OBJECT, false)))
		    				{
		    					// The Count setter appends one empty mapping, which is then
		    					// filled. For example, with 2 mappings, TempInd is 2, Count
		    					// becomes 3, and this[2] gets the two OIDs.
		    					int TempInd;
		    					TempInd = Count;
		    					Count = TempInd + 1;
		    					this[TempInd].IssuerDomainPolicy = ((TElASN1SimpleTag)ST.GetField(0)).Content;
		    					this[TempInd].SubjectDomainPolicy = ((TElASN1SimpleTag)ST.GetField(1)).Content;
		    				}
		    				else
		    				{
		    					RaiseInvalidExtensionError();
		    				}
		    			}
		    			else
		    			{
		    				RaiseInvalidExtensionError();
		    			}
		    		}
		    	}
		    	else
		    	{
		    		RaiseInvalidExtensionError();
		    	}
		    }
		    else
		    {
		    	RaiseInvalidExtensionError();
		    }
	    }
	    finally
	    {
		    object ff = Tag;
		    SBUtils.__Global.FreeAndNil(ref ff);
		    Tag = ff as TElASN1ConstrainedTag;
	    }
	    
	    }

		/// <summary>
		/// Disposal follows the same order as in the certificate policies extension: clear, free
		/// the list, then dispose the base class.
		/// </summary>
		protected override void Dispose(bool Disposing) 
		{
			if (!em)
			{
			    try
			    {
			    	if (Disposing)
			    	{
			    		ClearList();
						object ff = FList;
			    		SBUtils.__Global.FreeAndNil(ref ff);
			    		FList = ff as ArrayList;
			    	}
			    }
			   	finally
			   	{
			   		base.Dispose(Disposing);
			   	}
			}
			
		}
		
		public TElPolicyMappingsExtension()
		{
			FList = new ArrayList();
		}
		
		/// <summary>
		/// As with GetPolicyInformation, ArrayList checks the index and the "as" cast returns null
		/// for a foreign element.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElPolicyMapping GetPolicies(int Index) 
		{
			return FList[Index] as TElPolicyMapping;
		}
		
		
		public void Remove(int Index) 
		{
	    	FList.RemoveAt(Index);
		}
		
        public int Count
        {
        	get { return GetCount(); }
        	set { SetCount(value); }
        }

	    [IndexerName("Policies")]
	    public TElPolicyMapping this[int Index]
	    {
	    	get { return GetPolicies(Index); }
	    }
	    
    }

	
	
}
