/*
 * Connects the Serpent block routines to the built-in symmetric crypto framework, with a 16-byte
 * block and 16-, 24- or 32-byte keys. Constructors, called directly or through the nested
 * MetaClass singleton, fix FBlockSize and, in the ID and OID forms, FKeySize. SetKeyMaterial
 * validates the IV and key lengths and passes the material on. Both Expand methods then build the
 * same FKey schedule from FKeyMaterial.Value, and the block methods hand that schedule to the
 * Serpent encrypt or decrypt routine. The MetaClass lists the supported IDs and OIDs and their key
 * and block lengths.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBCryptoProv;
using SBUtils;
using SBBlockCipher;
using SBSerpent;

namespace SBCryptoProvBuiltInSym
{
    internal partial class TElBuiltInSerpentSymmetricCrypto : TElBuiltInSymmetricCrypto
    {
        /// <summary>
        /// Two-dimensional key schedule filled by ExpandKey; it is the same for both directions,
        /// and the routine that is called decides the direction.
        /// </summary>
        protected UInt32[,] FKey;

        /// <summary>
        /// The IV may be null, empty or 16 bytes, and the key must be 16, 24 or 32 bytes; a 40-byte
        /// key, for example, throws before the base class sees it.
        /// </summary>
        protected override void SetKeyMaterial(TElCustomCryptoKey Material)
        {
            int a;
            
            a = ((null == Material.IV) ? 0 : Material.IV.Length);
            if ((a != 0) && (a != 16))
                throw new EElSymmetricCryptoError("Invalid key material");

            a = ((null == Material.Value) ? 0 : Material.Value.Length);
            if ((a != 16) && (a != 24) && (a != 32))
                throw new EElSymmetricCryptoError("Invalid key material");

            base.SetKeyMaterial(Material);
        }
        
        protected override void EncryptBlock16(ref UInt32 B0, ref UInt32 B1, ref UInt32 B2, ref UInt32 B3)
        {
            // Unlike the Camellia call, no key-size flag is passed; the routine receives only the
            // schedule in FKey.
            SBSerpent.__Global.EncryptBlock(ref B0, ref B1, ref B2, ref B3, FKey);
        }
 
        protected override void DecryptBlock16(ref UInt32 B0, ref UInt32 B1, ref UInt32 B2, ref UInt32 B3)
        {
            SBSerpent.__Global.DecryptBlock(ref B0, ref B1, ref B2, ref B3, FKey);
        }        

        /// <summary>
        /// Both Expand methods make the identical ExpandKey call, so switching direction rebuilds
        /// the same schedule; FKeyMaterial must already be set when they run.
        /// </summary>
        protected override void ExpandKeyForEncryption()
        {
            SBSerpent.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
        }

        protected override void ExpandKeyForDecryption()
        {
            SBSerpent.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
        }


        /// <summary>
        /// Sets only the block size; FKeySize is left as the base constructor set it.
        /// </summary>
        public TElBuiltInSerpentSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
        {
        	FBlockSize = 16;
        }

        public TElBuiltInSerpentSymmetricCrypto(int AlgID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(Mode)
        {
            // 0x7015 sets FKeySize to 0, while 0x701C, 0x701D and 0x701E fix 16, 24 and 32 bytes;
            // for example 0x701D gives 0x18, which is 24. Any other ID throws.
            if (AlgID == 0x7015)
            {
                this.FKeySize = 0;
                this.FBlockSize = 0x10;
            }
            else if (AlgID == 0x701C)
            {
                this.FKeySize = 0x10;
                this.FBlockSize = 0x10;
            }
            else if (AlgID == 0x701D)
            {
                this.FKeySize = 0x18;
                this.FBlockSize = 0x10;
            }
            else if (AlgID == 0x701E)
            {
                this.FKeySize = 0x20;
                this.FBlockSize = 0x10;
            }
            else
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
        }

        public TElBuiltInSerpentSymmetricCrypto(byte[] AlgOID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(AlgOID, Mode)
        {
            // Each CBC OID sets the key and block sizes after checking that the mode is cmDefault
            // or cmCBC. An unknown OID throws, with its text form from OIDToStr in the message.
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT128_CBC))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FKeySize = 0x10;
                FBlockSize = 0x10;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT192_CBC))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FKeySize = 0x18;
                FBlockSize = 0x10;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT256_CBC))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FKeySize = 0x20;
                FBlockSize = 0x10;
            }
            else
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",
                    SBUtils.__Global.OIDToStr(AlgOID)));
        }

        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
            // Returns the shared singleton that also builds instances through @new.
            return MetaClass.instance;
        }
        protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
        {
            MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
        }
        protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
        {
            MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
        }
        protected static bool IsAlgorithmSupported(byte[] AlgOID)
        {
            return MetaClass.instance.IsAlgorithmSupported(AlgOID);
        }
        protected static bool IsAlgorithmSupported(int AlgID)
        {
            return MetaClass.instance.IsAlgorithmSupported(AlgID);
        }

        public new class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
        {
            protected internal MetaClass() {}

            internal static readonly TElBuiltInSerpentSymmetricCrypto.MetaClass instance =
                new TElBuiltInSerpentSymmetricCrypto.MetaClass();
            public static TElBuiltInSerpentSymmetricCrypto.MetaClass Instance { get { return instance; } }

            public override System.Type ActualType { get { return typeof(TElBuiltInSerpentSymmetricCrypto); } }

            public override object @new(
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInSerpentSymmetricCrypto(Mode); }
            public override object @new(byte[] AlgOID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInSerpentSymmetricCrypto(AlgOID, Mode); }
            public override object @new(int AlgID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInSerpentSymmetricCrypto(AlgID, Mode); }

            /// <summary>
            /// Known OIDs give their key length with BlockLen 16. An unknown OID sets both values
            /// to 0, unlike the Camellia lookup, which reports BlockLen 16 even then.
            /// </summary>
            protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
            {
                if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SERPENT128_CBC))
                {
                    KeyLen = 16;
                    BlockLen = 16;
                }
                else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SERPENT192_CBC))
                {
                    KeyLen = 24;
                    BlockLen = 16;
                }
                else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SERPENT256_CBC))
                {
                    KeyLen = 32;
                    BlockLen = 16;
                }
                else
                {
                    KeyLen = 0;
                    BlockLen = 0;
                }
            }
            protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
            {
                // 0x7015 reports KeyLen 0 with BlockLen 16, matching its constructor case, and
                // unknown IDs report 0 for both; 0x701E, for example, gives 32 and 16.
                switch (AlgID)
                {
                    case 0x7015:
                        KeyLen = 0;
                        BlockLen = 0x10;
                        break;
                    case 0x701C:
                        KeyLen = 16;
                        BlockLen = 16;
                        break;
                    case 0x701D:
                        KeyLen = 24;
                        BlockLen = 16;
                        break;
                    case 0x701E:
                        KeyLen = 32;
                        BlockLen = 16;
                        break;
                    default:
                        KeyLen = 0;
                        BlockLen = 0;
                        break;
                }
            }
            protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
            {
                // Recognizes only the three CBC OIDs, which is the same set the OID constructor
                // accepts.
                return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT128_CBC) ||
                    SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT192_CBC) ||
                    SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SERPENT256_CBC);
            }
            protected internal override bool IsAlgorithmSupported(int AlgID)
            {
                // Accepts the same four IDs as the integer constructor, including 0x7015.
                if (AlgID == 0x7015 || AlgID == 0x701C || AlgID == 0x701D || AlgID == 0x701E)
                    return true;
                return false;
            }
        }

    }
}
