/*
 * Converts RSA-PSS and RSA-OAEP algorithm identifiers between field values and an ASN.1 tree.
 * LoadParameters reads the element after the OID into hash, mask-generation, and salt/trailer or
 * label settings, and SaveParameters writes them back. Each class has a fixed set of default
 * codes. LoadParameters restores them before reading, and SaveParameters writes a plain ASN.1 NULL
 * when every setting still matches them. Otherwise the parameters are a SEQUENCE of explicit
 * context tags ([0], [1] and so on) that must appear in ascending order. Assign can seed either
 * class from a plain RSA identifier, which resets the defaults.
 */
using System;
using SBASN1Tree;

namespace SBAlgorithmIdentifier
{

	//* TElRSAPSSAlgorithmIdentifier 
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElRSAPSSAlgorithmIdentifier : TElAlgorithmIdentifier
    {

        /// <summary>
        /// Hash algorithm code reported by GetSignatureHashAlgorithm; 28929 is the default, so
        /// SaveParameters writes a [0] field only for other values.
        /// </summary>
        internal int FHashAlgorithm;
        
        /// <summary>
        /// Salt size carried in the [2] INTEGER; it defaults to 20 and, unlike the other fields, is
        /// written whenever a SEQUENCE is produced, even at its default.
        /// </summary>
        internal int FSaltSize;
        
        /// <summary>
        /// Trailer value from the [3] field; LoadParameters rejects anything but 1, and
        /// SaveParameters writes [3] only when the value is not 1.
        /// </summary>
        internal int FTrailerField;
        
        /// <summary>
        /// Mask-generation function code; 513 is the only value SaveParameters accepts, and
        /// LoadParameters sets it to 513 and never changes it, because [1] must name the MGF1 OID.
        /// </summary>
        internal int FMGF;
        
        /// <summary>
        /// Hash code inside the [1] mask-generation parameters; default 28929, written only when
        /// different.
        /// </summary>
        internal int FMGFHashAlgorithm;
        
        /// <summary>
        /// Parses the parameters element, the second child of Tag; any shape other than NULL or a
        /// SEQUENCE of at most four single-child context tags in ascending order throws
        /// EElAlgorithmIdentifierError.
        /// </summary>
        internal override void LoadParameters(TElASN1ConstrainedTag Tag)
        {
            TElRSAPSSAlgorithmIdentifier u = this;
            // Defaults are restored first so values from an earlier load cannot survive when the
            // new encoding omits a field.
            FHashAlgorithm = 28929;
            FSaltSize = 20;
            FTrailerField = 1;
            FMGF = 513;
            FMGFHashAlgorithm = 28929;
            // An ASN.1 NULL (tag 5) means all defaults, so the freshly reset fields are the
            // result.
            if (Tag.GetField(1).CheckType(5, false))
                return;
            // Anything else must be a constructed SEQUENCE (tag 48).
            if (!Tag.GetField(1).CheckType(48, true))
                throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            SBASN1Tree.TElASN1ConstrainedTag a = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
            // At most four fields can exist, one for each of the context tags [0] to [3].
            if (a.Count > 4)
                throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            SBASN1Tree.TElASN1ConstrainedTag b;
            // c is the ordinal of the last field consumed (0 for none, 4 after [3]) and d the
            // index of the next child. Each branch requires c to be below its own ordinal, so tags
            // must ascend and none may repeat. Example: [1] followed by [0] leaves c at 2, and the
            // [0] check c > 0 throws. The loop stops once [3] has been read.
            int c = 0;
            int d = 0;
            while ((c < 4) && (d < a.Count))
            {
                // Each field must be a constructed context tag; a simple element throws here
                // before the cast.
                if (!a.GetField(d).IsConstrained)
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                b = a.GetField(d) as SBASN1Tree.TElASN1ConstrainedTag;
                d++;
                // An explicit context tag wraps exactly one inner element.
                if (b.Count != 1)
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                // [0] (0xA0) holds the hash AlgorithmIdentifier: an OID, optionally followed by
                // NULL.
                if (b.TagId == 160)
                {
                    if ((c > 0) || (!b.GetField(0).IsConstrained))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    b = b.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                    if ((b.Count > 2) || (b.Count < 1) || 
                        (!b.GetField(0).CheckType(6, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    if ((b.Count > 1) && (!b.GetField(1).CheckType(5, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    // The OID bytes are mapped to the internal hash code used everywhere else in
                    // this class.
                    FHashAlgorithm = (int) SBUtils.__Global.GetHashAlgorithmByOID((b.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                    c = 1;
                }
                else if (b.TagId == 161)
                {
                    // [1] holds the mask-generation AlgorithmIdentifier: a SEQUENCE of exactly the
                    // MGF1 OID and a nested hash AlgorithmIdentifier SEQUENCE.
                    if ((c > 1) || (!b.GetField(0).IsConstrained))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    b = b.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                    if ((b.Count != 2) || (!b.GetField(0).CheckType(6, false)) ||
                        (!b.GetField(1).CheckType(48, true)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    // A well-formed but different mask-generation OID is reported as unsupported
                    // rather than invalid.
                    if (!SBUtils.__Global.CompareContent((b.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, 
                        SBConstants.__Global.SB_OID_MGF1))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                    // The nested hash identifier has the same OID-plus-optional-NULL shape as [0].
                    b = b.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                    if ((b.Count > 2) || (b.Count < 1) || (!b.GetField(0).CheckType(6, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    if ((b.Count > 1) && (!b.GetField(1).CheckType(5, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    FMGFHashAlgorithm = (int) SBUtils.__Global.GetHashAlgorithmByOID((b.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                    c = 2;
                }
                else if (b.TagId == 162)
                {
                    // [2] holds the salt size as an INTEGER, stored through the SaltSize setter.
                    if ((c > 2) || (!b.GetField(0).CheckType(2, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    u.SaltSize = (int) SBASN1Tree.__Global.ASN1ReadInteger(b.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                    c = 3;
                }
                else if (b.TagId == 163)
                {
                    // [3] holds the trailer as an INTEGER; the value is stored first and then
                    // checked, so a rejected value is left in TrailerField when the error is
                    // thrown.
                    if ((c > 3) || (!b.GetField(0).CheckType(2, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    u.TrailerField = (int) SBASN1Tree.__Global.ASN1ReadInteger(b.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                    if (u.TrailerField != 1)
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                    c = 4;
                }
                else
                    throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
        }
        
        /// <summary>
        /// Appends the parameters element to Tag. Tag is expected to hold only the OID, so the new
        /// element lands at index 1. The method throws before adding anything if MGF is not 513.
        /// </summary>
        internal override void SaveParameters(TElASN1ConstrainedTag Tag)
        {
            TElRSAPSSAlgorithmIdentifier f = this;
            if (FMGF != 513)
            	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            // When every field is at its default, NULL is emitted instead of an empty SEQUENCE,
            // and this is what LoadParameters maps back to the defaults.
            if ((FHashAlgorithm == 28929) && 
                (FSaltSize == 20) && (FMGFHashAlgorithm == 28929) && 
                (FTrailerField == 1))
            {
                Tag.AddField(false);
                Tag.GetField(1).TagId = 5;
                return;
            }
            // Otherwise a SEQUENCE is built with the fields in ascending tag order, as
            // LoadParameters demands. Example: with only HashAlgorithm changed, the result is
            // SEQUENCE { [0] SEQUENCE { OID, NULL }, [2] INTEGER 20 }.
            Tag.AddField(true);
            Tag.GetField(1).TagId = 48;
            // From here on, Tag refers to the new SEQUENCE, and all fields are added to it.
            Tag = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
            SBASN1Tree.TElASN1ConstrainedTag a;
            SBASN1Tree.TElASN1SimpleTag b;
            if (FHashAlgorithm != 28929)
            {
                // AddField returns the index of the new child, so GetField(AddField(...)) fetches
                // the element just created.
                a = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 160;
                a = a.GetField(a.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 6;
                b.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
                // The hash identifier is written with an explicit NULL; LoadParameters accepts it
                // with or without one.
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 5;
            }
            if (FMGFHashAlgorithm != 28929)
            {
                // [1] nests the MGF1 OID together with its own hash AlgorithmIdentifier SEQUENCE.
                a = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 161;
                a = a.GetField(a.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 6;
                b.Content = SBConstants.__Global.SB_OID_MGF1;
                a = a.GetField(a.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 6;
                b.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FMGFHashAlgorithm);
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 5;
            }
            // [2] is always present in the SEQUENCE form, so any non-NULL encoding carries the
            // salt size explicitly.
            a = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
            a.TagId = 162;
            b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
            b.TagId = 2;
            SBASN1Tree.__Global.ASN1WriteInteger(b, f.SaltSize);
            if (FTrailerField != 1)
            {
                a = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 163;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 2;
                SBASN1Tree.__Global.ASN1WriteInteger(b, f.TrailerField);
            }
        }
        
        /// <summary>
        /// Only the RSA-PSS OID selects this class.
        /// </summary>
        internal override bool CheckAlgorithmOID(byte[] OID)
        {
            
			return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS);
        }
        
        internal override bool GetIsSignatureAlgorithm()
        {
            
			return true;
        }
        
        internal override bool GetIsPublicKeyAlgorithm()
        {
            
			return true;
        }
        
        internal override bool GetIsEncryptionAlgorithm()
        {
            
			return false;
        }
        
        /// <summary>
        /// Returns the [0] hash code, not the mask-generation hash.
        /// </summary>
        internal override int GetSignatureHashAlgorithm()
        {
            TElRSAPSSAlgorithmIdentifier a = this;
            return a.HashAlgorithm;
        }
        
        /// <summary>
        /// Starts with the same defaults that LoadParameters restores, plus the RSA-PSS OID and
        /// algorithm code 11.
        /// </summary>
        public TElRSAPSSAlgorithmIdentifier() : 
                base()
        {
            FHashAlgorithm = 28929;
            FSaltSize = 20;
            FTrailerField = 1;
            FMGF = 513;
            FMGFHashAlgorithm = 28929;
            FAlgorithm = 11;
            FAlgorithmOID = SBConstants.__Global.SB_OID_RSAPSS;
        }
        
        /// <summary>
        /// base.Assign runs first. A plain RSA identifier as the source resets all five PSS
        /// settings to their defaults, and a PSS source has them copied. Any other source type
        /// throws after the base copy has already run.
        /// </summary>
        public override void Assign(TElAlgorithmIdentifier Source)
        {
            base.Assign(Source);
            if (Source is TElRSAAlgorithmIdentifier)
            {
                FHashAlgorithm = 28929;
                FSaltSize = 20;
                FTrailerField = 1;
                FMGF = 513;
                FMGFHashAlgorithm = 28929;
            } 
			else if (Source is TElRSAPSSAlgorithmIdentifier)
            {
                FHashAlgorithm = (Source as TElRSAPSSAlgorithmIdentifier).FHashAlgorithm;
                FSaltSize = (Source as TElRSAPSSAlgorithmIdentifier).FSaltSize;
                FTrailerField = (Source as TElRSAPSSAlgorithmIdentifier).FTrailerField;
                FMGF = (Source as TElRSAPSSAlgorithmIdentifier).FMGF;
                FMGFHashAlgorithm = (Source as TElRSAPSSAlgorithmIdentifier).FMGFHashAlgorithm;
            } 
			else
                throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier");
        }
        
        public int HashAlgorithm
        {
            get {
                
					return FHashAlgorithm; }
            
            set {
                
					FHashAlgorithm = value; }
            
        }
        
        /// <summary>
        /// No range check is made here; the value goes as-is to ASN1WriteInteger when the
        /// parameters are saved.
        /// </summary>
        public int SaltSize
        {
            get {
                
					return FSaltSize; }
            
            set {
                
					FSaltSize = value; }
            
        }
        
        public int TrailerField
        {
            get {
                
					return FTrailerField; }
            
            set {
                
					FTrailerField = value; }
            
        }
        
        /// <summary>
        /// Any value other than 513 makes both SaveParameters methods of this kind throw.
        /// </summary>
        public int MGF
        {
            get {
                
					return FMGF; }
            
            set {
                
					FMGF = value; }
            
        }
        
        public int MGFHashAlgorithm
        {
            get {
                
					return FMGFHashAlgorithm; }
            
            set {
                
					FMGFHashAlgorithm = value; }
            
        }
    }
    
    
    //* TElRSAOAEPAlgorithmIdentifier 
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElRSAOAEPAlgorithmIdentifier : TElAlgorithmIdentifier
    {

        /// <summary>
        /// Hash code written as [0]; the default is 28929.
        /// </summary>
        internal int FHashAlgorithm;
        
        /// <summary>
        /// Mask-generation code; SaveParameters accepts only 513, and LoadParameters always leaves
        /// it at 513.
        /// </summary>
        internal int FMGF;
        
        /// <summary>
        /// Hash code inside the [1] MGF1 parameters; the default is 28929.
        /// </summary>
        internal int FMGFHashAlgorithm;
        
        /// <summary>
        /// Label carried in the [2] specified-source field. A null label and an empty label both
        /// count as no label and are saved as absent.
        /// </summary>
        internal string FStrLabel;
        
        /// <summary>
        /// Resets the hash, MGF hash, MGF and label to their defaults, then parses. NULL keeps the
        /// defaults; otherwise the element must be a SEQUENCE of at most three single-child context
        /// tags, [0] to [2], in ascending order.
        /// </summary>
        internal override void LoadParameters(TElASN1ConstrainedTag Tag)
        {
            FHashAlgorithm = 28929;
            FMGFHashAlgorithm = 28929;
            FMGF = 513;
            FStrLabel = "";
            if (Tag.GetField(1).CheckType(5, false))
                return;
            if (!Tag.GetField(1).CheckType(48, true))
            	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            SBASN1Tree.TElASN1ConstrainedTag a;
            SBASN1Tree.TElASN1ConstrainedTag b = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
            if (b.Count > 3)
            	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            // The ordering rule is the same as in the PSS parser: c is the ordinal of the last
            // field read, so a repeated or descending tag throws.
            int c = 0;
            int d = 0;
            while ((c < 3) && (d < b.Count))
            {
                // A simple child yields null from the cast and is rejected with the same error as
                // a wrong child count.
                a = b.GetField(d) as SBASN1Tree.TElASN1ConstrainedTag;
                d++;
                if ((a == null) || !a.IsConstrained || (a.Count != 1))
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                // [0] holds the hash AlgorithmIdentifier, an OID optionally followed by NULL.
                if (a.TagId == 160)
                {
                    if ((c > 0) || (!a.GetField(0).IsConstrained))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    a = a.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                    if ((a.Count > 2) || (a.Count < 1) || (!a.GetField(0).CheckType(6, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    if ((a.Count > 1) && (!a.GetField(1).CheckType(5, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    FHashAlgorithm = (int) SBUtils.__Global.GetHashAlgorithmByOID((a.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                    c = 1;
                }
                else if (a.TagId == 161)
                {
                    // [1] must be the MGF1 OID followed by a nested hash AlgorithmIdentifier;
                    // another OID is reported as unsupported.
                    if ((c > 1) || (!a.GetField(0).IsConstrained))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    a = a.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                    if ((a.Count != 2) || (!a.GetField(0).CheckType(6, false)) || 
                        (!a.GetField(1).CheckType(48, true)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    if (!SBUtils.__Global.CompareContent((a.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_MGF1))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                    a = a.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                    if ((a.Count > 2) || (a.Count < 1) || (!a.GetField(0).CheckType(6, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    if ((a.Count > 1) && (!a.GetField(1).CheckType(5, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    FMGFHashAlgorithm = (int) SBUtils.__Global.GetHashAlgorithmByOID((a.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                    c = 2;
                }
                else if (a.TagId == 162)
                {
                    // [2] must be a SEQUENCE of exactly two elements: the specified-source OID and
                    // an OCTET STRING (tag 4) label.
                    if ((c > 2) || (!a.GetField(0).CheckType(48, true)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    a = a.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                    if ((a.Count != 2) || (!a.GetField(0).CheckType(6, false)))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    if (!SBUtils.__Global.CompareContent((a.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, 
                        SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Unsupported algorithm parameters");
                    if (!a.GetField(1).CheckType(4, false))
                    	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    // StringOfBytes turns the label bytes into a string; SaveParameters reverses
                    // this with BytesOfString.
                    FStrLabel = SBUtils.__Global.StringOfBytes((a.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
                    c = 3;
                }
                else
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
        }
        
        /// <summary>
        /// Throws if MGF is not 513. Otherwise it appends NULL when the hash, MGF hash and label
        /// are all at their defaults, or else a SEQUENCE holding only the non-default fields;
        /// unlike PSS, no field is written unconditionally.
        /// </summary>
        internal override void SaveParameters(TElASN1ConstrainedTag Tag)
        {
            TElRSAOAEPAlgorithmIdentifier j = this;
            if (FMGF != 513)
            	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            if ((FHashAlgorithm == 28929) && (string.IsNullOrEmpty(FStrLabel)) && 
                (FMGFHashAlgorithm == 28929))
            {
                Tag.AddField(false);
                Tag.GetField(1).TagId = 5;
                return;
            }
            Tag.AddField(true);
            Tag.GetField(1).TagId = 48;
            // From here on, Tag refers to the new SEQUENCE.
            Tag = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
            SBASN1Tree.TElASN1ConstrainedTag a;
            SBASN1Tree.TElASN1SimpleTag b;
            if (FHashAlgorithm != 28929)
            {
                a = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 160;
                a = a.GetField(a.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 6;
                b.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 5;
            }
            if (FMGFHashAlgorithm != 28929)
            {
                a = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 161;
                a = a.GetField(a.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 6;
                b.Content = SBConstants.__Global.SB_OID_MGF1;
                a = a.GetField(a.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 6;
                b.Content = SBUtils.__Global.GetOIDByHashAlgorithm(FMGFHashAlgorithm);
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 5;
            }
            // A non-empty label is wrapped as [2] SEQUENCE { specified-source OID, OCTET STRING of
            // the label bytes }.
            if (!string.IsNullOrEmpty(j.StrLabel))
            {
                a = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 162;
                a = a.GetField(a.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 6;
                b.Content = SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED;
                b = a.GetField(a.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
                b.TagId = 4;
                b.Content = SBUtils.__Global.BytesOfString(j.StrLabel);
            }
        }
        
        internal override bool CheckAlgorithmOID(byte[] OID)
        {
            
			return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
        }
        
        /// <summary>
        /// OAEP reports itself as an encryption algorithm and a public-key algorithm, but not a
        /// signature algorithm.
        /// </summary>
        internal override bool GetIsSignatureAlgorithm()
        {
            
			return false;
        }
        
        internal override bool GetIsPublicKeyAlgorithm()
        {
            
			return true;
        }
        
        internal override bool GetIsEncryptionAlgorithm()
        {
            
			return true;
        }
        
        /// <summary>
        /// Defaults match those LoadParameters restores, with the RSA-OAEP OID and algorithm code
        /// 12.
        /// </summary>
        public TElRSAOAEPAlgorithmIdentifier() : 
                base()
        {
            FHashAlgorithm = 28929;
            FMGF = 513;
            FMGFHashAlgorithm = 28929;
            FStrLabel = "";
            FAlgorithmOID = SBConstants.__Global.SB_OID_RSAOAEP;
            FAlgorithm = 12;
        }
        
        /// <summary>
        /// After base.Assign, a plain RSA source resets the OAEP settings to their defaults, an
        /// OAEP source has its four fields copied, and any other type throws.
        /// </summary>
        public override void Assign(TElAlgorithmIdentifier Source)
        {
            base.Assign(Source);
            if (Source is TElRSAAlgorithmIdentifier)
            {
                FHashAlgorithm = 28929;
                FStrLabel = "";
                FMGF = 513;
                FMGFHashAlgorithm = 28929;
            } 
			else if (Source is TElRSAOAEPAlgorithmIdentifier)
            {
                FHashAlgorithm = (Source as TElRSAOAEPAlgorithmIdentifier).FHashAlgorithm;
                FStrLabel = (Source as TElRSAOAEPAlgorithmIdentifier).FStrLabel;
                FMGF = (Source as TElRSAOAEPAlgorithmIdentifier).FMGF;
                FMGFHashAlgorithm = (Source as TElRSAOAEPAlgorithmIdentifier).FMGFHashAlgorithm;
            } 
			else
                throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier");
        }
        
        public int HashAlgorithm
        {
            get {
					return FHashAlgorithm; }
            
            set {
					FHashAlgorithm = value; }
            
        }
        
        public int MGF
        {
            get {
					return FMGF; }
            
            set {
					FMGF = value; }
            
        }
        
        public int MGFHashAlgorithm
        {
            get {
					return FMGFHashAlgorithm; }
            
            set {
					FMGFHashAlgorithm = value; }
            
        }
        
        public string StrLabel
        {
            get {
					return FStrLabel; }
            
            set {
					FStrLabel = value; }
            
        }
    }
}
