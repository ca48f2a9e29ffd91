/*
 * Builds symmetric cipher objects after checking that a crypto provider supports the requested
 * algorithm and mode, and declares four thin cipher subclasses, each with its own metaclass. The
 * factory keeps an optional explicit provider and an optional provider manager. Every method
 * resolves them in the same order: the explicit provider first, then the explicit manager, then
 * the global default manager. Callers should set CryptoProvider or CryptoProviderManager before
 * calling the factory, since each call reads the fields afresh. Each subclass pairs its
 * constructors with a singleton MetaClass whose @new overloads call those constructors, so
 * instances can be created through the metaclass without naming the concrete type.
 */
using System;
using System.Runtime.InteropServices;

namespace SBSymmetricCrypto
{
	/// <summary>
	/// Stateless apart from the two selection fields; it holds no reference to any cipher it has
	/// created.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSymmetricCryptoFactory
	{
		/// <summary>
		/// When non-null, this provider is used directly and no manager is consulted in any method
		/// of the factory.
		/// </summary>
		private SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
		/// <summary>
		/// Consulted only while FCryptoProvider is null; if this is also null, the global
		/// DefaultCryptoProviderManager() is used instead.
		/// </summary>
		private SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		/// <summary>
		/// Both fields start null, so a new factory resolves everything through the global default
		/// manager until a property is set.
		/// </summary>
		public TElSymmetricCryptoFactory()
		{
		}

		/// <summary>
		/// Looks up a provider for the OID and the converted mode, confirms support, and returns a
		/// cipher object, or null when no provider is found or the chosen one rejects the
		/// algorithm.
		/// </summary>
		public TElSymmetricCrypto CreateInstance(byte[] OID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode)
		{
			SBCryptoProv.TElCustomCryptoProvider LProv;
			// An explicit provider is taken as is, without a GetSuitableProvider search; the
			// support check below is the only test it gets.
			if (FCryptoProvider != null)
			{
				LProv = FCryptoProvider;
			}
			else
			{
				if (FCryptoProviderManager == null)
				{
					// An empty buffer goes in as the second argument, and the mode is passed
					// through ConvertSymmetricCryptoMode so the provider sees its own mode value.
					LProv = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(OID, SBUtils.__Global.EmptyBuffer, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(Mode));
				}
				else
				{
					LProv = FCryptoProviderManager.GetSuitableProvider(OID, SBUtils.__Global.EmptyBuffer, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(Mode));
				}
			}
			// The support check runs again on the selected provider, whichever way it was found.
			// Failure gives null rather than an exception, so callers must test the result.
			if (LProv != null && LProv.IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(Mode)))
			{
				// CompareContent compares the bytes of the OID with SB_OID_RC4, so an equal OID
				// held in a different array still matches.
				if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RC4))
				{
					return new SBSymmetricCrypto.TElRC4SymmetricCrypto(OID, Mode, FCryptoProvider);
				}
				else
				{
					return new SBSymmetricCrypto.TElSymmetricCrypto(OID, Mode, FCryptoProvider);
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Integer-ID variant of CreateInstance. Unlike the OID overload, it hands both the manager
		/// it used and the provider it found to the new object's constructor.
		/// </summary>
		public TElSymmetricCrypto CreateInstance(int Alg, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode)
		{
			SBCryptoProv.TElCustomCryptoProvider LProv;
			// Stays null when an explicit provider is set, so the created object then receives a
			// null manager.
			SBCryptoProv.TElCustomCryptoProviderManager LManager = null;
			if (FCryptoProvider != null)
			{
				LProv = FCryptoProvider;
			}
			else
			{
				if (FCryptoProviderManager == null)
				{
					LManager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
				}
				else
				{
					LManager = FCryptoProviderManager;
				}
				LProv = LManager.GetSuitableProvider(Alg, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(Mode));
			}
			if (LProv != null && LProv.IsAlgorithmSupported(Alg, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(Mode)))
			{
				// 28673 is the only ID that yields TElRC4SymmetricCrypto. Every other supported
				// ID, including those fixed by the subclasses below, gets a plain
				// TElSymmetricCrypto.
				if (Alg == 28673)
				{
					return new SBSymmetricCrypto.TElRC4SymmetricCrypto(Alg, Mode, LManager, LProv);
				}
				else
				{
					return new SBSymmetricCrypto.TElSymmetricCrypto(Alg, Mode, LManager, LProv);
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Asks the provider or manager directly, without GetSuitableProvider, using the same
		/// precedence. The mode argument is 0 rather than a converted mode.
		/// </summary>
		public bool IsAlgorithmSupported(byte[] OID)
		{
			if (FCryptoProvider != null)
			{
				return FCryptoProvider.IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, 0);
			}
			else if (FCryptoProviderManager != null)
			{
				return FCryptoProviderManager.IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, 0);
			}
			else
			{
				return SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, 0);
			}
		}

		/// <summary>
		/// Integer-ID counterpart of the OID check, passing 0 as the mode.
		/// </summary>
		public bool IsAlgorithmSupported(int Alg)
		{
			if (FCryptoProvider != null)
			{
				return FCryptoProvider.IsAlgorithmSupported(Alg, 0);
			}
			else if (FCryptoProviderManager != null)
			{
				return FCryptoProviderManager.IsAlgorithmSupported(Alg, 0);
			}
			else
			{
				return SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(Alg, 0);
			}
		}

		/// <summary>
		/// Resolves a provider for the ID with mode 0, then reads two integer properties from it
		/// into the ref arguments. Both arguments are overwritten, whatever they held on entry, and
		/// true is returned once both are read.
		/// </summary>
		public bool GetDefaultKeyAndBlockLengths(int Alg, ref int KeyLen, ref int BlockLen)
		{
			SBCryptoProv.TElCustomCryptoProvider LProv;
			if (FCryptoProvider != null)
			{
				LProv = FCryptoProvider;
			}
			else
			{
				SBCryptoProv.TElCustomCryptoProviderManager LManager;
				if (FCryptoProviderManager != null)
				{
					LManager = FCryptoProviderManager;
				}
				else
				{
					LManager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
				}
				// Mode 0 is used here; the factory offers no way to pass a specific mode to this
				// lookup.
				LProv = LManager.GetSuitableProvider(Alg, 0);
			}
			// The provider returns the property as a byte buffer. GetIntegerPropFromBuffer turns
			// it into an int, with 0 passed as its second argument.
			KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(LProv.GetAlgorithmProperty(Alg, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			// Same conversion for the block size property; the key and block lookups are
			// independent calls to the same provider.
			BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(LProv.GetAlgorithmProperty(Alg, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			return true;
		}

		/// <summary>
		/// OID variant of the length lookup. It uses the same provider precedence, the empty second
		/// buffer and mode 0 as IsAlgorithmSupported(byte[]).
		/// </summary>
		public bool GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			SBCryptoProv.TElCustomCryptoProvider LProv;
			if (FCryptoProvider != null)
			{
				LProv = FCryptoProvider;
			}
			else
			{
				SBCryptoProv.TElCustomCryptoProviderManager LManager;
				if (FCryptoProviderManager != null)
				{
					LManager = FCryptoProviderManager;
				}
				else
				{
					LManager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
				}
				// The manager search here uses the OID with an empty buffer and mode 0, the same
				// arguments the property reads below pass.
				LProv = LManager.GetSuitableProvider(OID, SBUtils.__Global.EmptyBuffer, 0);
			}
			KeyLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(LProv.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE), 0);
			BlockLen = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(LProv.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE), 0);
			return true;
		}

		/// <summary>
		/// Setting this makes every later factory call ignore CryptoProviderManager until it is set
		/// back to null.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
		{
			get
			{
				return FCryptoProvider;
			}
			set
			{
				FCryptoProvider = value;
			}
		}

		/// <summary>
		/// Takes effect only while CryptoProvider is null.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				FCryptoProviderManager = value;
			}
		}
	}

	/// <summary>
	/// Subclass whose parameterless and (Mode, CryptoProvider) constructors fix the algorithm ID at
	/// 28677. The other constructors forward the given ID or OID unchanged, so an instance of this
	/// type can carry a different algorithm.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElAESSymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// Passes the fixed ID, the default mode and a null provider to the base constructor.
		/// </summary>
		public TElAESSymmetricCrypto() : base(28677, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}

		public TElAESSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}

		public TElAESSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}

		/// <summary>
		/// The base overload called here takes no algorithm ID, so FAlgID is assigned after the
		/// base constructor has run.
		/// </summary>
		public TElAESSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28677;
		}

		/// <summary>
		/// Unlike the (Mode, CryptoProvider) overload, this constructor and the (Mode, Manager,
		/// CryptoProvider) one below do not assign FAlgID here.
		/// </summary>
		public TElAESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}

		public TElAESSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}

		public TElAESSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Returns this subclass's singleton so the object reports its own metaclass rather than
		/// the base one.
		/// </summary>
		public override SBSymmetricCrypto.TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElAESSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// Declared with new to hide the base nested MetaClass. It derives from it, so it can still
		/// be returned wherever the base metaclass type is expected.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElSymmetricCrypto.MetaClass
		{
            /// <summary>
            /// Created once during type initialisation and shared by every caller of GetMetaClass
            /// and Instance.
            /// </summary>
            internal static readonly TElAESSymmetricCrypto.MetaClass instance = new TElAESSymmetricCrypto.MetaClass();
            public static MetaClass Instance
            {
				get { return instance; }
            }

            /// <summary>
            /// The protected internal constructor means code outside the assembly can only obtain
            /// the shared instance, apart from derived metaclasses.
            /// </summary>
            protected internal MetaClass()
			{
				
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElAESSymmetricCrypto);
				}
			}

			override public Object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElAESSymmetricCrypto(Mode, Manager, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElAESSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}

			override public Object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElAESSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}

			override public Object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElAESSymmetricCrypto(Mode, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElAESSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			override public Object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElAESSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			/// <summary>
			/// Mirrors the parameterless constructor, so the result uses the fixed ID and the
			/// default mode with no provider.
			/// </summary>
			override public Object @new()
			{
				return new SBSymmetricCrypto.TElAESSymmetricCrypto();
			}

		}

	}

	/// <summary>
	/// Same pattern as the AES subclass, with 28688 as the fixed ID for the parameterless and
	/// (Mode, CryptoProvider) constructors.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBlowfishSymmetricCrypto : TElSymmetricCrypto
	{
		public TElBlowfishSymmetricCrypto() : base(28688, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}

		public TElBlowfishSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}

		public TElBlowfishSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}

		/// <summary>
		/// As in the other subclasses, the algorithm ID is written only after the ID-less base
		/// constructor returns.
		/// </summary>
		public TElBlowfishSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28688;
		}

		/// <summary>
		/// Forwards everything; the ID or OID the caller gives is not checked against 28688 here.
		/// </summary>
		public TElBlowfishSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}

		public TElBlowfishSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}

		public TElBlowfishSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Returns the Blowfish singleton, so metaclass-based creation rebuilds this subclass and
		/// not the base class.
		/// </summary>
		public override SBSymmetricCrypto.TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElBlowfishSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// Hides the inherited nested MetaClass and overrides every creation overload to build this
		/// subclass.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElSymmetricCrypto.MetaClass
		{
            /// <summary>
            /// A single shared instance, built when the type is first initialised.
            /// </summary>
            internal static readonly TElBlowfishSymmetricCrypto.MetaClass instance = new TElBlowfishSymmetricCrypto.MetaClass();
            public static MetaClass Instance
            {
                get { return instance; }
            }

            protected internal MetaClass()
			{
				
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElBlowfishSymmetricCrypto);
				}
			}

			/// <summary>
			/// The metaclass overloads correspond one-to-one to the constructors above, so any new
			/// constructor needs a matching override to be reachable through the metaclass.
			/// </summary>
			override public Object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElBlowfishSymmetricCrypto(Mode, Manager, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElBlowfishSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}

			override public Object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElBlowfishSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}

			override public Object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElBlowfishSymmetricCrypto(Mode, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElBlowfishSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			override public Object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElBlowfishSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			/// <summary>
			/// Produces an instance through the parameterless constructor, with ID 28688 and the
			/// default mode.
			/// </summary>
			override public Object @new()
			{
				return new SBSymmetricCrypto.TElBlowfishSymmetricCrypto();
			}

		}

	}

	/// <summary>
	/// Same pattern again, with 28689 as the fixed algorithm ID.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElTwofishSymmetricCrypto : TElSymmetricCrypto
	{
		public TElTwofishSymmetricCrypto() : base(28689, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}

		public TElTwofishSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}

		public TElTwofishSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}

		/// <summary>
		/// FAlgID is set after base(Mode, CryptoProvider), which receives no ID.
		/// </summary>
		public TElTwofishSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			FAlgID = 28689;
		}

		/// <summary>
		/// Passes the caller's ID, manager and provider straight to the base constructor without
		/// assigning FAlgID.
		/// </summary>
		public TElTwofishSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}

		public TElTwofishSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}

		public TElTwofishSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Returns the Twofish singleton.
		/// </summary>
		public override SBSymmetricCrypto.TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElTwofishSymmetricCrypto.MetaClass.instance;
		}

		/// <summary>
		/// Hides the base nested MetaClass; all creation overloads are overridden to return this
		/// subclass.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElSymmetricCrypto.MetaClass
		{
            /// <summary>
            /// Built during type initialisation and shared by every caller.
            /// </summary>
            internal static readonly TElTwofishSymmetricCrypto.MetaClass instance = new TElTwofishSymmetricCrypto.MetaClass();
            public static MetaClass Instance
            {
                get { return instance; }
            }

            protected internal MetaClass()
			{
				
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElTwofishSymmetricCrypto);
				}
			}

			/// <summary>
			/// Forwards to the matching constructor; the result is typed Object and must be cast by
			/// the caller.
			/// </summary>
			override public Object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElTwofishSymmetricCrypto(Mode, Manager, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElTwofishSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}

			override public Object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElTwofishSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}

			override public Object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElTwofishSymmetricCrypto(Mode, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElTwofishSymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			override public Object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElTwofishSymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			/// <summary>
			/// Creates an instance through the parameterless constructor, with ID 28689.
			/// </summary>
			override public Object @new()
			{
				return new SBSymmetricCrypto.TElTwofishSymmetricCrypto();
			}

		}

	}

	/// <summary>
	/// Follows the same pattern with 28692. Its (Mode, CryptoProvider) constructor also checks
	/// support and throws if the provider lacks it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElIDEASymmetricCrypto : TElSymmetricCrypto
	{
		/// <summary>
		/// This constructor passes the ID to the base constructor and performs no support check of
		/// its own.
		/// </summary>
		public TElIDEASymmetricCrypto() : base(28692, TSBSymmetricCryptoMode.cmDefault, null)
		{
		}

		public TElIDEASymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, CryptoProvider)
		{
		}

		public TElIDEASymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, CryptoProvider)
		{
		}

		/// <summary>
		/// This is the only constructor in the file that checks support itself: it throws if the
		/// provider chosen by GetSuitableCryptoProvider() does not support 28692 in the converted
		/// mode.
		/// </summary>
		public TElIDEASymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, CryptoProvider)
		{
			var self = this;
			// The check runs after the base constructor, so GetSuitableCryptoProvider() sees
			// whatever provider state the base has set up from CryptoProvider.
			if (!GetSuitableCryptoProvider().IsAlgorithmSupported(28692, SBSymmetricCrypto.__Global.ConvertSymmetricCryptoMode(Mode)))
			{
				// Raises EElSymmetricCryptoError whose message is built from the AlgID property as
				// it stands at this point.
				throw new EElSymmetricCryptoError(string.Format("Unsupported algorithm {0}", (int)(self.AlgID)));
			}
			// FAlgID is assigned only when the support check passes; on failure the constructor
			// throws and no object is returned.
			FAlgID = 28692;
		}

		/// <summary>
		/// Unlike the two-argument Mode overload, this constructor does no support check of its
		/// own.
		/// </summary>
		public TElIDEASymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgID, Mode, Manager, CryptoProvider)
		{
		}

		public TElIDEASymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(AlgOID, Mode, Manager, CryptoProvider)
		{
		}

		public TElIDEASymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Mode, Manager, CryptoProvider)
		{
		}

		/// <summary>
		/// Returns the IDEA singleton.
		/// </summary>
		public override SBSymmetricCrypto.TElSymmetricCrypto.MetaClass GetMetaClass()
		{
			return TElIDEASymmetricCrypto.MetaClass.instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElSymmetricCrypto.MetaClass
		{
            internal static readonly TElIDEASymmetricCrypto.MetaClass instance = new TElIDEASymmetricCrypto.MetaClass();
            public static MetaClass Instance
            {
                get { return instance; }
            }

            protected internal MetaClass()
			{
				
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElIDEASymmetricCrypto);
				}
			}

			override public Object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElIDEASymmetricCrypto(Mode, Manager, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElIDEASymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
			}

			override public Object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElIDEASymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
			}

			/// <summary>
			/// Goes through the checking constructor, so this overload can throw
			/// EElSymmetricCryptoError instead of returning an object.
			/// </summary>
			override public Object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElIDEASymmetricCrypto(Mode, CryptoProvider);
			}

			override public Object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElIDEASymmetricCrypto(AlgOID, Mode, CryptoProvider);
			}

			override public Object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)]TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new SBSymmetricCrypto.TElIDEASymmetricCrypto(AlgID, Mode, CryptoProvider);
			}

			/// <summary>
			/// Builds an instance through the parameterless constructor, which does no support
			/// check of its own.
			/// </summary>
			override public Object @new()
			{
				return new SBSymmetricCrypto.TElIDEASymmetricCrypto();
			}

		}

	}

}
