/*
 * Reads and writes the parameter part of two kinds of elliptic-curve algorithm identifier held as
 * ASN.1 trees: EC public keys and ECDSA signatures. For EC keys, LoadParameters accepts a curve in
 * one of three forms: a named-curve OID, an explicit parameter SEQUENCE, or NULL for an implicit
 * curve. It checks each ASN.1 node's tag and fills the F* fields, and SaveParameters rebuilds the
 * same shapes from those fields. For ECDSA, the algorithm OID and the hash code are kept in step
 * through SetAlgorithmOID and SetHashAlgorithm. Every parsing failure is raised as
 * EElAlgorithmIdentifierError, a subclass of EZalreNoError that can carry a numeric error code.
 */
using System;
using System.Runtime.InteropServices;


namespace SBAlgorithmIdentifier
{
    /// <summary>
    /// Holds an EC public-key algorithm identifier. The flags FImplicitCurve and FSpecifiedCurve,
    /// together with FCurve, decide which of the three parameter forms SaveParameters writes.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElECAlgorithmIdentifier : TElAlgorithmIdentifier
    {
        /// <summary>
        /// Version of an explicit curve. LoadParameters accepts only 1 to 3, and a version above 1
        /// requires a seed.
        /// </summary>
        internal int FVersion;

        /// <summary>
        /// Content of the named-curve OID. SaveParameters writes it only when the curve is not
        /// specified and this array is non-empty.
        /// </summary>
        internal byte[] FCurve;

        internal byte[] FFieldID;

        /// <summary>
        /// Field kind code. LoadParameters sets 24577 on the FP field-OID branch and 24578 on the
        /// F2M branch, and SaveParameters branches on exactly these two values.
        /// </summary>
        internal int FFieldType;

        internal byte[] FBasis;

        /// <summary>
        /// Degree read from the first INTEGER of the F2M field parameters.
        /// </summary>
        internal int FM;

        /// <summary>
        /// For a trinomial basis only FK1 is used and FK2 and FK3 stay 0. For a pentanomial basis,
        /// loading requires 0 &lt; FK1 &lt; FK2 &lt; FK3.
        /// </summary>
        internal int FK1;

        internal int FK2;

        internal int FK3;

        /// <summary>
        /// Hash algorithm code. The value 32767 tells SaveParameters to leave out the hash
        /// SEQUENCE.
        /// </summary>
        internal int FHashAlgorithm;

        internal bool FSpecifiedCurve;

        internal bool FCompressPoints;

        internal bool FHybridPoints;

        internal bool FImplicitCurve;

        internal byte[] FSeed;

        /// <summary>
        /// Field modulus stored without leading zero bytes. It is emptied for F2M fields.
        /// </summary>
        internal byte[] FP;

        /// <summary>
        /// Order stored without leading zero bytes. SaveParameters adds a sign byte back when one
        /// is needed.
        /// </summary>
        internal byte[] FN;

        /// <summary>
        /// Optional cofactor. It is written only when it is greater than 0.
        /// </summary>
        internal int FH;

        internal byte[] FA;

        internal byte[] FB;

        internal byte[] FX;

        internal byte[] FY;

        /// <summary>
        /// Raw content of the base-point OCTET STRING, kept exactly as it was read.
        /// </summary>
        internal byte[] FBase;

        /// <summary>
        /// Tag field 0 is taken to hold the algorithm OID and field 1 the parameters. The ASN.1
        /// tags used are 6 = OBJECT IDENTIFIER, 48 = SEQUENCE, 2 = INTEGER, 4 = OCTET STRING, 3 =
        /// BIT STRING and 5 = NULL.
        /// </summary>
        internal override void LoadParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            TElECAlgorithmIdentifier _this = this;
            if (Tag.Count < 2)
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

            // An OID parameter selects a named curve, and both curve flags are cleared so that
            // SaveParameters writes the OID back.
            if (Tag.GetField(1).CheckType(6, false))
            {
                FCurve = (Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
                FSpecifiedCurve = false;
                FImplicitCurve = false;
            }
            else if (Tag.GetField(1).CheckType(48, true))
            {
                SBASN1Tree.TElASN1ConstrainedTag Specified = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                // The explicit form needs at least five fields in this order: version INTEGER,
                // field SEQUENCE, curve SEQUENCE, base OCTET STRING and order INTEGER. Any fields
                // past these are handled by the loop further down.
                if ((Specified.Count < 5) || (!Specified.GetField(0).CheckType(2, false)) || (!Specified.GetField(1).CheckType(48, true)) || (!Specified.GetField(2).CheckType(48, true)) || (!Specified.GetField(3).CheckType(4, false)) || (!Specified.GetField(4).CheckType(2, false)))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                FSpecifiedCurve = true;
                FImplicitCurve = false;
                FVersion = SBASN1Tree.__Global.ASN1ReadInteger(Specified.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                if (((FVersion < 1) || (FVersion > 3)))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                if (!(Specified.GetField(1).CheckType(48, true)))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                // Specified is reused to walk into the field SEQUENCE, which must hold exactly a
                // field-type OID and its parameter.
                Specified = Specified.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                if (((Specified.Count != 2) || (!Specified.GetField(0).CheckType(6, false))))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                int J;
                byte[] FieldTypeOID = (Specified.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
                if (SBUtils.__Global.CompareContent(FieldTypeOID, SBConstants.__Global.SB_OID_FLD_TYPE_FP))
                {
                    if (!(Specified.GetField(1).CheckType(2, false)))
                        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                    // Leading zeros are trimmed so that P holds the bare magnitude. For example,
                    // content {0x00, 0xFF} becomes {0xFF}.
                    FP = SBUtils.__Global.TrimLeadingZeros((Specified.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
                    FFieldType = 24577;
                }
                else
                {
                    // The F2M field parameter must be a SEQUENCE of exactly three items: the
                    // degree INTEGER, the basis OID and the basis parameter.
                    if (SBUtils.__Global.CompareContent(FieldTypeOID, SBConstants.__Global.SB_OID_FLD_TYPE_F2M))
                    {
                        if (!(Specified.GetField(1).CheckType(48, true)))
                            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                        Specified = Specified.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                        if (((Specified.Count != 3) || (!Specified.GetField(0).CheckType(2, false)) || (!Specified.GetField(1).CheckType(6, false))))
                            throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                        FM = SBASN1Tree.__Global.ASN1ReadInteger(Specified.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                        // A basis matching SB_OID_FLD_BASIS_N is reported as unsupported rather
                        // than as invalid.
                        if (SBUtils.__Global.CompareContent((Specified.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_FLD_BASIS_N))
                            throw new EElAlgorithmIdentifierError("Unsupported algorithm parameters");

                        // Trinomial basis: the third item is a single INTEGER. K2 and K3 are reset
                        // to 0, and SaveParameters relies on that to pick the same basis again.
                        if (SBUtils.__Global.CompareContent((Specified.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_FLD_BASIS_T))
                        {
                            if (!(Specified.GetField(2).CheckType(2, false)))
                                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                            FP = SBUtils.__Global.EmptyArray;
                            FK1 = SBASN1Tree.__Global.ASN1ReadInteger(Specified.GetField(2) as SBASN1Tree.TElASN1SimpleTag);
                            FK2 = 0;
                            FK3 = 0;
                            FFieldType = 24578;
                        }
                        else
                        {
                            // Pentanomial basis: the third item is a SEQUENCE that must start with
                            // three INTEGERs.
                            if (SBUtils.__Global.CompareContent((Specified.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_FLD_BASIS_P))
                            {
                                if (!(Specified.GetField(2).CheckType(48, true)))
                                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                                Specified = Specified.GetField(2) as SBASN1Tree.TElASN1ConstrainedTag;
                                if ((Specified.Count < 3) || (!Specified.GetField(0).CheckType(2, false)) || (!Specified.GetField(1).CheckType(2, false)) ||
                                    (!Specified.GetField(2).CheckType(2, false)))
                                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                                FP = SBUtils.__Global.EmptyArray;
                                FK1 = SBASN1Tree.__Global.ASN1ReadInteger(Specified.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
                                FK2 = SBASN1Tree.__Global.ASN1ReadInteger(Specified.GetField(1) as SBASN1Tree.TElASN1SimpleTag);
                                FK3 = SBASN1Tree.__Global.ASN1ReadInteger(Specified.GetField(2) as SBASN1Tree.TElASN1SimpleTag);
                                // The K1, K2 and K3 properties read the FK fields just assigned.
                                // For example, 1, 2, 3 passes, while 2, 2, 5 throws because K2 is
                                // not greater than K1.
                                if (!(((K1 > 0) && (K2 > K1) && (K3 > K2))))
                                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                                FFieldType = 24578;
                            }
                            else
                            {
                                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                            }
                        }
                    }
                    else
                    {
                        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                    }
                }

                // Specified was moved down into the field parameters, so the outer explicit
                // SEQUENCE is fetched again from Tag to reach its curve item at index 2.
                Specified = ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(2) as SBASN1Tree.TElASN1ConstrainedTag);
                // The curve SEQUENCE holds A and B as OCTET STRINGs, plus an optional BIT STRING
                // seed as a third item.
                if (((Specified.Count < 2) || (Specified.Count > 3) || (!Specified.GetField(0).CheckType(4, false)) ||
                    (!Specified.GetField(1).CheckType(4, false))))
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }

                // Version is checked here because it was stored in FVersion above. Versions 2 and
                // 3 must carry the seed item.
                if (((_this.Version > 1) && (Specified.Count != 3)))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                if (((Specified.Count == 3) && (!Specified.GetField(2).CheckType(3, false))))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                FA = (Specified.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
                FB = (Specified.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
                if (Specified.Count == 3)
                    _this.Seed = (Specified.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;

                // The outer SEQUENCE is fetched once more to read the base at index 3 and the
                // order at index 4.
                Specified = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                FBase = (Specified.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content;
                FN = SBUtils.__Global.TrimLeadingZeros((Specified.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content);
                // This loop visits fields 5 through Count-1. For Count 7, STag becomes 7 and J
                // takes the values 5 and 6. An INTEGER sets the cofactor. A SEQUENCE whose first
                // item is an OID sets the hash. Any other item throws.
                int STag = Specified.Count - 1;
                J = 5;
                if (J <= STag)
                {
                    STag = STag + 1;
                    do
                    {
                        if (Specified.GetField(J).CheckType(2, false))
                        {
                            FH = SBASN1Tree.__Global.ASN1ReadInteger(Specified.GetField(J) as SBASN1Tree.TElASN1SimpleTag);
                        }
                        else
                        {
                            if (Specified.GetField(J).CheckType(48, true))
                            {
                                // A SEQUENCE that is empty or does not start with an OID is
                                // skipped without error and leaves FHashAlgorithm unchanged.
                                if (((Specified.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag).Count > 0) && (((Specified.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag)
                                .GetField(0).CheckType(6, false))))
                                    FHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((Specified.GetField(J) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag)
                                    .Content);
                            }
                            else
                            {
                                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                            }
                        }

                        J = J + 1;
                    }
                    while (!(J == STag));
                }
            }
            else
            {
                // A NULL parameter means the curve is implicit, so no curve data is read.
                if (Tag.GetField(1).CheckType(5, false))
                {
                    FImplicitCurve = true;
                    FSpecifiedCurve = false;
                }
                else
                {
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
            }
        }

        /// <summary>
        /// The caller must pass Tag already holding the algorithm OID at field 0, because every
        /// branch adds the parameters as field 1. The implicit flag is checked first, so it wins
        /// over a stored curve OID.
        /// </summary>
        internal override void SaveParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            TElECAlgorithmIdentifier _this = this;
            if (FImplicitCurve)
            {
                Tag.AddField(false);
                Tag.GetField(1).TagId = 5;
            }
            else
            {
                if ((!FSpecifiedCurve) && (FCurve != null) && (FCurve.Length > 0))
                {
                    Tag.AddField(false);
                    Tag.GetField(1).TagId = 6;
                    (Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = FCurve;
                }
                else
                {
                    // Explicit form. The version is always written as 1, whatever FVersion holds.
                    Tag.AddField(true);
                    Tag.GetField(1).TagId = 48;
                    SBASN1Tree.TElASN1ConstrainedTag System = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                    System.AddField(false);
                    SBASN1Tree.__Global.ASN1WriteInteger(System.GetField(0) as SBASN1Tree.TElASN1SimpleTag, 1);
                    System.AddField(true);
                    SBASN1Tree.TElASN1ConstrainedTag SubTag = System.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                    SubTag.TagId = 48;
                    SubTag.AddField(false);
                    (SubTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).TagId = 6;
                    // FieldType must be one of the two values LoadParameters assigns before a
                    // specified curve can be saved in full.
                    if (_this.FieldType == 24577)
                    {
                        (SubTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content = SBConstants.__Global.SB_OID_FLD_TYPE_FP;
                        SubTag.AddField(false);
                        (SubTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).TagId = 2;
                        (SubTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = AddSignByte(FP);
                    }
                    else
                    {
                        if (_this.FieldType == 24578)
                        {
                            (SubTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content = SBConstants.__Global.SB_OID_FLD_TYPE_F2M;
                            SubTag.AddField(true);
                            SubTag.GetField(1).TagId = 48;
                            SubTag = SubTag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
                            SubTag.AddField(false);
                            SBASN1Tree.__Global.ASN1WriteInteger(SubTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag, FM);
                            SubTag.AddField(false);
                            SubTag.GetField(1).TagId = 6;
                            // A zero K2 or K3 selects the trinomial basis with only K1 written.
                            // Otherwise all three exponents go into a pentanomial SEQUENCE.
                            if (((_this.K2 == 0) || (_this.K3 == 0)))
                            {
                                (SubTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = SBConstants.__Global.SB_OID_FLD_BASIS_T;
                                SubTag.AddField(false);
                                SBASN1Tree.__Global.ASN1WriteInteger(SubTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag, FK1);
                            }
                            else
                            {
                                (SubTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = SBConstants.__Global.SB_OID_FLD_BASIS_P;
                                SubTag.AddField(true);
                                SubTag.GetField(2).TagId = 48;
                                SubTag = SubTag.GetField(2) as SBASN1Tree.TElASN1ConstrainedTag;
                                SubTag.AddField(false);
                                SubTag.AddField(false);
                                SubTag.AddField(false);
                                SBASN1Tree.__Global.ASN1WriteInteger(SubTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag, FK1);
                                SBASN1Tree.__Global.ASN1WriteInteger(SubTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag, FK2);
                                SBASN1Tree.__Global.ASN1WriteInteger(SubTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag, FK3);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The curve SEQUENCE follows as item 2: A and B as OCTET STRINGs, then a BIT
                    // STRING seed only when Seed is non-empty.
                    System.AddField(true);
                    System.GetField(2).TagId = 48;
                    SubTag = System.GetField(2) as SBASN1Tree.TElASN1ConstrainedTag;
                    SubTag.AddField(false);
                    SubTag.GetField(0).TagId = 4;
                    (SubTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content = FA;
                    SubTag.AddField(false);
                    SubTag.GetField(1).TagId = 4;
                    (SubTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = FB;
                    if ((_this.Seed != null) && (_this.Seed.Length > 0))
                    {
                        SubTag.AddField(false);
                        SubTag.GetField(2).TagId = 3;
                        (SubTag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content = FSeed;
                    }

                    // The base (item 3) and order (item 4) follow. The order gets a sign byte in
                    // the same way as P.
                    System.AddField(false);
                    (System.GetField(3) as SBASN1Tree.TElASN1SimpleTag).TagId = 4;
                    (System.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content = FBase;
                    System.AddField(false);
                    (System.GetField(4) as SBASN1Tree.TElASN1SimpleTag).TagId = 2;
                    (System.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content = AddSignByte(FN);
                    // The cofactor is added only when it is positive, so an H of 0 leaves it out.
                    // That matches LoadParameters, where the cofactor is optional.
                    if (_this.H > 0)
                    {
                        System.AddField(false);
                        SBASN1Tree.__Global.ASN1WriteInteger(System.GetField(5) as SBASN1Tree.TElASN1SimpleTag, FH);
                    }

                    // When a hash is set, a SEQUENCE of {hash OID, NULL} is appended last.
                    // HashIndex points to the item just added, which is index 5 or 6 depending on
                    // whether the cofactor was written.
                    if (FHashAlgorithm != 32767)
                    {
                        System.AddField(true);
                        int HashIndex = System.Count - 1;
                        (System.GetField(HashIndex) as SBASN1Tree.TElASN1ConstrainedTag).TagId = 48;
                        (System.GetField(HashIndex) as SBASN1Tree.TElASN1ConstrainedTag).AddField(false);
                        (System.GetField(HashIndex) as SBASN1Tree.TElASN1ConstrainedTag).AddField(false);
                        ((System.GetField(HashIndex) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).TagId = 6;
                        ((System.GetField(HashIndex) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content = SBUtils.__Global
                        .GetOIDByHashAlgorithm(FHashAlgorithm);
                        ((System.GetField(HashIndex) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1SimpleTag).TagId = 5;
                    }
                }
            }
        }
        /// <summary>
        /// Prepends a 0x00 byte when the top bit of the first byte is set, so the bytes read as a
        /// non-negative DER INTEGER. For example, {0x80, 0x01} becomes {0x00, 0x80, 0x01}. A null,
        /// empty or already positive array is returned unchanged.
        /// </summary>
        private static byte[] AddSignByte(byte[] Value)
        {
            if ((Value != null) && (Value.Length > 0) && ((Value[0] & 0x80) != 0))
            {
                byte[] Result = new byte[Value.Length + 1];
                Array.Copy(Value, 0, Result, 1, Value.Length);
                return Result;
            }
            return Value;
        }

        /// <summary>
        /// Only the EC key OID is claimed by this identifier class.
        /// </summary>
        internal override bool CheckAlgorithmOID(byte[] OID)
        {
            return ((SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_KEY)));
        }

        internal override bool GetIsSignatureAlgorithm()
        {
            return (false);
        }

        internal override bool GetIsPublicKeyAlgorithm()
        {
            return (true);
        }

        internal override bool GetIsEncryptionAlgorithm()
        {
            return (false);
        }

        /// <summary>
        /// Sets defaults for an identifier that has not been loaded. The hash code starts at 28929,
        /// not 32767, so saving a specified curve writes a hash SEQUENCE unless HashAlgorithm is
        /// changed.
        /// </summary>
        public TElECAlgorithmIdentifier()
        {
            TElECAlgorithmIdentifier _this = this;
            FVersion = 1;
            FCurve = SBUtils.__Global.EmptyBuffer;
            FFieldID = SBUtils.__Global.EmptyBuffer;
            FFieldType = 24576;
            FBasis = SBUtils.__Global.EmptyBuffer;
            FM = 0;
            FK1 = 0;
            FK2 = 0;
            FK3 = 0;
            FHashAlgorithm = 28929;
            FSpecifiedCurve = false;
            FCompressPoints = false;
            FHybridPoints = false;
            FImplicitCurve = false;
            FSeed = SBUtils.__Global.EmptyArray;
            FP = SBUtils.__Global.EmptyArray;
            FN = SBUtils.__Global.EmptyArray;
            FH = 0;
            FA = SBUtils.__Global.EmptyArray;
            FB = SBUtils.__Global.EmptyArray;
            FX = SBUtils.__Global.EmptyArray;
            FY = SBUtils.__Global.EmptyArray;
            FBase = SBUtils.__Global.EmptyArray;
            _this.AlgorithmOID = SBConstants.__Global.SB_OID_EC_KEY;
        }

        /// <summary>
        /// base.Assign runs before the type check, so a source of another class has its base data
        /// copied and then triggers an exception. Array fields are cloned, so the two objects do
        /// not share buffers afterward.
        /// </summary>
        public override void Assign(TElAlgorithmIdentifier Source)
        {
            base.Assign(Source);
            if (Source is TElECAlgorithmIdentifier)
            {
                FVersion = (Source as TElECAlgorithmIdentifier).FVersion;
                FCurve = SBUtils.__Global.CloneBuffer((Source as TElECAlgorithmIdentifier).FCurve);
                FFieldID = SBUtils.__Global.CloneBuffer((Source as TElECAlgorithmIdentifier).FFieldID);
                FFieldType = (Source as TElECAlgorithmIdentifier).FFieldType;
                FBasis = SBUtils.__Global.CloneBuffer((Source as TElECAlgorithmIdentifier).FBasis);
                FM = (Source as TElECAlgorithmIdentifier).FM;
                FK1 = (Source as TElECAlgorithmIdentifier).FK1;
                FK2 = (Source as TElECAlgorithmIdentifier).FK2;
                FK3 = (Source as TElECAlgorithmIdentifier).FK3;
                FHashAlgorithm = (Source as TElECAlgorithmIdentifier).FHashAlgorithm;
                FSpecifiedCurve = (Source as TElECAlgorithmIdentifier).FSpecifiedCurve;
                FCompressPoints = (Source as TElECAlgorithmIdentifier).FCompressPoints;
                FHybridPoints = (Source as TElECAlgorithmIdentifier).FHybridPoints;
                FImplicitCurve = (Source as TElECAlgorithmIdentifier).FImplicitCurve;
                FSeed = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FSeed);
                FP = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FP);
                FN = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FN);
                FH = (Source as TElECAlgorithmIdentifier).FH;
                FA = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FA);
                FB = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FB);
                FX = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FX);
                FY = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FY);
                FBase = SBUtils.__Global.CloneArray((Source as TElECAlgorithmIdentifier).FBase);
            }
            else
            {
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
            }
        }

        /// <summary>
        /// LoadParameters accepts versions 1 to 3, while SaveParameters always writes 1.
        /// </summary>
        public int Version
        {
            get { return (FVersion); }
            set { FVersion = value; }
        }

        /// <summary>
        /// Used on save only when the curve is neither implicit nor specified.
        /// </summary>
        public byte[] Curve
        {
            get { return (FCurve); }
            set { FCurve = value; }
        }

        public byte[] FieldID
        {
            get { return (FFieldID); }
            set { FFieldID = value; }
        }

        /// <summary>
        /// The setter does no checking. Only 24577 and 24578 lead to a full explicit encoding on
        /// save.
        /// </summary>
        public int FieldType
        {
            get { return (FFieldType); }
            set { FFieldType = value; }
        }

        public byte[] Basis
        {
            get { return (FBasis); }
            set { FBasis = value; }
        }

        public int M
        {
            get { return (FM); }
            set { FM = value; }
        }

        public int K1
        {
            get { return (FK1); }
            set { FK1 = value; }
        }

        /// <summary>
        /// Setting K2 or K3 to 0 makes SaveParameters write a trinomial basis.
        /// </summary>
        public int K2
        {
            get { return (FK2); }
            set { FK2 = value; }
        }

        public int K3
        {
            get { return (FK3); }
            set { FK3 = value; }
        }

        /// <summary>
        /// Setting 32767 leaves out the hash item when a specified curve is saved.
        /// </summary>
        public int HashAlgorithm
        {
            get { return (FHashAlgorithm); }
            set { FHashAlgorithm = value; }
        }

        public bool SpecifiedCurve
        {
            get { return (FSpecifiedCurve); }
            set { FSpecifiedCurve = value; }
        }

        public bool CompressPoints
        {
            get { return (FCompressPoints); }
            set { FCompressPoints = value; }
        }

        public bool HybridPoints
        {
            get { return (FHybridPoints); }
            set { FHybridPoints = value; }
        }

        public bool ImplicitCurve
        {
            get { return (FImplicitCurve); }
            set { FImplicitCurve = value; }
        }

        /// <summary>
        /// SaveParameters writes the seed only when this array is non-empty.
        /// </summary>
        public byte[] Seed
        {
            get { return (FSeed); }
            set { FSeed = value; }
        }

        /// <summary>
        /// Holds the modulus as unsigned bytes without a sign byte.
        /// </summary>
        public byte[] P
        {
            get { return (FP); }
            set { FP = value; }
        }

        public byte[] N
        {
            get { return (FN); }
            set { FN = value; }
        }

        public int H
        {
            get { return (FH); }
            set { FH = value; }
        }

        public byte[] A
        {
            get { return (FA); }
            set { FA = value; }
        }

        public byte[] B
        {
            get { return (FB); }
            set { FB = value; }
        }

        public byte[] X
        {
            get { return (FX); }
            set { FX = value; }
        }

        public byte[] Y
        {
            get { return (FY); }
            set { FY = value; }
        }

        public byte[] Base
        {
            get { return (FBase); }
            set { FBase = value; }
        }
    }

    /// <summary>
    /// Holds an ECDSA signature algorithm identifier. The algorithm OID and FHashAlgorithm are kept
    /// in step, so that GetSignatureHashAlgorithm can report the hash.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElECDSAAlgorithmIdentifier : TElAlgorithmIdentifier
    {
        internal int FHashAlgorithm;

        /// <summary>
        /// For the SB_OID_ECDSA_SPECIFIED OID, the hash is given in the parameters, either as a
        /// bare OID or as a SEQUENCE holding exactly one OID. For any other OID, exactly two fields
        /// require the parameter to be NULL, and a single-field tag with no parameters is accepted.
        /// </summary>
        internal override void LoadParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            if (SBUtils.__Global.CompareContent(FAlgorithmOID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED))
            {
                if ((Tag.Count < 2))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");

                if (Tag.GetField(1).CheckType(6, false))
                {
                    FHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
                }
                else
                {
                    if ((Tag.GetField(1).CheckType(48, true) && ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count == 1) && ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag)
                    .GetField(0).CheckType(6, false))))
                        FHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
                    else
                        throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
                }
            }
            else
            {
                if ((Tag.Count == 2) && (!Tag.GetField(1).CheckType(5, false)))
                    throw new EElAlgorithmIdentifierError("Invalid algorithm identifier parameters");
            }
        }

        /// <summary>
        /// Always appends exactly one parameter field: the bare hash OID for the specified OID, and
        /// NULL for every other OID. The SEQUENCE-wrapped form that LoadParameters accepts is never
        /// written.
        /// </summary>
        internal override void SaveParameters(SBASN1Tree.TElASN1ConstrainedTag Tag)
        {
            Tag.AddField(false);
            if (SBUtils.__Global.CompareContent(FAlgorithmOID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED))
            {
                Tag.GetField(1).TagId = 6;
                (Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content = SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlgorithm);
            }
            else
            {
                Tag.GetField(1).TagId = 5;
            }
        }

        /// <summary>
        /// Accepts seven OIDs: the five fixed-hash ECDSA OIDs plus the recommended and specified
        /// forms.
        /// </summary>
        internal override bool CheckAlgorithmOID(byte[] OID)
        {
            return ((SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA1)) || (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA224)) || 
			(SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA256)) || (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA384)) || (SBUtils.__Global
            .CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA512)) || 
			(SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED)) || (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED)));
        }

        /// <summary>
        /// After the base class stores the OID, the resulting Algorithm code is mapped to a hash
        /// code. For example, 17 gives 28935. Codes 15 and 22 both give 28929, and any code not
        /// listed gives 32767.
        /// </summary>
        internal override void SetAlgorithmOID(byte[] Value)
        {
            TElECDSAAlgorithmIdentifier _this = this;
            base.SetAlgorithmOID(Value);
            switch (_this.Algorithm)
            {
                case 15:
                    FHashAlgorithm = 28929;
                    break;
                case 17:
                    FHashAlgorithm = 28935;
                    break;
                case 18:
                    FHashAlgorithm = 28932;
                    break;
                case 19:
                    FHashAlgorithm = 28933;
                    break;
                case 20:
                    FHashAlgorithm = 28934;
                    break;
                case 22:
                    FHashAlgorithm = 28929;
                    break;
                default:
                    FHashAlgorithm = 32767;
                    break;
            }
        }

        /// <summary>
        /// This is the inverse of the mapping in SetAlgorithmOID. When Algorithm is 22, the hash is
        /// only stored and the algorithm is left alone. An unknown hash code falls back to 28929
        /// and resets the OID to the SHA-1 ECDSA OID.
        /// </summary>
        internal void SetHashAlgorithm(int Value)
        {
            TElECDSAAlgorithmIdentifier _this = this;
            FHashAlgorithm = Value;
            if (_this.Algorithm == 22)
                return;

            switch (FHashAlgorithm)
            {
                case 28929:
                    _this.Algorithm = 15;
                    break;
                case 28935:
                    _this.Algorithm = 17;
                    break;
                case 28932:
                    _this.Algorithm = 18;
                    break;
                case 28933:
                    _this.Algorithm = 19;
                    break;
                case 28934:
                    _this.Algorithm = 20;
                    break;
                default:
                    FHashAlgorithm = 28929;
                    _this.AlgorithmOID = SBConstants.__Global.SB_OID_ECDSA_SHA1;
                    break;
            }
        }

        internal override bool GetIsSignatureAlgorithm()
        {
            return (true);
        }

        internal override bool GetIsPublicKeyAlgorithm()
        {
            return (false);
        }

        internal override bool GetIsEncryptionAlgorithm()
        {
            return (false);
        }

        /// <summary>
        /// Reads the hash through the HashAlgorithm property.
        /// </summary>
        internal override int GetSignatureHashAlgorithm()
        {
            TElECDSAAlgorithmIdentifier _this = this;
            return (_this.HashAlgorithm);
        }

        /// <summary>
        /// Sets the SHA-1 ECDSA OID first, then assigns the hash code 28929, the code that
        /// SetAlgorithmOID pairs with Algorithm 15.
        /// </summary>
        public TElECDSAAlgorithmIdentifier()
        {
            TElECDSAAlgorithmIdentifier _this = this;
            _this.AlgorithmOID = SBConstants.__Global.SB_OID_ECDSA_SHA1;
            FHashAlgorithm = 28929;
        }

        /// <summary>
        /// As in the EC key class, the base data is copied before the type check throws for a
        /// source of another class.
        /// </summary>
        public override void Assign(TElAlgorithmIdentifier Source)
        {
            base.Assign(Source);
            if (Source is TElECDSAAlgorithmIdentifier)
            {
                FHashAlgorithm = (Source as TElECDSAAlgorithmIdentifier).FHashAlgorithm;
            }
            else
            {
                throw new EElAlgorithmIdentifierError("Invalid algorithm identifier");
            }
        }

        /// <summary>
        /// The setter goes through SetHashAlgorithm, so changing the hash can also change Algorithm
        /// or the OID.
        /// </summary>
        public int HashAlgorithm
        {
            get { return (FHashAlgorithm); }
            set
            {
                TElECDSAAlgorithmIdentifier _this = this;
                _this.SetHashAlgorithm(value);
            }
        }
    }
}

namespace SBUtils
{
    /// <summary>
    /// Base exception that carries an integer code, readable through ErrorCode. The constructor
    /// that takes only a message leaves the code at 0.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EZalreNoError : Exception
    {
        protected int FCode;

        public EZalreNoError(string Message)
            : base(Message)
        {
            FCode = 0;
        }

        /// <summary>
        /// Appends the code to the message. For example, Message "Bad" with Code 5 gives "Bad
        /// (error code is 5)". Fake does not affect the result.
        /// </summary>
        public EZalreNoError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message + " " + "(error code is " + Convert.ToString(Code) + ")")
        {
            FCode = Code;
        }

        /// <summary>
        /// When InsertCodeToErrorMessage is false, the message stays as given, but the code is
        /// still stored.
        /// </summary>
        public EZalreNoError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
            : base(InsertCodeToErrorMessage ? Message + " " + "(error code is " + Convert.ToString(Code) + ")" : Message)
        {
            FCode = Code;
        }

        public int ErrorCode
        {
            get { return (FCode); }
        }

    }
}

namespace SBAlgorithmIdentifier
{
    /// <summary>
    /// Error type thrown by the algorithm-identifier classes whenever parameters fail tag, count or
    /// value checks.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElAlgorithmIdentifierError : SBUtils.EZalreNoError
    {
        public EElAlgorithmIdentifierError(string Message) : base(Message)
        {
        }

        /// <summary>
        /// Passes the message, code and Fake through unchanged, so the base class appends the code
        /// text to the message.
        /// </summary>
        public EElAlgorithmIdentifierError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake)
        {
        }

        public EElAlgorithmIdentifierError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake)
        {
        }
    }

}
