/*
 * Builds three block ciphers on top of TElBuiltInSymmetricCrypto: a 16-byte-block cipher with 16,
 * 24 or 32-byte keys that calls SBAES, an 8-byte-block cipher that calls SBBlowfish, and a
 * 16-byte-block cipher that calls SBTwofish. Each class checks key material in SetKeyMaterial
 * before passing it to the base. It then builds a key schedule from FKeyMaterial.Value in
 * ExpandKeyForEncryption or ExpandKeyForDecryption, and transforms single blocks passed in as
 * 32-bit words. Constructors set block and key sizes from an integer algorithm ID, or from an OID
 * together with a mode. Each class has a nested MetaClass singleton that acts as its factory and
 * reports supported IDs, OIDs and default lengths; the class's static helpers forward to it.
 */
using System;
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInSym {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class TElBuiltInAESSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Only the schedule whose size matches FKeySize is filled by the expand methods; the block
		/// methods read that same one.
		/// </summary>
		protected uint[] FKey128;

		protected uint[] FKey192;

		protected uint[] FKey256;

		/// <summary>
		/// The IV must be empty or exactly one 16-byte block, and the key must be 16, 24 or 32
		/// bytes. A null array counts as length 0, so a null key is rejected. Nothing reaches the
		/// base unless both checks pass.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			int ivLen = ((Material.IV != null) ? ((System.Array) Material.IV).Length : 0);
			if (!(ivLen == 0 | ivLen == 16))
				throw new EElSymmetricCryptoError("Invalid key material");
			int keyLen = ((Material.Value != null) ? ((System.Array) Material.Value).Length : 0);
			if (!(keyLen == 16 | keyLen == 24 | keyLen == 32))
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}

		/// <summary>
		/// Chooses the round function by FKeySize. The matching expand method must already have run
		/// with the same FKeySize, because each branch reads its own schedule field.
		/// </summary>
		protected override void EncryptBlock16(ref uint B0, ref uint B1, ref uint B2, ref uint B3)
		{
			if (FKeySize == 16)
				SBAES.__Global.Encrypt128(ref B0, ref B1, ref B2, ref B3, FKey128);
			else if (FKeySize == 24)
				SBAES.__Global.Encrypt192(ref B0, ref B1, ref B2, ref B3, FKey192);
			else if (FKeySize == 32)
				SBAES.__Global.Encrypt256(ref B0, ref B1, ref B2, ref B3, FKey256);
		}

		protected override void DecryptBlock16(ref uint B0, ref uint B1, ref uint B2, ref uint B3)
		{
			if (FKeySize == 16)
				SBAES.__Global.Decrypt128(ref B0, ref B1, ref B2, ref B3, FKey128);
			else if (FKeySize == 24)
				SBAES.__Global.Decrypt192(ref B0, ref B1, ref B2, ref B3, FKey192);
			else if (FKeySize == 32)
				SBAES.__Global.Decrypt256(ref B0, ref B1, ref B2, ref B3, FKey256);
		}

		/// <summary>
		/// With FKeySize 24, for example, only FKey192 is built, from FKeyMaterial.Value.
		/// </summary>
		protected override void ExpandKeyForEncryption()
		{
			if (FKeySize == 16)
				SBAES.__Global.ExpandKeyForEncryption128(FKeyMaterial.Value, out FKey128);
			else if (FKeySize == 24)
				SBAES.__Global.ExpandKeyForEncryption192(FKeyMaterial.Value, out FKey192);
			else if (FKeySize == 32)
				SBAES.__Global.ExpandKeyForEncryption256(FKeyMaterial.Value, out FKey256);
		}

		/// <summary>
		/// Each decryption schedule is derived from the encryption schedule of the same size. The
		/// encryption expansion therefore runs first, and its output is then changed in place by
		/// the ref call.
		/// </summary>
		protected override void ExpandKeyForDecryption()
		{
			if (FKeySize == 16) {
				SBAES.__Global.ExpandKeyForEncryption128(FKeyMaterial.Value, out FKey128);
				SBAES.__Global.ExpandKeyForDecryption128(ref FKey128);
			}
			else if (FKeySize == 24) {
				SBAES.__Global.ExpandKeyForEncryption192(FKeyMaterial.Value, out FKey192);
				SBAES.__Global.ExpandKeyForDecryption192(ref FKey192);
			}
			else if (FKeySize == 32) {
				SBAES.__Global.ExpandKeyForEncryption256(FKeyMaterial.Value, out FKey256);
				SBAES.__Global.ExpandKeyForDecryption256(ref FKey256);
			}
		}

		/// <summary>
		/// Sets only the block size. FKeySize is left to the base class or to later code.
		/// </summary>
		public TElBuiltInAESSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			FBlockSize = 16;
		}

		/// <summary>
		/// Maps the integer ID to a key length: 28677 gives 16 bytes, 28678 gives 24 and 28679
		/// gives 32. Any other ID throws, and the message includes the number.
		/// </summary>
		public TElBuiltInAESSymmetricCrypto(int AlgID, [Optional()] [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			if (AlgID == 28677)
				FKeySize = 16;
			else if (AlgID == 28678)
				FKeySize = 24;
			else if (AlgID == 28679)
				FKeySize = 32;
			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
			FBlockSize = 16;
		}

		/// <summary>
		/// Accepts only the three OIDs compared below. For each, the mode must be cmDefault or
		/// cmCBC, otherwise the constructor throws. The OID is kept in FOID. An unknown OID throws
		/// with its text form from OIDToStr.
		/// </summary>
		public TElBuiltInAESSymmetricCrypto(byte[] AlgOID, [Optional()] [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			// CompareContent compares the bytes of the two arrays, so an equal OID held in a
			// different array still matches.
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES128_CBC)) {
				switch (Mode)
				{
					case TSBBuiltInSymmetricCryptoMode.cmDefault :
					case TSBBuiltInSymmetricCryptoMode.cmCBC :
						FOID = AlgOID;
						break;
					default :
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FKeySize = 16;
			}
			else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES192_CBC)) {
				switch (Mode)
				{
					case TSBBuiltInSymmetricCryptoMode.cmDefault :
					case TSBBuiltInSymmetricCryptoMode.cmCBC :
						FOID = AlgOID;
						break;
					default :
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FKeySize = 24;
			}
			else if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES256_CBC)) {
				switch (Mode)
				{
					case TSBBuiltInSymmetricCryptoMode.cmDefault :
					case TSBBuiltInSymmetricCryptoMode.cmCBC :
						FOID = AlgOID;
						break;
					default :
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FKeySize = 32;
			}
			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
			FBlockSize = 16;
		}

		/// <summary>
		/// Lets code that holds only a base-class reference reach this cipher's factory and its
		/// lookup methods.
		/// </summary>
		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <summary>
		/// These protected static helpers forward to the singleton, so the static and metaclass
		/// answers cannot differ.
		/// </summary>
		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInAESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInAESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltInAESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInAESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			internal static readonly TElBuiltInAESSymmetricCrypto.MetaClass instance = ((TElBuiltInAESSymmetricCrypto.MetaClass) (new TElBuiltInAESSymmetricCrypto.MetaClass()));

			protected internal MetaClass()
			{
			}
			
			public static TElBuiltInAESSymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInAESSymmetricCrypto);
				}
			}

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInAESSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInAESSymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInAESSymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Reports the key and block lengths for the OID. An unrecognized OID gives 0 for both
			/// instead of throwing, so callers must treat 0 as unsupported.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES128_CBC)) {
					KeyLen = 16;
					BlockLen = 16;
				}
				else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES192_CBC)) {
					KeyLen = 24;
					BlockLen = 16;
				}
				else if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_AES256_CBC)) {
					KeyLen = 32;
					BlockLen = 16;
				}
				else {
					KeyLen = 0;
					BlockLen = 0;
				}
			}

			/// <summary>
			/// Same table as the OID overload, keyed by the integer ID. For example, 28678 gives
			/// KeyLen 24 and BlockLen 16; an unknown ID gives 0 and 0.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				switch (AlgID)
				{
					case 28677 :
						KeyLen = 16;
						BlockLen = 16;
						return ;
					case 28678 :
						KeyLen = 24;
						BlockLen = 16;
						return ;
					case 28679 :
						KeyLen = 32;
						BlockLen = 16;
						return ;
					default :
						KeyLen = 0;
						BlockLen = 0;
						return ;
				}
			}

			/// <summary>
			/// The `|` operator is not short-circuiting, so all three comparisons run. The result
			/// is true when any one of them matches.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				if ((!SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES128_CBC) ? false : true) | (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES192_CBC) | SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_AES256_CBC)))
					return true;
					else
					return false;
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				if ((AlgID == 28677 ? true : false) | ((AlgID == 28678) | (AlgID == 28679)))
					return true;
					else
					return false;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class TElBuiltInBlowfishSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// Blowfish state built by Initialize from the key. The encrypt and decrypt paths share it,
		/// because the same initialization serves both directions.
		/// </summary>
		protected SBBlowfish.TSBBlowfishContext FContext;

		/// <summary>
		/// The IV must be empty or one 8-byte block, and the key length must be from 4 to 56 bytes
		/// inclusive. For example, a 3-byte key is rejected and a 56-byte key is accepted.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			int ivLen = ((Material.IV != null) ? ((System.Array) Material.IV).Length : 0);
			if (!(ivLen == 0 | ivLen == 8))
				throw new EElSymmetricCryptoError("Invalid key material");
			if (((Material.Value != null) ? ((System.Array) Material.Value).Length : 0) < 4 || ((Material.Value != null) ? ((System.Array) Material.Value).Length : 0) > 56)
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}

		/// <summary>
		/// Each word has its byte order reversed before and after the SBBlowfish call. The call
		/// then sees the words in the opposite byte order from the one this class receives them in.
		/// Example: 0x11223344 becomes 0x44332211. Doing the swap twice restores the original
		/// order.
		/// </summary>
		protected override void EncryptBlock8(ref uint B0, ref uint B1)
		{
			uint T0 = B0;
			uint T1 = B1;
			T0 = (T0 >> 24) | ((T0 >> 8) & 0x0000FF00u) | ((T0 << 8) & 0x00FF0000u) | (T0 << 24);
			T1 = (T1 >> 24) | ((T1 >> 8) & 0x0000FF00u) | ((T1 << 8) & 0x00FF0000u) | (T1 << 24);
			SBBlowfish.__Global.EncryptBlock(ref FContext, ref T0, ref T1);
			// The same swap converts the result back into the caller's word byte order.
			B0 = (T0 >> 24) | ((T0 >> 8) & 0x0000FF00u) | ((T0 << 8) & 0x00FF0000u) | (T0 << 24);
			B1 = (T1 >> 24) | ((T1 >> 8) & 0x0000FF00u) | ((T1 << 8) & 0x00FF0000u) | (T1 << 24);
		}

		/// <summary>
		/// Mirrors EncryptBlock8 with the same byte swaps around the decrypt call.
		/// </summary>
		protected override void DecryptBlock8(ref uint B0, ref uint B1)
		{
			uint T0 = B0;
			uint T1 = B1;
			T0 = (T0 >> 24) | ((T0 >> 8) & 0x0000FF00u) | ((T0 << 8) & 0x00FF0000u) | (T0 << 24);
			T1 = (T1 >> 24) | ((T1 >> 8) & 0x0000FF00u) | ((T1 << 8) & 0x00FF0000u) | (T1 << 24);
			SBBlowfish.__Global.DecryptBlock(ref FContext, ref T0, ref T1);
			B0 = (T0 >> 24) | ((T0 >> 8) & 0x0000FF00u) | ((T0 << 8) & 0x00FF0000u) | (T0 << 24);
			B1 = (T1 >> 24) | ((T1 >> 8) & 0x0000FF00u) | ((T1 << 8) & 0x00FF0000u) | (T1 << 24);
		}

		/// <summary>
		/// One initialization serves both directions. ExpandKeyForDecryption below does the same
		/// thing.
		/// </summary>
		protected override void ExpandKeyForEncryption()
		{
			SBBlowfish.__Global.Initialize(ref FContext, FKeyMaterial.Value);
		}

		protected override void ExpandKeyForDecryption()
		{
			SBBlowfish.__Global.Initialize(ref FContext, FKeyMaterial.Value);
		}

		/// <summary>
		/// Sets only the block size. Unlike the OID constructor, it assigns no key size.
		/// </summary>
		public TElBuiltInBlowfishSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			FBlockSize = 8;
		}

		/// <summary>
		/// 28688 is the only ID accepted. It sets the block size; any other ID throws.
		/// </summary>
		public TElBuiltInBlowfishSymmetricCrypto(int AlgID, [Optional()] [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			if (AlgID == 28688)
				FBlockSize = 8;
			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
		}
		
		/// <summary>
		/// This constructor passes AlgOID to the base constructor, unlike the AES one. Only the
		/// Blowfish CBC OID with cmDefault or cmCBC is accepted. The key size is set to 16 bytes,
		/// which is also the default that MetaClass reports.
		/// </summary>
		public TElBuiltInBlowfishSymmetricCrypto(byte[] AlgOID, [Optional()] [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(AlgOID, Mode)
		{
			if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_BLOWFISH_CBC)) {
				switch (Mode)
				{
					case TSBBuiltInSymmetricCryptoMode.cmDefault :
					case TSBBuiltInSymmetricCryptoMode.cmCBC :
						FOID = AlgOID;
						break;
					default :
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FBlockSize = 8;
				FKeySize = 16;
			}
			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInBlowfishSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInBlowfishSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltInBlowfishSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInBlowfishSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			internal static readonly TElBuiltInBlowfishSymmetricCrypto.MetaClass instance = ((TElBuiltInBlowfishSymmetricCrypto.MetaClass) (new TElBuiltInBlowfishSymmetricCrypto.MetaClass()));

			protected internal MetaClass()
			{
			}
			
			public static TElBuiltInBlowfishSymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInBlowfishSymmetricCrypto);
				}
			}

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInBlowfishSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInBlowfishSymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInBlowfishSymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Both overloads ignore their argument and always report a 16-byte key and an 8-byte
			/// block, even for IDs or OIDs that IsAlgorithmSupported rejects.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_BLOWFISH_CBC);
			}

			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				if (AlgID == 28688)
					return true;
					else
					return false;
			}
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal partial class TElBuiltInTwofishSymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		/// <summary>
		/// One expanded key built by ExpandKey. Both the encrypt and decrypt paths use it.
		/// </summary>
		protected SBTwofish.TTwofishExpandedKey FKey;

		/// <summary>
		/// Uses the same rules as the AES class: the IV is empty or 16 bytes, and the key is 16, 24
		/// or 32 bytes.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			int ivLen = ((Material.IV != null) ? ((System.Array) Material.IV).Length : 0);
			if (!(ivLen == 0 | ivLen == 16))
				throw new EElSymmetricCryptoError("Invalid key material");
			int keyLen = ((Material.Value != null) ? ((System.Array) Material.Value).Length : 0);
			if (!(keyLen == 16 | keyLen == 24 | keyLen == 32))
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}

		protected override void EncryptBlock16(ref uint B0, ref uint B1, ref uint B2, ref uint B3)
		{
			SBTwofish.__Global.EncryptBlock(FKey, ref B0, ref B1, ref B2, ref B3);
		}

		protected override void DecryptBlock16(ref uint B0, ref uint B1, ref uint B2, ref uint B3)
		{
			SBTwofish.__Global.DecryptBlock(FKey, ref B0, ref B1, ref B2, ref B3);
		}

		/// <summary>
		/// The encryption and decryption paths build the same expanded key. DecryptBlock reads the
		/// same FKey that EncryptBlock does.
		/// </summary>
		protected override void ExpandKeyForEncryption()
		{
			SBTwofish.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
		}

		protected override void ExpandKeyForDecryption()
		{
			SBTwofish.__Global.ExpandKey(FKeyMaterial.Value, ref FKey);
		}

		public TElBuiltInTwofishSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			FBlockSize = 16;
		}

		/// <summary>
		/// 28689 sets only the block size and leaves the key length open. 28694, 28695 and 28696
		/// also fix the key size at 16, 24 and 32 bytes. Any other ID throws.
		/// </summary>
		public TElBuiltInTwofishSymmetricCrypto(int AlgID, [Optional()] [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			if (AlgID == 28689)
				FBlockSize = 16;
			else if (AlgID == 28694) {
				FKeySize = 16;
				FBlockSize = 16;
			}
			else if (AlgID == 28695) {
				FKeySize = 24;
				FBlockSize = 16;
			}
			else if (AlgID == 28696) {
				FKeySize = 32;
				FBlockSize = 16;
			}
			else
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
		}

		/// <summary>
		/// Every OID is rejected here, and IsAlgorithmSupported(byte[]) returns false. Only the
		/// integer IDs reach this cipher.
		/// </summary>
		public TElBuiltInTwofishSymmetricCrypto(byte[] AlgOID, [Optional()] [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)] TSBBuiltInSymmetricCryptoMode Mode) : base(TSBBuiltInSymmetricCryptoMode.cmDefault)
		{
			throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInTwofishSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}

		protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			TElBuiltInTwofishSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}

		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return TElBuiltInTwofishSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}

		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return TElBuiltInTwofishSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
		{
			internal static readonly TElBuiltInTwofishSymmetricCrypto.MetaClass instance = ((TElBuiltInTwofishSymmetricCrypto.MetaClass) (new TElBuiltInTwofishSymmetricCrypto.MetaClass()));

			protected internal MetaClass()
			{
			}
			
			public static TElBuiltInTwofishSymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInTwofishSymmetricCrypto);
				}
			}

			public override object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInTwofishSymmetricCrypto(Mode);
			}

			public override object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInTwofishSymmetricCrypto(AlgOID, Mode);
			}

			public override object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInTwofishSymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Ignores the OID and always reports a 16-byte key with a 16-byte block.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 16;
			}

			/// <summary>
			/// For example, 28695 gives KeyLen 24 and BlockLen 16. For 28689 the key length is
			/// reported as 0, meaning not fixed, while the block length is still 16. Unknown IDs
			/// give 0 and 0.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				if (AlgID == 28694) {
					KeyLen = 16;
					BlockLen = 16;
				}
				else if (AlgID == 28695) {
					KeyLen = 24;
					BlockLen = 16;
				}
				else if (AlgID == 28696) {
					KeyLen = 32;
					BlockLen = 16;
				}
				else {
					KeyLen = 0;
					if (AlgID == 28689)
						BlockLen = 16;
						else
						BlockLen = 0;
				}
			}

			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return false;
			}

			/// <summary>
			/// True for exactly the four IDs that the integer constructor accepts.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				if ((((AlgID == 28689 ? true : false) | (AlgID == 28694)) | ((AlgID == 28695) | (AlgID == 28696))))
					return true;
					else
					return false;
			}
		}
	}
}
