/*
 * Five concrete cipher classes (CAST-128, RC2, RC4, DES and triple DES) sit on TElSymmetricCrypto
 * and add mostly construction and type lookup; the cipher work itself stays in the base class and
 * the crypto provider passed in. Each class has a fixed integer identifier, used by the
 * constructors that receive none; the other constructors pass the caller's identifier or OID,
 * mode, provider manager and provider straight to the matching base constructor. Each class also
 * has one nested MetaClass object, returned by GetMetaClass. It reports the concrete type and has
 * an @new overload for every constructor, so code holding only a base MetaClass can create the
 * right subclass. Only the RC4 class keeps extra state: a keystream-skip count that Init sets back
 * to zero.
 */
using System;
using SBCryptoProv;

namespace SBSymmetricCrypto
{
	/// <summary>
	/// Auto layout lets the runtime order fields as it likes. The class declares no fields of its
	/// own, so this affects only what it inherits.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	public class TElCAST128SymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// The parameterless form passes 28691 as the identifier argument, with cmDefault mode and
		/// no provider. 28691 is also the value the two-argument constructor below writes straight
		/// into FAlgID, so both paths name the same identifier.
		/// </summary>
		public TElCAST128SymmetricCrypto() : base(28691, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		/// <summary>
		/// This class does not check that AlgID belongs to CAST-128. The value goes to the base
		/// constructor unchanged, so a caller can build this type under any identifier.
		/// </summary>
		public TElCAST128SymmetricCrypto(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		/// <summary>
		/// The OID bytes go to the base constructor as given; this class neither copies nor
		/// inspects the array.
		/// </summary>
		public TElCAST128SymmetricCrypto(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		/// <summary>
		/// The base overload called here takes no identifier, so FAlgID is set in the body. That
		/// assignment runs only after the base constructor has returned.
		/// </summary>
		public TElCAST128SymmetricCrypto([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			// Same value as the parameterless constructor uses. Change both together or the two
			// construction paths will disagree.
			FAlgID = 28691;
		}
		
		/// <summary>
		/// The three Manager overloads repeat the shapes above with a provider manager added. The
		/// manager is passed through untouched.
		/// </summary>
		public TElCAST128SymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElCAST128SymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElCAST128SymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Returns the shared singleton rather than a new object. Every CAST-128 instance therefore
		/// reports the same metaclass reference, and comparing references is enough to tell the
		/// concrete class.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElCAST128SymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// 'new' hides the base nested type's name, so TElCAST128SymmetricCrypto.MetaClass means
		/// this class. Because it derives from the base MetaClass, it still fits wherever a base
		/// metaclass is expected.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
			/// <summary>
			/// Not public: code outside the assembly and its subclasses cannot create more of
			/// these, and the static field below is the copy that Instance and GetMetaClass hand
			/// out.
			/// </summary>
			protected internal MetaClass()
			{
			}
			
			public static TElCAST128SymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Static readonly, so the type initializer creates it once. Instance and GetMetaClass
			/// both return this same object.
			/// </summary>
			internal static readonly TElCAST128SymmetricCrypto.MetaClass instance = new TElCAST128SymmetricCrypto.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElCAST128SymmetricCrypto);
				}
			}

			public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(Mode, Manager, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}
			
			/// <summary>
			/// Routes to the two-argument constructor, the one that sets FAlgID in its body instead
			/// of passing an identifier to the base.
			/// </summary>
			public override object @new([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(Mode, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}
			
			public override object @new(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElCAST128SymmetricCrypto(AlgID, Mode, CryptoProvider);
			}
			
			/// <summary>
			/// Gives an instance with identifier 28691, cmDefault mode and a null provider, the
			/// same as calling the parameterless constructor directly.
			/// </summary>
			public override object @new()
			{
				return new TElCAST128SymmetricCrypto();
			}
		}
	}
	
	/// <summary>
	/// RC2 follows the CAST-128 layout line for line; only the identifier and the types named in
	/// the factory methods differ.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	public class TElRC2SymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// The RC2 identifier is 28676. It is passed to the base here and written into FAlgID by
		/// the two-argument constructor below.
		/// </summary>
		public TElRC2SymmetricCrypto() : base(28676, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		/// <summary>
		/// The caller's AlgID is forwarded without checking it against 28676.
		/// </summary>
		public TElRC2SymmetricCrypto(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		public TElRC2SymmetricCrypto(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		/// <summary>
		/// The base overload gets only mode and provider; the identifier is stored after the base
		/// constructor returns.
		/// </summary>
		public TElRC2SymmetricCrypto([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28676;
		}
		
		/// <summary>
		/// Manager is forwarded unchanged, together with the caller's identifier.
		/// </summary>
		public TElRC2SymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElRC2SymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElRC2SymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Every RC2 instance returns the same static metaclass object.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElRC2SymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// Hides the base MetaClass name inside this class. It derives from the base metaclass, so
		/// it can be held through a base reference.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass()
			{
			}
			
			public static TElRC2SymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Created once by the type initializer; Instance and GetMetaClass both return it.
			/// </summary>
			internal static readonly TElRC2SymmetricCrypto.MetaClass instance = new TElRC2SymmetricCrypto.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElRC2SymmetricCrypto);
				}
			}

			/// <summary>
			/// Like every overload in this group, it forwards its arguments unchanged to the
			/// constructor with the same parameter list.
			/// </summary>
			public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(Mode, Manager, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(Mode, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}
			
			public override object @new(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC2SymmetricCrypto(AlgID, Mode, CryptoProvider);
			}
			
			/// <summary>
			/// Yields identifier 28676, cmDefault mode and a null provider.
			/// </summary>
			public override object @new()
			{
				return new TElRC2SymmetricCrypto();
			}
		}
	}
	
	/// <summary>
	/// RC4 adds one stored setting to the common pattern and forces the mode in one constructor.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	public class TElRC4SymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// Number of keystream bytes to skip. The getter and setter pass it through as-is: negative
		/// or very large values are stored unchanged, since nothing here limits the range.
		/// </summary>
		private int FSkipKeystreamBytes;

		private int GetSkipKeystreamBytes()
		{
			return FSkipKeystreamBytes;
		}

		private void SetSkipKeystreamBytes(int Value)
		{
			FSkipKeystreamBytes = Value;
		}
		
		/// <summary>
		/// Calls the base Init first, then zeroes the skip count, so a value set before Init runs
		/// does not survive it.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			// Zero means no bytes are skipped: a reset instance starts with the skip setting off.
			FSkipKeystreamBytes = 0;
		}

