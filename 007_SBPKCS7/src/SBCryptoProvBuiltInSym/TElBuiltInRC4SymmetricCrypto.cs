using System;
using SBRC4;

namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// RC4 as a built-in stream cipher; SkipKeystreamBytes keystream bytes are dropped after each key setup.
	/// </summary>
	internal class TElBuiltInRC4SymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		protected TRC4Context FContext;

		public int SkipKeystreamBytes;

		protected override void ExpandKeyForEncryption()
		{
			SBRC4.__Global.Initialize(ref FContext, FKeyMaterial.Value);
			if (SkipKeystreamBytes > 0)
			{
				byte[] skip = new byte[SkipKeystreamBytes];
				SBRC4.__Global.Encrypt(ref FContext, skip, ref skip, (uint)SkipKeystreamBytes);
			}
		}

		protected override void ExpandKeyForDecryption()
		{
			ExpandKeyForEncryption();
		}

		protected override void EncryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			byte[] inb = SBUtils.__Global.CloneBuffer(Buffer, Index, Size), outb = new byte[Size];
			SBRC4.__Global.Encrypt(ref FContext, inb, ref outb, (uint)Size);
			Array.Copy(outb, 0, OutBuffer, OutIndex, Size);
		}

		protected override void DecryptStreamBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex, int Size)
		{
			EncryptStreamBlock(Buffer, Index, ref OutBuffer, OutIndex, Size);
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public TElBuiltInRC4SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			if (!MetaClass.instance.IsAlgorithmSupported(AlgID))
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
		}

		public TElBuiltInRC4SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
			if (!MetaClass.instance.IsAlgorithmSupported(AlgOID))
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
			FOID = AlgOID;
		}

		public TElBuiltInRC4SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault) : base(Mode)
		{
		}

		public new class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			protected internal MetaClass()
			{
			}

			internal static readonly MetaClass instance = new MetaClass();

			public static new MetaClass Instance
			{
				get { return instance; }
			}

			public override Type ActualType
			{
				get { return typeof(TElBuiltInRC4SymmetricCrypto); }
			}

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC4SymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC4SymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC4SymmetricCrypto(AlgID, Mode);
			}

			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 1;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 1;
			}

			protected internal override bool GetIsStreamCipher()
			{
				return true;
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC4);
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				return AlgID == SBConstants.__Global.SB_ALGORITHM_CNT_RC4;
			}
		}
	}
}
