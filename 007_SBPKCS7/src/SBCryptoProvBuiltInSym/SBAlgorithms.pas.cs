/*
 * Implements four ciphers with 8-byte blocks (CAST-128, RC2, single DES and triple DES) as
 * subclasses of TElBuiltInSymmetricCrypto, each supplying its own key-length check, key schedule
 * and single-block routines to the base class. SetKeyMaterial validates IV and key lengths before
 * passing the material to the base. The ExpandKeyFor overrides then build the round-key arrays
 * held in FKey fields, which EncryptBlock8 and DecryptBlock8 read on every block, so expansion
 * must come before any block call. Each cipher can be constructed from a mode alone, a numeric
 * algorithm ID or an OID, and the OID form allows only default or CBC mode. A nested singleton
 * MetaClass per cipher acts as a factory and answers support and default-length queries without
 * needing an instance.
 */
using System;
namespace SBCryptoProvBuiltInSym {
	internal partial class TElBuiltInCAST128SymmetricCrypto: TElBuiltInSymmetricCrypto {
		/// <summary>
		/// Rejects material unless the IV is absent or exactly 8 bytes and the key is exactly 16
		/// bytes. A null IV counts as length 0 and passes, while a null key counts as 0 and fails.
		/// The base class is only called once both checks pass, so it never receives a rejected
		/// key.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material) {
			if ((Material.IV == null ? 0 : Material.IV.Length) != 0 && (Material.IV == null ? 0 : Material.IV.Length) != 8)
				throw new EElSymmetricCryptoError("Invalid key material");
			if ((Material.Value == null ? 0 : Material.Value.Length) != 16)
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}

		/// <summary>
		/// Encrypts one 8-byte block, held as two 32-bit halves, in place. FKey is null until one
		/// of the ExpandKey overrides has run, so expansion must happen first.
		/// </summary>
		protected override void EncryptBlock8(ref uint B0, ref uint B1) {
			SBCAST128.__Global.Encrypt16(ref B0, ref B1, ref FKey);
		}

		/// <summary>
		/// Uses the same FKey schedule as encryption; the direction is chosen here by calling
		/// Decrypt16 instead of Encrypt16.
		/// </summary>
		protected override void DecryptBlock8(ref uint B0, ref uint B1) {
			SBCAST128.__Global.Decrypt16(ref B0, ref B1, ref FKey);
		}

		#pragma warning disable 1591
		
		/// <summary>
		/// Round-key array filled by SBCAST128 ExpandKey through its out parameter and shared by
		/// both block routines.
		/// </summary>
		protected uint[] FKey;
		
		#pragma warning restore 1591

		protected override void ExpandKeyForEncryption() {
			SBCAST128.__Global.ExpandKey( FKeyMaterial.Value, out FKey);
		}

		/// <summary>
		/// Identical to the encryption expansion, because this class keeps one schedule and picks
		/// the direction at block time.
		/// </summary>
		protected override void ExpandKeyForDecryption() {
			SBCAST128.__Global.ExpandKey( FKeyMaterial.Value, out FKey);
		}

