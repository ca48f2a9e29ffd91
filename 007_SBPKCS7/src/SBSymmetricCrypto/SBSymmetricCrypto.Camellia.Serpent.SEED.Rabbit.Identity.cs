/*
 * Defines five concrete TElSymmetricCrypto subclasses and an exception type. Each subclass fixes a
 * numeric algorithm identifier for its default constructors and otherwise forwards construction to
 * the base class. Each subclass also has a nested singleton MetaClass that acts as a factory. Code
 * holding only a TElSymmetricCrypto.MetaClass reference can build the matching concrete type
 * through @new overloads that mirror the constructors one to one, and ActualType reports which
 * type it builds. Instances reach their metaclass through the virtual GetMetaClass. Four classes
 * pass the caller's identifier, OID and provider through, while the identity class's
 * three-argument constructors discard them and always use 28682 with no provider.
 */
namespace SBSymmetricCrypto {
    using System;
    using System.Runtime.InteropServices;
    using SBUtils;
    
    /// <summary>
    /// Camellia variant. It adds no fields or processing of its own, only constructors that choose
    /// the identifier and a metaclass override; all cipher behaviour is inherited from
    /// TElSymmetricCrypto.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElCamelliaSymmetricCrypto : TElSymmetricCrypto {
        /// <summary>
        /// Parameterless constructor, also what MetaClass.@new() calls. It gives the base
        /// identifier 28690, mode cmDefault and a null typed as a provider.
        /// </summary>
        public TElCamelliaSymmetricCrypto() : 
                base(28690, TSBSymmetricCryptoMode.cmDefault, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        /// <summary>
        /// The caller chooses the identifier here, so nothing forces 28690. An object of this class
        /// built this way carries whatever identifier the base accepts.
        /// </summary>
        public TElCamelliaSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, CryptoProvider) {
        }
        