		/// <summary>
		/// The RC4 identifier is 28673, used here and again in the two-argument constructor.
		/// </summary>
		public TElRC4SymmetricCrypto() : base(28673, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		/// <summary>
		/// Unlike the two-argument constructor, this one and the OID and Manager forms keep
		/// whatever Mode the caller passes.
		/// </summary>
		public TElRC4SymmetricCrypto(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		public TElRC4SymmetricCrypto(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		/// <summary>
		/// Both the identifier and the mode are set after the base constructor returns.
		/// </summary>
		public TElRC4SymmetricCrypto([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28673;
			// Whatever Mode the caller passed is replaced: if the caller asks for cmCBC, FMode
			// ends up cmDefault.
			FMode = TSBSymmetricCryptoMode.cmDefault;
		}
		
		/// <summary>
		/// Caller's identifier and mode are forwarded as they are, with no forcing to cmDefault.
		/// </summary>
		public TElRC4SymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElRC4SymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElRC4SymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}
		
		/// <summary>
		/// Adds no behaviour of its own: encryption setup is exactly the base class's, and nothing
		/// here reads SkipKeystreamBytes.
		/// </summary>
		public override void InitializeEncryption()
		{
			base.InitializeEncryption();
		}
		
		/// <summary>
		/// Like InitializeEncryption, this only defers to the base class.
		/// </summary>
		public override void InitializeDecryption()
		{
			base.InitializeDecryption();
		}

		/// <summary>
		/// Returns the single static RC4 metaclass object.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElRC4SymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// Public view of FSkipKeystreamBytes, read and written through the private accessors.
		/// Setting it after Init has run keeps the new value until the next Init call.
		/// </summary>
		public int SkipKeystreamBytes
		{
			get
			{
				TElRC4SymmetricCrypto self = this;
				return self.GetSkipKeystreamBytes();
			}
			set
			{
				TElRC4SymmetricCrypto self = this;
				self.SetSkipKeystreamBytes(value);
			}
		}

		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass()
			{
			}
			
			public static TElRC4SymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Created once by the type initializer; Instance and GetMetaClass both return this
			/// object.
			/// </summary>
			internal static readonly TElRC4SymmetricCrypto.MetaClass instance = new TElRC4SymmetricCrypto.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElRC4SymmetricCrypto);
				}
			}

			/// <summary>
			/// Forwards to the mode/manager/provider constructor. That constructor keeps the
			/// caller's mode and leaves FAlgID untouched in its own body.
			/// </summary>
			public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(Mode, Manager, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}
			