		/// <summary>
		/// Mode-only constructor with no algorithm check. It fixes the 8-byte block and the 16-byte
		/// key that SetKeyMaterial later enforces.
		/// </summary>
		public TElBuiltInCAST128SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			FBlockSize = 8;
			FKeySize = 16;
		}

		/// <summary>
		/// Accepts only the numeric ID 28691, the same value IsAlgorithmSupported(int) tests; any
		/// other ID throws before the sizes are set. Mode is passed to the base without the
		/// default-or-CBC check that the OID constructor applies.
		/// </summary>
		public TElBuiltInCAST128SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(Mode) {
			if (AlgID != 28691)
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  AlgID));
			FBlockSize = 8;
			FKeySize = 16;
		}
		
		/// <summary>
		/// Accepts only the CAST5-CBC OID, and with it only default or CBC mode; for example, that
		/// OID with any other mode throws "Invalid cipher mode of operation". The base constructor
		/// has already run with AlgOID and Mode before these checks.
		/// </summary>
		public TElBuiltInCAST128SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(AlgOID, Mode) {
			if  (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAST5_CBC) == true ) {  
				switch (Mode) {
					case TSBBuiltInSymmetricCryptoMode.cmDefault:
					case TSBBuiltInSymmetricCryptoMode.cmCBC:
						break;
					default:
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FOID = AlgOID;
				FBlockSize = 8;
				FKeySize = 16;
			} else {
				// OIDToStr turns the rejected OID bytes into readable text for the error message.
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  SBUtils.__Global.OIDToStr(AlgOID)));
			}
		}

		/// <summary>
		/// Returns the shared singleton, so callers holding only a base-typed instance can create
		/// peers or query support for this cipher.
		/// </summary>
		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		/// <summary>
		/// These static helpers hide the base class versions and forward to the singleton, so
		/// static and MetaClass queries always give the same answers.
		/// </summary>
		new protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
			TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( OID, ref KeyLen, ref BlockLen);
		}

		new protected static void GetDefaultKeyAndBlockLengths( int AlgID, ref int KeyLen, ref int BlockLen) {
			TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( AlgID, ref KeyLen, ref BlockLen);
		}

		new protected static bool IsAlgorithmSupported(byte[] AlgOID) {
			return TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgOID);
		}

		new protected static bool IsAlgorithmSupported( int AlgID) {
			return TElBuiltInCAST128SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgID);
		}


        new public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
        {
			#pragma warning disable 1591
        	protected internal MetaClass():base() {}

        	/// <summary>
        	/// Created once when the type initialises; the Instance property exposes this same
        	/// object.
        	/// </summary>
        	internal static readonly MetaClass instance = new MetaClass();

        	public static MetaClass Instance
		    { 
		       get {
		          return instance;
		       }
            }

            public override Type ActualType
            {
				get
				{
					return typeof(TElBuiltInCAST128SymmetricCrypto);
				}

            }

			public override Object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(Mode);
			}

			public override Object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(AlgOID, Mode);
			}

			public override Object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInCAST128SymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Returns a 16-byte key and an 8-byte block without looking at the OID, so an
			/// unsupported identifier still gets these values. Callers that need validation must
			/// call IsAlgorithmSupported separately.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
				KeyLen = 16;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			/// <summary>
			/// True only when AlgOID matches the CAST5-CBC OID constant by CompareContent.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID) {
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_CAST5_CBC);
			}

			protected internal override  bool IsAlgorithmSupported(int AlgID) {
				return (AlgID == 28691);
			}

			#pragma warning restore 1591
        }

	} /*TElBuiltInCAST128SymmetricCrypto*/

	internal partial class TElBuiltInRC2SymmetricCrypto: TElBuiltInSymmetricCrypto {
		/// <summary>
		/// Requires an IV that is absent or exactly 8 bytes, and a key of 1 to 16 bytes inclusive.
		/// For example, a 5-byte key passes, while a 17-byte, empty or null key throws. RC2 is the
		/// only cipher here whose key length varies, and its constructors set no FKeySize.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material) {
			if ((Material.IV == null ? 0 : Material.IV.Length) != 0 && (Material.IV == null ? 0 : Material.IV.Length) != 8)
				throw new EElSymmetricCryptoError("Invalid key material");
			if ((Material.Value == null ? 0 : Material.Value.Length) < 1 || (Material.Value == null ? 0 : Material.Value.Length) > 16)
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}

		#pragma warning disable 1591
		
		/// <summary>
		/// Round-key table of 64 16-bit entries; ExpandKey replaces it through its out parameter.
		/// </summary>
		protected ushort[] FKey = new ushort[64];
		
		#pragma warning restore 1591
		
		/// <summary>
		/// Encrypts one block in place with the expanded RC2 table.
		/// </summary>
		protected override void EncryptBlock8(ref uint B0, ref uint B1) {
			SBRC2.__Global.Encrypt( ref B0, ref B1, FKey);
		}

		/// <summary>
		/// Uses the same FKey as encryption; only the SBRC2 routine called differs.
		/// </summary>
		protected override void DecryptBlock8(ref uint B0, ref uint B1) {
			SBRC2.__Global.Decrypt( ref B0, ref B1, FKey);
		}

		/// <summary>
		/// Builds the schedule from the raw key bytes in FKeyMaterial, whatever their length in the
		/// accepted range of 1 to 16.
		/// </summary>
		protected override void ExpandKeyForEncryption() {
			object KeyObj = FKey;
			SBUtils.__Global.SetLength( ref KeyObj , 64);
			FKey = KeyObj as ushort[];
			SBRC2.__Global.ExpandKey ( FKeyMaterial.Value, out FKey);
		}

		/// <summary>
		/// Same steps as the encryption expansion, because RC2 here picks the direction at block
		/// time.
		/// </summary>
		protected override void ExpandKeyForDecryption() {
			object KeyObj = FKey;
			SBUtils.__Global.SetLength( ref KeyObj , 64);
			FKey = KeyObj as ushort[];
			SBRC2.__Global.ExpandKey ( FKeyMaterial.Value, out FKey);
		}

		/// <summary>
		/// Fixes only the block size; the key length is left to the 1-to-16 range check in
		/// SetKeyMaterial.
		/// </summary>
		public TElBuiltInRC2SymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			FBlockSize = 8;
		}

		/// <summary>
		/// Accepts only the numeric ID 28676; Mode reaches the base without a check.
		/// </summary>
		public TElBuiltInRC2SymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(Mode) {
			if (AlgID != 28676)
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  AlgID));
			FBlockSize = 8;
		}
		
		/// <summary>
		/// Accepts only the RC2-CBC OID, with default or CBC mode; any other OID or mode throws.
		/// </summary>
		public TElBuiltInRC2SymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(AlgOID, Mode) {
			if  (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC2_CBC) == true ) {  
				switch (Mode) {
					case TSBBuiltInSymmetricCryptoMode.cmDefault:
					case TSBBuiltInSymmetricCryptoMode.cmCBC:
						break;
					default:
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FOID = AlgOID;
				FBlockSize = 8;
			} else {
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  SBUtils.__Global.OIDToStr(AlgOID)));
			}
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		new protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
			TElBuiltInRC2SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( OID, ref KeyLen, ref BlockLen);
		}

		new protected static void GetDefaultKeyAndBlockLengths( int AlgID, ref int KeyLen, ref int BlockLen) {
			TElBuiltInRC2SymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( AlgID, ref KeyLen, ref BlockLen);
		}

		new protected static bool IsAlgorithmSupported(byte[] AlgOID) {
			return TElBuiltInRC2SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgOID);
		}

		new protected static bool IsAlgorithmSupported( int AlgID) {
			return TElBuiltInRC2SymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgID);
		}


        new public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
        {
			#pragma warning disable 1591
        	protected internal MetaClass():base() {}

        	internal static readonly MetaClass instance = new MetaClass();

        	public static MetaClass Instance
		    { 
		       get {
		          return instance;
		       }
            }

            public override Type ActualType
            {
				get
				{
					return typeof(TElBuiltInRC2SymmetricCrypto);
				}

            }

			public override Object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC2SymmetricCrypto(Mode);
			}

			public override Object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC2SymmetricCrypto(AlgOID, Mode);
			}

			public override Object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInRC2SymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Reports 16 and 8 whatever the argument, even though SetKeyMaterial accepts any key
			/// from 1 to 16 bytes.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
				KeyLen = 16;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}

			/// <summary>
			/// True only when AlgOID matches the RC2-CBC OID constant by CompareContent.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID) {
				if (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_RC2_CBC))
					return true;
				else
					return false;
			}

			/// <summary>
			/// Numeric counterpart of the OID check, matching the ID required by the int
			/// constructor.
			/// </summary>
			protected internal override  bool IsAlgorithmSupported(int AlgID) {
				return (AlgID == 28676);
			}

			#pragma warning restore 1591
        }