        /// <summary>
        /// Same as the identifier overload but keyed by an OID byte array. The array goes to the
        /// base as is, and the base decides how a null or unknown OID is treated.
        /// </summary>
        public TElCamelliaSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, CryptoProvider) {
        }
        
        /// <summary>
        /// Mode-only overload. The base constructor receives no identifier, so the identifier is
        /// supplied by the assignment in the body.
        /// </summary>
        public TElCamelliaSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, CryptoProvider) {
            // This runs after the base constructor returns, so it replaces whatever the base left
            // in FAlgID. If the base constructor reads FAlgID, it sees the value from before this
            // line, not 28690.
            this.FAlgID = 28690;
        }
        
        /// <summary>
        /// This and the next two overloads pass a provider manager as well as a provider to the
        /// matching base constructor. They are what the manager forms of MetaClass.@new call.
        /// </summary>
        public TElCamelliaSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// OID plus manager form; all four arguments are forwarded unchanged.
        /// </summary>
        public TElCamelliaSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Unlike the mode-and-provider overload above, this one assigns nothing in its body, so
        /// the identifier is whatever the base constructor sets. MetaClass.@new(Mode, Manager,
        /// CryptoProvider) reaches this path.
        /// </summary>
        public TElCamelliaSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Virtual dispatch point. A reference typed as TElSymmetricCrypto still yields the
        /// Camellia metaclass, so factory code can create another object of the same concrete type
        /// as an existing one.
        /// </summary>
        public override TElSymmetricCrypto.MetaClass GetMetaClass() {
            return MetaClass.instance;
        }
        /// <summary>
        /// Derives from the base's nested MetaClass and hides its name with new. Inside and through
        /// this class, MetaClass therefore means this type, and its overrides replace the base
        /// factory methods.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        new public class MetaClass : TElSymmetricCrypto.MetaClass {
            /// <summary>
            /// Single shared object, created when the type is initialized. GetMetaClass and
            /// Instance both return it, so comparing metaclass references tells concrete crypto
            /// classes apart.
            /// </summary>
            internal static readonly TElCamelliaSymmetricCrypto.MetaClass instance = new TElCamelliaSymmetricCrypto.MetaClass();
            /// <summary>
            /// Lets callers learn the concrete type the factory produces without creating an
            /// instance.
            /// </summary>
            public override Type ActualType {
                get {
                    return typeof(TElCamelliaSymmetricCrypto);
                }
            }
            
            public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElCamelliaSymmetricCrypto(Mode, Manager, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElCamelliaSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
            }
            
            public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElCamelliaSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
            }
            
            /// <summary>
            /// Goes through the mode-only constructor, so the result carries 28690 even though no
            /// identifier is passed.
            /// </summary>
            public override object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElCamelliaSymmetricCrypto(Mode, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElCamelliaSymmetricCrypto(AlgOID, Mode, CryptoProvider);
            }
            
            public override object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElCamelliaSymmetricCrypto(AlgID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Same result as the parameterless constructor: identifier 28690, cmDefault, no
            /// provider.
            /// </summary>
            public override object @new() {
                return new TElCamelliaSymmetricCrypto();
            }

            /// <summary>
            /// Being protected internal, only code in this assembly or derived metaclasses can
            /// construct one; other callers use Instance.
            /// </summary>
            protected internal MetaClass() {
            }

            /// <summary>
            /// Public read-only access to the same singleton that GetMetaClass returns.
            /// </summary>
            public static TElCamelliaSymmetricCrypto.MetaClass Instance {
                get {
                    return SBSymmetricCrypto.TElCamelliaSymmetricCrypto.MetaClass.instance;
                }
            }
        }
    }

    /// <summary>
    /// Serpent variant, built the same way as the Camellia class. It differs only in the fixed
    /// identifier 28693 and in the type its constructors and metaclass produce.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElSerpentSymmetricCrypto : TElSymmetricCrypto {
        /// <summary>
        /// Defaults to identifier 28693, mode cmDefault and a null provider.
        /// </summary>
        public TElSerpentSymmetricCrypto() : 
                base(28693, TSBSymmetricCryptoMode.cmDefault, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        /// <summary>
        /// Passes the caller's identifier to the base unchanged, so 28693 is not enforced.
        /// </summary>
        public TElSerpentSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, CryptoProvider) {
        }
        
        /// <summary>
        /// OID form; the byte array is handed to the base untouched.
        /// </summary>
        public TElSerpentSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, CryptoProvider) {
        }
        
        /// <summary>
        /// Mode-only form. The identifier comes from the body assignment, not from the base call.
        /// </summary>
        public TElSerpentSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, CryptoProvider) {
            // Assigned after the base constructor has run, overwriting the base's value. This is
            // how MetaClass.@new(Mode, CryptoProvider) ends up with 28693.
            this.FAlgID = 28693;
        }
        
        public TElSerpentSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, Manager, CryptoProvider) {
        }
        
        public TElSerpentSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Forwards without setting FAlgID, so here the identifier comes from the base constructor
        /// alone.
        /// </summary>
        public TElSerpentSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Returns the Serpent metaclass singleton whatever the static type of the reference.
        /// </summary>
        public override TElSymmetricCrypto.MetaClass GetMetaClass() {
            return MetaClass.instance;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        new public class MetaClass : TElSymmetricCrypto.MetaClass {
            /// <summary>
            /// Created once at type initialization and shared by every Serpent object and every
            /// caller of Instance.
            /// </summary>
            internal static readonly TElSerpentSymmetricCrypto.MetaClass instance = new TElSerpentSymmetricCrypto.MetaClass();
            public override Type ActualType {
                get {
                    return typeof(TElSerpentSymmetricCrypto);
                }
            }
            
            /// <summary>
            /// Manager form of the factory; the arguments reach the matching constructor unchanged.
            /// </summary>
            public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSerpentSymmetricCrypto(Mode, Manager, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSerpentSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
            }
            
            public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSerpentSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
            }
            
            public override object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                // Uses the mode-only constructor, so the result carries 28693.
                return new TElSerpentSymmetricCrypto(Mode, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSerpentSymmetricCrypto(AlgOID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Keeps the caller's AlgID. Passing 28690, for example, gives a
            /// TElSerpentSymmetricCrypto whose base constructor receives 28690.
            /// </summary>
            public override object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSerpentSymmetricCrypto(AlgID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Same result as the parameterless constructor.
            /// </summary>
            public override object @new() {
                return new TElSerpentSymmetricCrypto();
            }

            protected internal MetaClass() {
            }

            /// <summary>
            /// Static accessor for the object GetMetaClass returns.
            /// </summary>
            public static TElSerpentSymmetricCrypto.MetaClass Instance {
                get {
                    return SBSymmetricCrypto.TElSerpentSymmetricCrypto.MetaClass.instance;
                }
            }
        }
    }

    /// <summary>
    /// SEED variant with fixed identifier 28704. It has the same constructors and metaclass shape
    /// as the other classes in this namespace.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElSEEDSymmetricCrypto : TElSymmetricCrypto {
        /// <summary>
        /// Identifier 28704 with the default mode and no provider.
        /// </summary>
        public TElSEEDSymmetricCrypto() : 
                base(28704, TSBSymmetricCryptoMode.cmDefault, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        /// <summary>
        /// Identifier supplied by the caller and forwarded unchanged.
        /// </summary>
        public TElSEEDSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, CryptoProvider) {
        }
        
        public TElSEEDSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, CryptoProvider) {
        }
        
        /// <summary>
        /// Mode-only form; the base gets no identifier, and the body fills it in.
        /// </summary>
        public TElSEEDSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, CryptoProvider) {
            // Replaces the base's identifier after construction, giving 28704 for
            // MetaClass.@new(Mode, CryptoProvider).
            this.FAlgID = 28704;
        }
        
        public TElSEEDSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, Manager, CryptoProvider) {
        }
        
        public TElSEEDSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Manager-aware mode form; FAlgID is left to the base here.
        /// </summary>
        public TElSEEDSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Lets code that holds any TElSymmetricCrypto create more SEED objects through the
        /// returned factory.
        /// </summary>
        public override TElSymmetricCrypto.MetaClass GetMetaClass() {
            return MetaClass.instance;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        new public class MetaClass : TElSymmetricCrypto.MetaClass {
            /// <summary>
            /// Shared factory object for SEED, initialized with the type.
            /// </summary>
            internal static readonly TElSEEDSymmetricCrypto.MetaClass instance = new TElSEEDSymmetricCrypto.MetaClass();
            public override Type ActualType {
                get {
                    return typeof(TElSEEDSymmetricCrypto);
                }
            }
            
            /// <summary>
            /// Factory form that reaches the manager-aware mode constructor.
            /// </summary>
            public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSEEDSymmetricCrypto(Mode, Manager, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSEEDSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
            }
            
            public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSEEDSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
            }
            
            /// <summary>
            /// The result carries 28704 through the body assignment of the mode-only constructor.
            /// </summary>
            public override object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSEEDSymmetricCrypto(Mode, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSEEDSymmetricCrypto(AlgOID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Caller's AlgID is kept, so the result need not carry 28704.
            /// </summary>
            public override object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElSEEDSymmetricCrypto(AlgID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Equivalent to calling the parameterless constructor.
            /// </summary>
            public override object @new() {
                return new TElSEEDSymmetricCrypto();
            }

            /// <summary>
            /// Not public, so ordinary callers reach the factory through Instance rather than
            /// creating new metaclass objects.
            /// </summary>
            protected internal MetaClass() {
            }

            /// <summary>
            /// Returns the same object as GetMetaClass on any SEED instance.
            /// </summary>
            public static TElSEEDSymmetricCrypto.MetaClass Instance {
                get {
                    return SBSymmetricCrypto.TElSEEDSymmetricCrypto.MetaClass.instance;
                }
            }
        }
    }

    /// <summary>
    /// Rabbit variant with fixed identifier 28705, built on the same pattern as the classes above.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElRabbitSymmetricCrypto : TElSymmetricCrypto {
        /// <summary>
        /// Default construction with identifier 28705, cmDefault and no provider.
        /// </summary>
        public TElRabbitSymmetricCrypto() : 
                base(28705, TSBSymmetricCryptoMode.cmDefault, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        public TElRabbitSymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, CryptoProvider) {
        }
        
        /// <summary>
        /// OID form forwarded unchanged to the base.
        /// </summary>
        public TElRabbitSymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, CryptoProvider) {
        }
        
        /// <summary>
        /// Mode-only form; the identifier is set in the body after the base call.
        /// </summary>
        public TElRabbitSymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, CryptoProvider) {
            // Runs after the base constructor, so 28705 wins over any value the base set.
            this.FAlgID = 28705;
        }
        
        public TElRabbitSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, Manager, CryptoProvider) {
        }
        
        public TElRabbitSymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Forwards to the base with the manager; no identifier is assigned here.
        /// </summary>
        public TElRabbitSymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Returns the Rabbit metaclass singleton.
        /// </summary>
        public override TElSymmetricCrypto.MetaClass GetMetaClass() {
            return MetaClass.instance;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        new public class MetaClass : TElSymmetricCrypto.MetaClass {
            /// <summary>
            /// The one Rabbit factory object, created with the type.
            /// </summary>
            internal static readonly TElRabbitSymmetricCrypto.MetaClass instance = new TElRabbitSymmetricCrypto.MetaClass();
            public override Type ActualType {
                get {
                    return typeof(TElRabbitSymmetricCrypto);
                }
            }
            
            /// <summary>
            /// Builds through the manager-aware mode constructor.
            /// </summary>
            public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElRabbitSymmetricCrypto(Mode, Manager, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElRabbitSymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
            }
            
            public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElRabbitSymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
            }
            
            /// <summary>
            /// Result gets 28705 from the mode-only constructor's body.
            /// </summary>
            public override object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElRabbitSymmetricCrypto(Mode, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElRabbitSymmetricCrypto(AlgOID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// AlgID is passed through, so the result's identifier is the caller's choice.
            /// </summary>
            public override object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElRabbitSymmetricCrypto(AlgID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Same as the parameterless constructor: 28705, cmDefault, no provider.
            /// </summary>
            public override object @new() {
                return new TElRabbitSymmetricCrypto();
            }

            protected internal MetaClass() {
            }

            /// <summary>
            /// Accessor for the shared Rabbit metaclass.
            /// </summary>
            public static TElRabbitSymmetricCrypto.MetaClass Instance {
                get {
                    return SBSymmetricCrypto.TElRabbitSymmetricCrypto.MetaClass.instance;
                }
            }
        }
    }

    /// <summary>
    /// Identity variant. Unlike the other four classes, its identifier, OID and mode-with-provider
    /// constructors pin the identifier to 28682 and drop the caller's provider.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElIdentitySymmetricCrypto : TElSymmetricCrypto {
        /// <summary>
        /// Default 28682 with cmDefault and no provider, like the other classes' defaults.
        /// </summary>
        public TElIdentitySymmetricCrypto() : 
                base(28682, TSBSymmetricCryptoMode.cmDefault, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        /// <summary>
        /// AlgID and CryptoProvider are accepted but not used. new
        /// TElIdentitySymmetricCrypto(28690, mode, p) still passes 28682 and null to the base.
        /// </summary>
        public TElIdentitySymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(28682, Mode, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        /// <summary>
        /// The OID is ignored too, and the base receives the identifier overload with 28682 instead
        /// of the OID.
        /// </summary>
        public TElIdentitySymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(28682, Mode, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        /// <summary>
        /// Calls the base's identifier overload directly, so unlike the other classes' mode-only
        /// constructors no body assignment is needed. The provider is dropped here as well.
        /// </summary>
        public TElIdentitySymmetricCrypto([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(28682, Mode, ((SBCryptoProv.TElCustomCryptoProvider)(null))) {
        }
        
        /// <summary>
        /// The manager-aware constructors, by contrast, forward all their arguments unchanged. Only
        /// these three let a caller's identifier, OID or provider through.
        /// </summary>
        public TElIdentitySymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgID, Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// OID form forwarded as is, including the OID and provider.
        /// </summary>
        public TElIdentitySymmetricCrypto(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(AlgOID, Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Forwards to the base mode-and-manager constructor; no identifier is fixed here.
        /// </summary>
        public TElIdentitySymmetricCrypto(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
                base(Mode, Manager, CryptoProvider) {
        }
        
        /// <summary>
        /// Returns the identity metaclass singleton.
        /// </summary>
        public override TElSymmetricCrypto.MetaClass GetMetaClass() {
            return MetaClass.instance;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        new public class MetaClass : TElSymmetricCrypto.MetaClass {
            /// <summary>
            /// Single identity factory object, created with the type.
            /// </summary>
            internal static readonly TElIdentitySymmetricCrypto.MetaClass instance = new TElIdentitySymmetricCrypto.MetaClass();
            public override Type ActualType {
                get {
                    return typeof(TElIdentitySymmetricCrypto);
                }
            }
            
            /// <summary>
            /// Routes through the forwarding manager constructors, so the manager and provider
            /// given here reach the base.
            /// </summary>
            public override object @new(TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElIdentitySymmetricCrypto(Mode, Manager, CryptoProvider);
            }
            
            public override object @new(byte[] AlgOID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElIdentitySymmetricCrypto(AlgOID, Mode, Manager, CryptoProvider);
            }
            
            public override object @new(int AlgID, TSBSymmetricCryptoMode Mode, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElIdentitySymmetricCrypto(AlgID, Mode, Manager, CryptoProvider);
            }
            
            public override object @new([System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                // Reaches the mode-only constructor, which discards CryptoProvider and fixes
                // 28682.
                return new TElIdentitySymmetricCrypto(Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Goes through the OID constructor above, so the OID and provider are dropped and the
            /// base receives 28682.
            /// </summary>
            public override object @new(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElIdentitySymmetricCrypto(AlgOID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Likewise ignores AlgID, so any value passed here yields base identifier 28682.
            /// </summary>
            public override object @new(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
                return new TElIdentitySymmetricCrypto(AlgID, Mode, CryptoProvider);
            }
            
            /// <summary>
            /// Same as the parameterless constructor.
            /// </summary>
            public override object @new() {
                return new TElIdentitySymmetricCrypto();
            }

            protected internal MetaClass() {
            }

            /// <summary>
            /// Static accessor for the shared identity metaclass.
            /// </summary>
            public static TElIdentitySymmetricCrypto.MetaClass Instance {
                get {
                    return SBSymmetricCrypto.TElIdentitySymmetricCrypto.MetaClass.instance;
                }
            }
        }
    }

    /// <summary>
    /// Exception type for errors in this namespace. All construction is delegated to
    /// EZalreNoError.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class EElSymmetricCryptoError : SBUtils.EZalreNoError {
        /// <summary>
        /// Message-only form, passed straight to the base.
        /// </summary>
        public EElSymmetricCryptoError(string Message) : 
                base(Message) {
        }
        
        /// <summary>
        /// Code and Fake are passed through untouched. Fake carries a declared default of 0, and
        /// this class does nothing else with it.
        /// </summary>
        public EElSymmetricCryptoError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
                base(Message, Code, Fake) {
        }
        
        /// <summary>
        /// Adds the InsertCodeToErrorMessage flag, forwarded with the other arguments. Any
        /// formatting of the code into the message happens in the base.
        /// </summary>
        public EElSymmetricCryptoError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
                base(Message, Code, InsertCodeToErrorMessage, Fake) {
        }
    }
}
