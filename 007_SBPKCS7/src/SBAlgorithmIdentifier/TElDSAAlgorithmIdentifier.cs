/*
 * Holds DSA domain parameters P, Q and G and converts them to and from an algorithm identifier's
 * parameters element, where they form a SEQUENCE of three INTEGERs in that order. Parameters are
 * read and written only when Algorithm is 4, the code the constructor pairs with SB_OID_DSA. With
 * SB_OID_DSA_SHA1 or SB_OID_DSA_SHA1_ALT, any parameters element must be NULL.
 * GetIsPublicKeyAlgorithm and GetIsSignatureAlgorithm likewise split on Algorithm 4 versus 5.
 */
using System;
using System.Runtime.InteropServices;
using SBASN1Tree;

namespace SBAlgorithmIdentifier
{
	//* TElDSAAlgorithmIdentifier 
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElDSAAlgorithmIdentifier : TElAlgorithmIdentifier
    {

        /// <summary>
        /// P comes from the first INTEGER of the parameters SEQUENCE.
        /// </summary>
        internal byte[] FP;
        
        /// <summary>
        /// Q comes from the second INTEGER.
        /// </summary>
        internal byte[] FQ;
        
        /// <summary>
        /// G comes from the third INTEGER.
        /// </summary>
        internal byte[] FG;
        
        /// <summary>
        /// Runs two independent steps. First, the OID check may throw. Then the SEQUENCE is parsed,
        /// but only for Algorithm 4 with exactly two children. In every other case nothing is read,
        /// and P, Q and G keep their current values.
        /// </summary>
        internal override void LoadParameters(TElASN1ConstrainedTag Tag)
        {
            // With either SB_OID_DSA_SHA1 OID, a parameters element other than NULL (tag 5)
            // throws; an absent element is allowed.
            if (((SBUtils.__Global.CompareContent(SBConstants.__Global.SB_OID_DSA_SHA1, FAlgorithmOID) || 
                SBUtils.__Global.CompareContent(SBConstants.__Global.SB_OID_DSA_SHA1_ALT, FAlgorithmOID)) && (Tag.Count > 1)) && 
                (Tag.GetField(1).TagId != 5))
            	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            if ((Tag.Count == 2) && (FAlgorithm == 4))
            {
                if (!Tag.GetField(1).CheckType(48, true))
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                SBASN1Tree.TElASN1ConstrainedTag a = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                // Unlike the DH parser, exactly three INTEGERs are required here, no more and no
                // fewer.
                if ((a.Count != 3) || (!a.GetField(0).CheckType(2, false)) ||
                    (!a.GetField(1).CheckType(2, false)) || 
                    (!a.GetField(2).CheckType(2, false)))
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                FP = __Global.ReadASN1TagData(a.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                FQ = __Global.ReadASN1TagData(a.GetField(1) as SBASN1Tree.TElASN1SimpleTag);
                FG = __Global.ReadASN1TagData(a.GetField(2) as SBASN1Tree.TElASN1SimpleTag);
            }
        }
        
        /// <summary>
        /// Writes the SEQUENCE only when Algorithm is 4 and P, Q and G are all non-empty, with null
        /// counted as empty. Otherwise Tag gets no parameters element at all, not even NULL.
        /// </summary>
        internal override void SaveParameters(TElASN1ConstrainedTag Tag)
        {
            if ((FAlgorithm == 4) && 
                ((FP != null ? ((System.Array)FP).Length : 0) > 0) && ((FQ != null ? ((System.Array)FQ).Length : 0) > 0) && ((FG != null ? ((System.Array)FG).Length : 0) > 0))
            {
                // The new SEQUENCE is fetched at index 1, so Tag must hold only the OID
                // beforehand.
                Tag.AddField(true);
                SBASN1Tree.TElASN1ConstrainedTag a = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                a.TagId = 48;
                a.AddField(false);
                a.GetField(0).TagId = 2;
                a.AddField(false);
                a.GetField(1).TagId = 2;
                a.AddField(false);
                a.GetField(2).TagId = 2;
                __Global.WriteASN1TagData(a.GetField(0) as SBASN1Tree.TElASN1SimpleTag, FP);
                __Global.WriteASN1TagData(a.GetField(1) as SBASN1Tree.TElASN1SimpleTag, FQ);
                __Global.WriteASN1TagData(a.GetField(2) as SBASN1Tree.TElASN1SimpleTag, FG);
            }
        }
        
        /// <summary>
        /// Any of the four DSA OIDs selects this class.
        /// </summary>
        internal override bool CheckAlgorithmOID(byte[] OID)
        {
            
			return (((SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_ALT)) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1)) || 
				SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1_ALT));
        }
        
        /// <summary>
        /// Whether this counts as a signature algorithm depends only on the algorithm code, not on
        /// the OID or the parameters.
        /// </summary>
        internal override bool GetIsSignatureAlgorithm()
        {
            TElDSAAlgorithmIdentifier a = this;
            return a.Algorithm == 5;
        }
        
        internal override bool GetIsPublicKeyAlgorithm()
        {
            TElDSAAlgorithmIdentifier a = this;
            return a.Algorithm == 4;
        }
        
        internal override bool GetIsEncryptionAlgorithm()
        {
            
			return false;
        }
        
        /// <summary>
        /// Returns the fixed code 28929, whatever the OID or parameters.
        /// </summary>
        internal override int GetSignatureHashAlgorithm()
        {
            
			return 28929;
        }
        
        /// <summary>
        /// Defaults to SB_OID_DSA with code 4, the public-key form, and P, Q and G sized to zero
        /// length.
        /// </summary>
        public TElDSAAlgorithmIdentifier() : 
                base()
        {
            FAlgorithmOID = SBConstants.__Global.SB_OID_DSA;
            FAlgorithm = 4;
            SBUtils.__Global.SetLength(ref FP, 0);
            SBUtils.__Global.SetLength(ref FQ, 0);
            SBUtils.__Global.SetLength(ref FG, 0);
        }
        
        /// <summary>
        /// Only another DSA identifier is accepted as the source, and P, Q and G are taken from it
        /// through CloneArray. Any other source throws after base.Assign has run.
        /// </summary>
        public override void Assign(TElAlgorithmIdentifier Source)
        {
            base.Assign(Source);
            if (Source is TElDSAAlgorithmIdentifier)
            {
                FP = SBUtils.__Global.CloneArray((Source as TElDSAAlgorithmIdentifier).FP);
                FQ = SBUtils.__Global.CloneArray((Source as TElDSAAlgorithmIdentifier).FQ);
                FG = SBUtils.__Global.CloneArray((Source as TElDSAAlgorithmIdentifier).FG);
            } 
			else
                throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier");
        }
        
        public byte[] P
        {
            get {
					return FP; }
            
            set {
					FP = value; }
            
        }
        
        public byte[] Q
        {
            get {
					return FQ; }
            
            set {
					FQ = value; }
            
        }
        
        public byte[] G
        {
            get {
					return FG; }
            
            set {
					FG = value; }
            
        }
    }
}