#pragma warning restore 1591
	} /*TElBuiltInRC2SymmetricCrypto*/

	internal partial class TElBuiltInDESSymmetricCrypto: TElBuiltInSymmetricCrypto {
		/// <summary>
		/// Requires an IV that is absent or exactly 8 bytes, and a key of exactly 8 bytes; a null
		/// key counts as length 0 and throws.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material) {
			if ((Material.IV == null ? 0 : Material.IV.Length) != 0 && (Material.IV == null ? 0 : Material.IV.Length) != 8)
				throw new EElSymmetricCryptoError("Invalid key material");
			if ((Material.Value == null ? 0 : Material.Value.Length) != 8)
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}

		#pragma warning disable 1591
		
		/// <summary>
		/// Single schedule whose contents depend on which expansion, encryption or decryption, last
		/// wrote it.
		/// </summary>
		protected uint[] FKey;

		#pragma warning restore 1591
		
		/// <summary>
		/// Encrypts one block in place with FKey.
		/// </summary>
		protected override void EncryptBlock8(ref uint B0, ref uint B1) {
			SBDES.__Global.Encrypt( ref B0, ref B1, FKey);
		}

		/// <summary>
		/// Calls the same SBDES Encrypt routine as EncryptBlock8. In this class the two directions
		/// differ only in which expansion last filled FKey, so the matching ExpandKeyFor method
		/// must run before block calls.
		/// </summary>
		protected override void DecryptBlock8(ref uint B0, ref uint B1) {
			SBDES.__Global.Encrypt( ref B0, ref B1, FKey);
		}

		/// <summary>
		/// Expansion writes into FKey through the ref parameter.
		/// </summary>
		protected override void ExpandKeyForEncryption() {
			SBDES.__Global.ExpandKeyForEncryption( FKeyMaterial.Value, ref FKey);
		}

		protected override void ExpandKeyForDecryption() {
			SBDES.__Global.ExpandKeyForDecryption( FKeyMaterial.Value, ref FKey);
		}

		public TElBuiltInDESSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			FBlockSize = 8;
			FKeySize = 8;
		}

		/// <summary>
		/// Accepts only the numeric ID 28674; any other ID throws before the sizes are set.
		/// </summary>
		public TElBuiltInDESSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(Mode) {
			if (AlgID != 28674)
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  AlgID));
			FBlockSize = 8;
			FKeySize = 8;
		}
		
		/// <summary>
		/// Accepts only the DES-CBC OID, with default or CBC mode, and stores it in FOID.
		/// </summary>
		public TElBuiltInDESSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(AlgOID, Mode) {
			if  (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_CBC) == true ) {  
				switch (Mode) {
					case TSBBuiltInSymmetricCryptoMode.cmDefault:
					case TSBBuiltInSymmetricCryptoMode.cmCBC:
						break;
					default:
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FOID = AlgOID;
				FBlockSize = 8;
				FKeySize = 8;
			} else {
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  SBUtils.__Global.OIDToStr(AlgOID)));
			}
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		new protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
			TElBuiltInDESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( OID, ref KeyLen, ref BlockLen);
		}

		new protected static void GetDefaultKeyAndBlockLengths( int AlgID, ref int KeyLen, ref int BlockLen) {
			TElBuiltInDESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( AlgID, ref KeyLen, ref BlockLen);
		}

		new protected static bool IsAlgorithmSupported(byte[] AlgOID) {
			return TElBuiltInDESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgOID);
		}

		new protected static bool IsAlgorithmSupported( int AlgID) {
			return TElBuiltInDESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgID);
		}


        new public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
        {
			#pragma warning disable 1591
        	protected internal MetaClass():base() {}

        	internal static readonly MetaClass instance = new MetaClass();

        	public static MetaClass Instance
		    { 
		       get {
		          return instance;
		       }
            }

            public override Type ActualType
            {
				get
				{
					return typeof(TElBuiltInDESSymmetricCrypto);
				}

            }

			public override Object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInDESSymmetricCrypto(Mode);
			}

			public override Object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInDESSymmetricCrypto(AlgOID, Mode);
			}

			public override Object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltInDESSymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Reports an 8-byte key and an 8-byte block whatever the OID or ID.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
				KeyLen = 8;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 8;
				BlockLen = 8;
			}

			/// <summary>
			/// True only when AlgOID matches the DES-CBC OID constant by CompareContent.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID) {
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_CBC);
			}

			protected internal override  bool IsAlgorithmSupported(int AlgID) {
				return (AlgID == 28674);
			}

			#pragma warning restore 1591
        }

	} /*TElBuiltInDESSymmetricCrypto*/

	internal partial class TElBuiltIn3DESSymmetricCrypto: TElBuiltInSymmetricCrypto {
		/// <summary>
		/// Requires a key of exactly 24 bytes, which the expansions split into three 8-byte DES
		/// keys, and an IV that is absent or 8 bytes.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material) {
			if ((Material.IV == null ? 0 : Material.IV.Length) != 0 && (Material.IV == null ? 0 : Material.IV.Length) != 8)
				throw new EElSymmetricCryptoError("Invalid key material");
			if ((Material.Value == null ? 0 : Material.Value.Length) != 24)
				throw new EElSymmetricCryptoError("Invalid key material");
			base.SetKeyMaterial(Material);
		}
		
		/// <summary>
		/// Runs one EDE pass over the block using the three schedules.
		/// </summary>
		protected override void EncryptBlock8(ref uint B0, ref uint B1) {
			SBDES.__Global.EncryptEDE( ref B0, ref B1, FKey1, FKey2, FKey3);
		}

		/// <summary>
		/// Makes the same EncryptEDE call as encryption; ExpandKeyForDecryption is what reverses
		/// the effect, by loading the schedules in reverse order with their directions swapped.
		/// </summary>
		protected override void DecryptBlock8(ref uint B0, ref uint B1) {
			SBDES.__Global.EncryptEDE( ref B0, ref B1, FKey1, FKey2, FKey3);
		}

		/// <summary>
		/// Three single-DES schedules passed to EncryptEDE as first, second and third keys.
		/// </summary>
		protected uint[] FKey1;
		protected uint[] FKey2;
		protected uint[] FKey3;

		/// <summary>
		/// Splits the 24-byte key into bytes 0–7, 8–15 and 16–23. The first and third parts become
		/// encryption schedules and the second a decryption schedule; for a key K1|K2|K3 this gives
		/// FKey1=enc(K1), FKey2=dec(K2), FKey3=enc(K3).
		/// </summary>
		protected override void ExpandKeyForEncryption() {
			byte[] Key1, Key2, Key3;
			Key1 = SBUtils.__Global.SubArray(FKeyMaterial.Value, 0, 8);
			Key2 = SBUtils.__Global.SubArray(FKeyMaterial.Value, 8, 8);
			Key3 = SBUtils.__Global.SubArray(FKeyMaterial.Value, 16, 8);
			SBDES.__Global.ExpandKeyForEncryption( Key1, ref FKey1);
			SBDES.__Global.ExpandKeyForDecryption( Key2, ref FKey2);
			SBDES.__Global.ExpandKeyForEncryption( Key3, ref FKey3);
		}

		/// <summary>
		/// Reverses both the key order and each direction: FKey1=dec(K3), FKey2=enc(K2),
		/// FKey3=dec(K1). This lets DecryptBlock8 reuse the EncryptEDE call unchanged.
		/// </summary>
		protected override void ExpandKeyForDecryption() {
			byte[] Key1, Key2, Key3;
			Key1 = SBUtils.__Global.SubArray(FKeyMaterial.Value, 0, 8);
			Key2 = SBUtils.__Global.SubArray(FKeyMaterial.Value, 8, 8);
			Key3 = SBUtils.__Global.SubArray(FKeyMaterial.Value, 16, 8);
			SBDES.__Global.ExpandKeyForDecryption( Key3, ref FKey1);
			SBDES.__Global.ExpandKeyForEncryption( Key2, ref FKey2);
			SBDES.__Global.ExpandKeyForDecryption( Key1, ref FKey3);
		}

		/// <summary>
		/// Fixes an 8-byte block and a 24-byte key to match the length check in SetKeyMaterial.
		/// </summary>
		public TElBuiltIn3DESSymmetricCrypto(TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			FBlockSize = 8;
			FKeySize = 24;
		}

		/// <summary>
		/// Accepts only the numeric ID 28675; any other ID throws before the sizes are set.
		/// </summary>
		public TElBuiltIn3DESSymmetricCrypto(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(Mode) {
			if (AlgID != 28675)
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  AlgID));
			FBlockSize = 8;
			FKeySize = 24;
		}
		
		/// <summary>
		/// Unlike the other OID constructors, this one passes cmCBC to the base instead of AlgOID
		/// and Mode. Mode is still checked to be default or CBC, and the OID must be DES-EDE3-CBC.
		/// </summary>
		public TElBuiltIn3DESSymmetricCrypto(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault): base(TSBBuiltInSymmetricCryptoMode.cmCBC) {
			if  (SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_EDE3_CBC) == true ) {  
				switch (Mode) {
					case TSBBuiltInSymmetricCryptoMode.cmDefault:
					case TSBBuiltInSymmetricCryptoMode.cmCBC:
						break;
					default:
						throw new EElSymmetricCryptoError("Invalid cipher mode of operation");
				}
				FOID = AlgOID;
				FBlockSize = 8;
				FKeySize = 24;
			} else {
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})",  SBUtils.__Global.OIDToStr(AlgOID)));
			}
		}

		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		new protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
			TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( OID, ref KeyLen, ref BlockLen);
		}

		new protected static void GetDefaultKeyAndBlockLengths( int AlgID, ref int KeyLen, ref int BlockLen) {
			TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths( AlgID, ref KeyLen, ref BlockLen);
		}

		new protected static bool IsAlgorithmSupported(byte[] AlgOID) {
			return TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgOID);
		}

		new protected static bool IsAlgorithmSupported( int AlgID) {
			return TElBuiltIn3DESSymmetricCrypto.MetaClass.instance.IsAlgorithmSupported( AlgID);
		}


        new public class MetaClass: TElBuiltInSymmetricCrypto.MetaClass
        {
			#pragma warning disable 1591
        	protected internal MetaClass():base() {}

        	internal static readonly MetaClass instance = new MetaClass();

        	public static MetaClass Instance
		    { 
		       get {
		          return instance;
		       }
            }

            public override Type ActualType
            {
				get
				{
					return typeof(TElBuiltIn3DESSymmetricCrypto);
				}

            }

			public override Object @new(TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltIn3DESSymmetricCrypto(Mode);
			}

			public override Object @new(byte[] AlgOID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltIn3DESSymmetricCrypto(AlgOID, Mode);
			}

			public override Object @new(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
			{
				return new TElBuiltIn3DESSymmetricCrypto(AlgID, Mode);
			}

			/// <summary>
			/// Reports a 24-byte key and an 8-byte block whatever the OID or ID.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen) {
				KeyLen = 24;
				BlockLen = 8;
			}

			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 24;
				BlockLen = 8;
			}

			/// <summary>
			/// True only when AlgOID matches the DES-EDE3-CBC OID constant by CompareContent.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID) {
				return SBUtils.__Global.CompareContent(AlgOID, SBConstants.__Global.SB_OID_DES_EDE3_CBC);
			}

			/// <summary>
			/// Numeric counterpart of the OID check, matching the ID required by the int
			/// constructor.
			/// </summary>
			protected internal override  bool IsAlgorithmSupported(int AlgID) {
				return (AlgID == 28675);
			}

			#pragma warning restore 1591
        }

	} /*TElBuiltIn3DESSymmetricCrypto*/
}
