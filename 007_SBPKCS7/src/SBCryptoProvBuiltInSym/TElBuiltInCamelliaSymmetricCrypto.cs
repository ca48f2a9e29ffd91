/*
 * Adapts the Camellia block routines to the built-in symmetric crypto framework, with a 16-byte
 * block and 16-, 24- or 32-byte keys. Instances come from one of three constructors, called
 * directly or through the @new overloads of the nested MetaClass singleton. Each constructor fixes
 * FBlockSize, and the ID and OID forms also fix FKeySize. SetKeyMaterial checks the key and IV
 * lengths before passing the material to the base class. The Expand methods later turn
 * FKeyMaterial.Value into the FKey schedule that both block methods read, and the MetaClass
 * reports which IDs and OIDs are supported and the lengths each implies.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBCryptoProv;
using SBUtils;
using SBBlockCipher;
using SBCamellia;

namespace SBCryptoProvBuiltInSym
{
    internal partial class TElBuiltInCamelliaSymmetricCrypto : TElBuiltInSymmetricCrypto
    {
        /// <summary>
        /// Expanded key schedule written by ExpandKeyForEncryption or ExpandKeyForDecryption; the
        /// block methods use whichever of the two ran last.
        /// </summary>
        protected TSBCamelliaExpandedKey FKey;

        /// <summary>
        /// Rejects material before the base class stores it: the IV may be absent, empty or 16
        /// bytes (one block), and the key must be 16, 24 or 32 bytes. A null array counts as length
        /// 0, so a 20-byte key or an 8-byte IV throws EElSymmetricCryptoError.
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
            // The final flag is true only for key sizes above 16 bytes, so an FKeySize of 24 or 32
            // selects the longer-key path and 16 selects the shorter one.
            SBCamellia.__Global.EncryptBlock(ref B0, ref B1, ref B2, ref B3, FKey, (FKeySize > 16));
        }
 
        protected override void DecryptBlock16(ref UInt32 B0, ref UInt32 B1, ref UInt32 B2, ref UInt32 B3)
        {
            // Makes the same call with the same arguments as EncryptBlock16; the only input that
            // can differ between the two directions is the schedule held in FKey.
            SBCamellia.__Global.EncryptBlock(ref B0, ref B1, ref B2, ref B3, FKey, (FKeySize > 16));
        }        

        protected override void ExpandKeyForEncryption()
        {
            // Reads FKeyMaterial, the material accepted by SetKeyMaterial, so key material must be
            // set before this runs; the schedule is written into FKey through the out parameter.
            SBCamellia.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, out FKey);
        }

        protected override void ExpandKeyForDecryption()
        {
            SBCamellia.__Global.ExpandKeyForDecryption(FKeyMaterial.Value, out FKey);
        }
                

        /// <summary>
        /// Sets only the block size; FKeySize keeps whatever value the base constructor left.
        /// </summary>
        public TElBuiltInCamelliaSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
        {
        	FBlockSize = 16;
        }

        public TElBuiltInCamelliaSymmetricCrypto(int AlgID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(Mode)
        {
            // 0x7012 sets FKeySize to 0, while 0x7019, 0x701A and 0x701B pin it to 16, 24 and 32
            // bytes; for example 0x701A gives 0x18, which is 24. Any other ID throws before the
            // instance can be used.
            if (AlgID == 0x7012)
            {
                this.FKeySize = 0;
                this.FBlockSize = 0x10;
            }
            else if (AlgID == 0x7019)
            {
                this.FBlockSize = 0x10;
                this.FKeySize = 0x10;
            }
            else if (AlgID == 0x701A)
            {
                this.FBlockSize = 0x10;
                this.FKeySize = 0x18;
            }
            else if (AlgID == 0x701B)
            {
                this.FBlockSize = 0x10;
                this.FKeySize = 0x20;
            }
            else
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
        }

        public TElBuiltInCamelliaSymmetricCrypto(byte[] AlgOID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(AlgOID, Mode)
        {
            // Each CBC OID records FOID and fixes the key size, after rejecting any mode other
            // than cmDefault or cmCBC. An unknown OID throws, with its text form from OIDToStr in
            // the message.
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FBlockSize = 0x10;
                FKeySize = 0x10;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FBlockSize = 0x10;
                FKeySize = 0x18;
            }
            else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FBlockSize = 0x10;
                FKeySize = 0x20;
            }
            else
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",
                    SBUtils.__Global.OIDToStr(AlgOID)));
        }

        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
            // Returns the shared singleton, so the factory and capability queries can be reached
            // from any instance.
            return MetaClass.instance;
        }
        /// <summary>
        /// The static helpers forward to the singleton, so the actual lookups live only in the
        /// MetaClass overrides.
        /// </summary>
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

            /// <summary>
            /// Single shared instance, created at type initialization and handed out by
            /// GetMetaClass and the Instance property.
            /// </summary>
            internal static readonly TElBuiltInCamelliaSymmetricCrypto.MetaClass instance =
                new TElBuiltInCamelliaSymmetricCrypto.MetaClass();
            public static TElBuiltInCamelliaSymmetricCrypto.MetaClass Instance { get { return instance; } }

            public override System.Type ActualType { get { return typeof(TElBuiltInCamelliaSymmetricCrypto); } }

            public override object @new(
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInCamelliaSymmetricCrypto(Mode); }
            public override object @new(byte[] AlgOID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInCamelliaSymmetricCrypto(AlgOID, Mode); }
            public override object @new(int AlgID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInCamelliaSymmetricCrypto(AlgID, Mode); }

            /// <summary>
            /// Maps each CBC OID to its key length and gives KeyLen 0 for an unknown OID; BlockLen
            /// is set to 16 in every case, including the unknown one.
            /// </summary>
            protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
            {
                if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC))
                    KeyLen = 16;
                else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC))
                    KeyLen = 24;
                else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC))
                    KeyLen = 32;
                else
                    KeyLen = 0;
                BlockLen = 16;
            }
            /// <summary>
            /// ID 0x7012 is not listed here and so gets KeyLen 0, matching the constructor, which
            /// leaves FKeySize at 0 for it; 0x7019 gives 16, for instance.
            /// </summary>
            protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
            {
                if (AlgID == 0x7019)
                    KeyLen = 16;
                else if (AlgID == 0x701A)
                    KeyLen = 24;
                else if (AlgID == 0x701B)
                    KeyLen = 32;
                else
                    KeyLen = 0;
                BlockLen = 16;
            }
            protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
            {
                return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA128_CBC) ||
                    SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA192_CBC) ||
                    SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAMELLIA256_CBC);
            }
            protected internal override bool IsAlgorithmSupported(int AlgID)
            {
                // Accepts 0x7012 along with the three fixed-length IDs, which is the same set the
                // integer constructor accepts.
                if (AlgID == 0x7012 || AlgID == 0x7019 || AlgID == 0x701a || AlgID == 0x701b)
                    return true;
                return false;
            }
        }
    }
}