			/// <summary>
			/// Goes through the two-argument constructor, so the mode argument has no effect: the
			/// result is always in cmDefault mode with identifier 28673.
			/// </summary>
			public override object @new([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(Mode, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}
			
			public override object @new(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElRC4SymmetricCrypto(AlgID, Mode, CryptoProvider);
			}
			
			/// <summary>
			/// Produces an instance with identifier 28673, cmDefault mode and no provider.
			/// </summary>
			public override object @new()
			{
				return new TElRC4SymmetricCrypto();
			}
		}
	}
	
	/// <summary>
	/// Single DES wrapper with the same shape as CAST-128 and RC2.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	public class TElDESSymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// The DES identifier is 28674, supplied to the base here.
		/// </summary>
		public TElDESSymmetricCrypto() : base(28674, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		/// <summary>
		/// The identifier is forwarded unchecked, so this type can be built under a non-DES
		/// identifier.
		/// </summary>
		public TElDESSymmetricCrypto(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		public TElDESSymmetricCrypto(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		/// <summary>
		/// 28674 is written into FAlgID after the base constructor returns, because this base
		/// overload has no identifier parameter.
		/// </summary>
		public TElDESSymmetricCrypto([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28674;
		}
		
		/// <summary>
		/// Manager forms forward every argument unchanged.
		/// </summary>
		public TElDESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElDESSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TElDESSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Returns the shared DES metaclass, the same reference for every instance.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElDESSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// Hides the base MetaClass name and inherits from it, so this metaclass can be held as a
		/// base metaclass.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass()
			{
			}
			
			public static TElDESSymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Created once by the type initializer; Instance and GetMetaClass both return it.
			/// </summary>
			internal static readonly TElDESSymmetricCrypto.MetaClass instance = new TElDESSymmetricCrypto.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElDESSymmetricCrypto);
				}
			}

			/// <summary>
			/// Each overload matches a constructor parameter for parameter and returns the new
			/// object as object.
			/// </summary>
			public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDESSymmetricCrypto(Mode, Manager, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDESSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDESSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDESSymmetricCrypto(Mode, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDESSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}
			
			public override object @new(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TElDESSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}
			
			/// <summary>
			/// Produces identifier 28674, cmDefault mode and a null provider.
			/// </summary>
			public override object @new()
			{
				return new TElDESSymmetricCrypto();
			}
		}
	}
	
	/// <summary>
	/// Triple DES wrapper; only the identifier and the named types differ from the DES class above.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
	public class TEl3DESSymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// The triple DES identifier is 28675. It is separate from the DES value 28674, so the two
		/// classes can be told apart by identifier.
		/// </summary>
		public TEl3DESSymmetricCrypto() : base(28675, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}
		
		/// <summary>
		/// The caller-supplied identifier replaces 28675 entirely. Nothing here checks it.
		/// </summary>
		public TEl3DESSymmetricCrypto(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}
		
		public TEl3DESSymmetricCrypto(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}
		
		/// <summary>
		/// The identifier is assigned in the body because this base overload does not accept one.
		/// </summary>
		public TEl3DESSymmetricCrypto([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28675;
		}
		
		/// <summary>
		/// Passes the manager and provider through unchanged along with the caller's identifier.
		/// </summary>
		public TEl3DESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TEl3DESSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}
		
		public TEl3DESSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Returns the single triple DES metaclass object.
		/// </summary>
		public override TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TEl3DESSymmetricCrypto.MetaClass.instance;
		}

		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElSymmetricCrypto.MetaClass
		{
			protected internal MetaClass()
			{
			}
			
			public static TEl3DESSymmetricCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// Created once by the type initializer; Instance and GetMetaClass both return it.
			/// </summary>
			internal static readonly TEl3DESSymmetricCrypto.MetaClass instance = new TEl3DESSymmetricCrypto.MetaClass();
			
			/// <summary>
			/// Reports TEl3DESSymmetricCrypto as the type its factory methods build.
			/// </summary>
			public override Type ActualType
			{
				get
				{
					return typeof(TEl3DESSymmetricCrypto);
				}
			}

			/// <summary>
			/// Forwards to the mode/manager/provider constructor without adding any argument.
			/// </summary>
			public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TEl3DESSymmetricCrypto(Mode, Manager, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TEl3DESSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
			{
				return new TEl3DESSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}
			
			public override object @new([global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TEl3DESSymmetricCrypto(Mode, CryptoProvider);
			}
			
			public override object @new(byte[] AlgOID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TEl3DESSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}
			
			public override object @new(int AlgID, [global::System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
			{
				return new TEl3DESSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}
			
			/// <summary>
			/// Produces identifier 28675, cmDefault mode and a null provider.
			/// </summary>
			public override object @new()
			{
				return new TEl3DESSymmetricCrypto();
			}
		}
	}
}
