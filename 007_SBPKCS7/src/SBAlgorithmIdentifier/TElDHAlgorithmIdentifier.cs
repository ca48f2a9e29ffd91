/*
 * Holds DH domain parameters P, G and Q as byte arrays and converts them to and from the
 * parameters element of an algorithm identifier. LoadParameters requires the tag to have exactly
 * two children and reads the second as a SEQUENCE of INTEGERs in the order P, G, Q. SaveParameters
 * writes the same order, which differs from the P, Q, G order used by the DSA class.
 */
using System;
using System.Runtime.InteropServices;
using SBASN1Tree;

namespace SBAlgorithmIdentifier
{
	//* TElDHAlgorithmIdentifier 
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElDHAlgorithmIdentifier : TElAlgorithmIdentifier
    {

        /// <summary>
        /// P comes from the first INTEGER of the parameters SEQUENCE.
        /// </summary>
        internal byte[] FP;
        
        /// <summary>
        /// Q comes from the third INTEGER, after G.
        /// </summary>
        internal byte[] FQ;
        
        /// <summary>
        /// G comes from the second INTEGER.
        /// </summary>
        internal byte[] FG;
        
        /// <summary>
        /// Tag must hold exactly the OID and a SEQUENCE. The SEQUENCE needs at least three INTEGER
        /// elements; any elements after the third are not read.
        /// </summary>
        internal override void LoadParameters(TElASN1ConstrainedTag Tag)
        {
            if (Tag.Count == 2)
            {
                if (!Tag.GetField(1).CheckType(48, true))
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                SBASN1Tree.TElASN1ConstrainedTag a = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                if ((a.Count < 3) || (!a.GetField(0).CheckType(2, false)) ||
                    (!a.GetField(1).CheckType(2, false)) || 
                    (!a.GetField(2).CheckType(2, false)))
                	throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                FP = __Global.ReadASN1TagData(a.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                FG = __Global.ReadASN1TagData(a.GetField(1) as SBASN1Tree.TElASN1SimpleTag);
                FQ = __Global.ReadASN1TagData(a.GetField(2) as SBASN1Tree.TElASN1SimpleTag);
            } 
			else
                throw new SBAlgorithmIdentifier.EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
        }
        
        /// <summary>
        /// Always appends a SEQUENCE of three INTEGERs, even when P, G or Q is empty; this class
        /// has no NULL form.
        /// </summary>
        internal override void SaveParameters(TElASN1ConstrainedTag Tag)
        {
            Tag.AddField(true);
            // The new SEQUENCE is fetched at index 1, so Tag must hold exactly one child
            // beforehand.
            SBASN1Tree.TElASN1ConstrainedTag a = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
            a.TagId = 48;
            a.AddField(false);
            a.GetField(0).TagId = 2;
            a.AddField(false);
            a.GetField(1).TagId = 2;
            a.AddField(false);
            a.GetField(2).TagId = 2;
            // The write order P, G, Q mirrors the order LoadParameters reads them in.
            __Global.WriteASN1TagData(a.GetField(0) as SBASN1Tree.TElASN1SimpleTag, FP);
            __Global.WriteASN1TagData(a.GetField(1) as SBASN1Tree.TElASN1SimpleTag, FG);
            __Global.WriteASN1TagData(a.GetField(2) as SBASN1Tree.TElASN1SimpleTag, FQ);
        }
        
        /// <summary>
        /// Only the DH OID selects this class.
        /// </summary>
        internal override bool CheckAlgorithmOID(byte[] OID)
        {
            
			return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DH);
        }
        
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
        /// Starts with the DH OID, algorithm code 6 and P, Q and G sized to zero length.
        /// </summary>
        public TElDHAlgorithmIdentifier() : 
                base()
        {
            FAlgorithmOID = SBConstants.__Global.SB_OID_DH;
            FAlgorithm = 6;
            SBUtils.__Global.SetLength(ref FP, 0);
            SBUtils.__Global.SetLength(ref FQ, 0);
            SBUtils.__Global.SetLength(ref FG, 0);
        }
        
        /// <summary>
        /// Only another DH identifier is accepted as the source, and P, Q and G are taken from it
        /// through CloneArray. Any other source throws after base.Assign has run.
        /// </summary>
        public override void Assign(TElAlgorithmIdentifier Source)
        {
            base.Assign(Source);
            if (Source is TElDHAlgorithmIdentifier)
            {
                FP = SBUtils.__Global.CloneArray((Source as TElDHAlgorithmIdentifier).FP);
                FQ = SBUtils.__Global.CloneArray((Source as TElDHAlgorithmIdentifier).FQ);
                FG = SBUtils.__Global.CloneArray((Source as TElDHAlgorithmIdentifier).FG);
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
