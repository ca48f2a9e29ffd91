/*
 * Wraps the SEED block routine for the built-in symmetric crypto framework, with a fixed 16-byte
 * block and 16-byte key. SetKeyMaterial checks the key length, moves the key bytes into FKey and
 * hands the material to the base class. Both block methods then call SeedCoding with FKey and a
 * direction flag. No key schedule is built in advance, so the Expand methods are empty. The nested
 * MetaClass singleton builds instances and reports the one supported ID and OID.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBCryptoProv;
using SBUtils;
using SBBlockCipher;
using SBSeed;

namespace SBCryptoProvBuiltInSym
{
    internal partial class TElBuiltInSEEDSymmetricCrypto : TElBuiltInSymmetricCrypto
    {
        /// <summary>
        /// Raw 16-byte key buffer, allocated with the instance so that SetKeyMaterial can move the
        /// key into it at a fixed size.
        /// </summary>
        protected byte[] FKey = new byte[16];

        protected override void SetKeyMaterial(TElCustomCryptoKey Material)
        {
            // Only a 16-byte key is accepted, with null counting as length 0; the IV is not
            // checked here and reaches the base class as given.
            if (((null == Material.Value) ? 0 : Material.Value.Length) != 16)
                throw new EElSymmetricCryptoError("Invalid key material");

            // Places the key bytes into FKey before the base call, so the block methods read the
            // new key as soon as SetKeyMaterial returns.
            SBUtils.__Global.Move(Material.Value, 0, FKey, 0, 16);

            base.SetKeyMaterial(Material);
        }
        
        protected override void EncryptBlock16(ref UInt32 B0, ref UInt32 B1, ref UInt32 B2, ref UInt32 B3)
        {
            // The final argument selects the direction: 0 here and 1 in DecryptBlock16 is the only
            // difference between the two calls.
            SBSeed.__Global.SeedCoding(ref B0, ref B1, ref B2, ref B3, FKey, 0); 
        }
 
        protected override void DecryptBlock16(ref UInt32 B0, ref UInt32 B1, ref UInt32 B2, ref UInt32 B3)
        {
            SBSeed.__Global.SeedCoding(ref B0, ref B1, ref B2, ref B3, FKey, 1); 
        }        

        /// <summary>
        /// Both Expand methods are empty because SeedCoding takes the raw key in FKey directly.
        /// </summary>
        protected override void ExpandKeyForEncryption()
        {
        }

        protected override void ExpandKeyForDecryption()
        {
        }

        public TElBuiltInSEEDSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
        {
        	FBlockSize = 16;
        	FKeySize = 16;
        }

        public TElBuiltInSEEDSymmetricCrypto(int AlgID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(Mode)
        {
            // 0x7020 is the only accepted ID; any other ID throws.
            if (AlgID == 0x7020)
            {
                FBlockSize = 0x10;
                FKeySize = 0x10;
            }
            else
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
        }

        public TElBuiltInSEEDSymmetricCrypto(byte[] AlgOID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(AlgOID, Mode)
        {
            // Accepts only the SEED OID with cmDefault or cmCBC and records it in FOID; any other
            // OID throws with its text form in the message.
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SEED))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FBlockSize = 0x10;
                FKeySize = 0x10;
            }
            else
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",
                    SBUtils.__Global.OIDToStr(AlgOID)));
        }

        public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
        {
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

            internal static readonly TElBuiltInSEEDSymmetricCrypto.MetaClass instance =
                new TElBuiltInSEEDSymmetricCrypto.MetaClass();
            public static TElBuiltInSEEDSymmetricCrypto.MetaClass Instance { get { return instance; } }

            public override System.Type ActualType { get { return typeof(TElBuiltInSEEDSymmetricCrypto); } }

            public override object @new(
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInSEEDSymmetricCrypto(Mode); }
            public override object @new(byte[] AlgOID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInSEEDSymmetricCrypto(AlgOID, Mode); }
            public override object @new(int AlgID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInSEEDSymmetricCrypto(AlgID, Mode); }

            /// <summary>
            /// Both overloads return 16 and 16 whatever the argument, so they do not indicate
            /// support; support comes from IsAlgorithmSupported.
            /// </summary>
            protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
            {
                KeyLen = 16;
                BlockLen = 16;
            }
            protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
            {
                KeyLen = 16;
                BlockLen = 16;
            }
            protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
            {
                return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_SEED);
            }
            protected internal override bool IsAlgorithmSupported(int AlgID)
            {
                // Accepts the same single ID as the integer constructor.
                if (AlgID == 0x7020)
                    return true;
                return false;
            }
        }
    }
}
