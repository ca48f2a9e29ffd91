/*
 * Fits the Rabbit routines into the built-in symmetric crypto framework as a 16-byte block with a
 * 16-byte key. All keying happens in SetKeyMaterial, which initializes FContext from the key and,
 * when one is given, the IV, so the Expand methods have nothing to do. Each block call packs four
 * words into bytes, runs Rabbit_Cipher against the shared FContext and unpacks the result.
 * Encryption and decryption therefore run the same code. The nested MetaClass singleton builds
 * instances and reports the single supported ID and OID.
 */
using System;
using System.Runtime.InteropServices;
using SBConstants;
using SBCryptoProv;
using SBUtils;
using SBBlockCipher;
using SBRabbit;

namespace SBCryptoProvBuiltInSym
{
    internal partial class TElBuiltInRabbitSymmetricCrypto : TElBuiltInSymmetricCrypto
    {
        /// <summary>
        /// Cipher state set up in SetKeyMaterial and passed by ref on every block, so any change
        /// Rabbit_Cipher makes to it carries into the next block.
        /// </summary>
        protected SBRabbit.Rabbit_Context FContext;

        protected override void SetKeyMaterial(TElCustomCryptoKey Material)
        {
            // The key must be exactly 16 bytes, with null counting as 0; the IV may be null or
            // empty, and an IV that is present must be 16 bytes.
            if (((null == Material.Value) ? 0 : Material.Value.Length) != 16)
                throw new EElSymmetricCryptoError("Invalid key material");

            int a = ((null == Material.IV) ? 0 : Material.IV.Length);
            if ((a != 0) && (a != 16))
                throw new EElSymmetricCryptoError("Invalid key material");

            // Key setup runs first, and the IV is applied afterwards only when a non-empty one was
            // given; with no IV the context stays as Rabbit_Init left it.
            SBRabbit.__Global.Rabbit_Init(ref this.FContext, Material.Value);
            if ((null != Material.IV) && (Material.IV.Length != 0))
               SBRabbit.__Global.Rabbit_IVInit(ref this.FContext, Material.IV);

            base.SetKeyMaterial(Material);
        }
        
        protected override void EncryptBlock16(ref UInt32 B0, ref UInt32 B1, ref UInt32 B2, ref UInt32 B3)
        {
            // Two 16-byte buffers are allocated on every call. The words become bytes through
            // UIntsToBlock16 and come back through BlockToUints16, so that Rabbit_Cipher can work
            // on a byte array.
            byte[] Input = null, Output = null;

            SBUtils.__Global.SetLength(ref Input, 16);
            SBUtils.__Global.SetLength(ref Output, 16);

            UIntsToBlock16(B0, B1, B2, B3, Input);
            SBRabbit.__Global.Rabbit_Cipher(ref FContext, Input, ref Output);
            BlockToUints16(Output, ref B0, ref B1, ref B2, ref B3); 
        }
 
        protected override void DecryptBlock16(ref UInt32 B0, ref UInt32 B1, ref UInt32 B2, ref UInt32 B3)
        {
            byte[] Input = null, Output = null;

            SBUtils.__Global.SetLength(ref Input, 16);
            SBUtils.__Global.SetLength(ref Output, 16);

            UIntsToBlock16(B0, B1, B2, B3, Input);
            // Identical to EncryptBlock16: the same call on the same context serves both
            // directions, so the output depends only on FContext and the input, not on which
            // method was called.
            SBRabbit.__Global.Rabbit_Cipher(ref FContext, Input, ref Output);
            BlockToUints16(Output, ref B0, ref B1, ref B2, ref B3); 
        }        

        /// <summary>
        /// Nothing to expand, because SetKeyMaterial has already initialized FContext.
        /// </summary>
        protected override void ExpandKeyForEncryption()
        {
        }

        protected override void ExpandKeyForDecryption()
        {
        }

        /// <summary>
        /// Block size and key size are both fixed at 16 bytes in every constructor.
        /// </summary>
        public TElBuiltInRabbitSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
        {
        	FBlockSize = 16;
        	FKeySize = 16;
        }

        public TElBuiltInRabbitSymmetricCrypto(int AlgID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(Mode)
        {
            // 28705 is 0x7021 and is the only accepted ID; anything else throws.
            if (AlgID == 28705)
            {
                FBlockSize = 16;
                FKeySize = 16;
            }
            else
                throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
        }

        public TElBuiltInRabbitSymmetricCrypto(byte[] AlgOID, 
            [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : 
            base(AlgOID, Mode)
        {
            // Accepts only the Rabbit OID, and only with cmDefault or cmCBC; the OID is then
            // stored in FOID.
            if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RABBIT))
            {
                if ((Mode != TSBBuiltInSymmetricCryptoMode.cmDefault) && (Mode != TSBBuiltInSymmetricCryptoMode.cmCBC))
                    throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
                FOID = AlgOID;
                FBlockSize = 16;
                FKeySize = 16;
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

            internal static readonly TElBuiltInRabbitSymmetricCrypto.MetaClass instance =
                new TElBuiltInRabbitSymmetricCrypto.MetaClass();
            public static TElBuiltInRabbitSymmetricCrypto.MetaClass Instance { get { return instance; } }

            public override System.Type ActualType { get { return typeof(TElBuiltInRabbitSymmetricCrypto); } }

            public override object @new(
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInRabbitSymmetricCrypto(Mode); }
            public override object @new(byte[] AlgOID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInRabbitSymmetricCrypto(AlgOID, Mode); }
            public override object @new(int AlgID,
                [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode)
                { return new TElBuiltInRabbitSymmetricCrypto(AlgID, Mode); }

            /// <summary>
            /// Returns 16 and 16 for any OID, supported or not, so these values say nothing about
            /// support; support is reported only by IsAlgorithmSupported.
            /// </summary>
            protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
            {
                KeyLen = 16;
                BlockLen = 16;
            }
            /// <summary>
            /// Likewise ignores AlgID and always reports 16 and 16.
            /// </summary>
            protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
            {
                KeyLen = 16;
                BlockLen = 16;
            }
            protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
            {
                return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RABBIT);
            }
            protected internal override bool IsAlgorithmSupported(int AlgID)
            {
                // Accepts the same single ID as the integer constructor, written here in decimal.
                if (AlgID == 28705)
                    return true;
                return false;
            }
        }
    }
}
