namespace SBPublicKeyCrypto
{
    using SBConstants;
    using SBCryptoProv;
    using SBCustomCrypto;
    using SBUtils;
    using SBX509;
    using System;
    using System.Runtime.InteropServices;
    using static SBCryptoProv.__Global;
    using static SBUtils.__Global;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElElGamalKeyMaterial : TElPublicKeyMaterial
    {
        protected internal void Reset() => FStoreFormat = TSBKeyStoreFormat.ksfRaw;

        /// <summary>
        /// Only the bit size is passed; the other generation arguments are left null.
        /// </summary>
        protected internal override void InternalGenerate(int Bits) => FKey.Generate(Bits, null, null, null);

        protected override void Dispose(bool Disposing) => base.Dispose(Disposing);

        protected override bool GetValid() => FKey.IsValid;

        protected override int GetBits() => FKey.Bits;

        /// <summary>
        ///   Returns P prime field order parameter of El Gamal keypair.
        /// </summary>
        protected internal byte[] GetP() => FKey.GetKeyProp((byte[])SB_KEYPROP_ELGAMAL_P, null);

        /// <summary>
        ///   Returns G field generator parameter of El Gamal keypair.
        /// </summary>
        protected internal byte[] GetG() => FKey.GetKeyProp((byte[])SB_KEYPROP_ELGAMAL_G, null);

        /// <summary>
        ///   Returns Y public key parameter of El Gamal keypair.
        /// </summary>
        protected internal byte[] GetY() => FKey.GetKeyProp((byte[])SB_KEYPROP_ELGAMAL_Y, null);

        /// <summary>
        ///   Returns X private key parameter of El Gamal keypair.
        /// </summary>
        protected internal byte[] GetX() => FKey.GetKeyProp((byte[])SB_KEYPROP_ELGAMAL_X, null);

        public TElElGamalKeyMaterial(TElCustomCryptoProvider Prov)
            : base(Prov)
        {
            // Sets the store format to raw before the key object is created.
            this.Reset();
            // 29699 is the algorithm identifier passed to the provider to create the key object,
            // so FKey is never null after construction.
            FKey = FProvider.CreateKey(29699, 0, null);
        }

        public TElElGamalKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
            : base(Manager, Prov)
        {
            this.Reset();
            FKey = FProvider.CreateKey(29699, 0, null);
        }

        public override void Assign(TElKeyMaterial Source)
        {
            // Rejects any other key material type before the current key is released, so a wrong
            // argument leaves this object unchanged.
            if (!(Source is  TElElGamalKeyMaterial))
                throw new EElPublicKeyCryptoError("Invalid key material type");

            // The current key is released through this object's own provider before FProvider is
            // replaced below, because the source's provider may differ.
            FProvider.ReleaseKey(ref FKey);
            // The copy is made by the provider that owns the source key, not by this object's
            // provider.
            FKey = (Source as TElElGamalKeyMaterial).FKey.CryptoProvider.CloneKey((Source as TElElGamalKeyMaterial).FKey);
            FProvider = (Source as TElElGamalKeyMaterial).FProvider;
            FProviderManager = (Source as TElElGamalKeyMaterial).FProviderManager;
        }

        public override TElKeyMaterial Clone()
        {
            // The clone starts with a fresh key from the same provider, which Assign then releases
            // and replaces with a copy of this key.
            TElKeyMaterial tmp = new TElElGamalKeyMaterial(FProvider);
            tmp.Assign(this);
            return tmp;
        }

        /// <summary>
        ///   Loads the public part of El Gamal keypair from buffer.
        /// </summary>
        /// <param name="P"> Buffer containing prime field order of El Gamal keypair. </param>
        /// <param name="G"> Buffer containing G field generator of El Gamal keypair. </param>
        /// <param name="Y"> Buffer containing public key part of El Gamal keypair. </param>
        public void LoadPublic(byte[] P, int PIndex, int PSize, byte[] G, int GIndex, int GSize, 
            byte[] Y, int YIndex, int YSize)
        {
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_P, CloneBuffer(P,PIndex,PSize));
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_G, CloneBuffer(G,GIndex,GSize));
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_Y, CloneBuffer(Y,YIndex,YSize));
            // X is overwritten with an empty buffer so that a private part left from an earlier
            // load does not stay paired with the new public values.
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_X, EmptyBuffer);
        }

        /// <summary>
        ///   Loads both key parts (public and private) of El Gamal keypair from buffers.
        /// </summary>
        /// <param name="P"> Buffer containing prime field order of El Gamal keypair. </param>
        /// <param name="G"> Buffer containing G field generator of El Gamal keypair. </param>
        /// <param name="Y"> Buffer containing public key part of El Gamal keypair. </param>
        /// <param name="X"> Buffer containing private key part of El Gamal keypair. </param>
        public void LoadSecret(byte[] P, int PIndex, int PSize, byte[] G, int GIndex, int GSize,
            byte[] Y, int YIndex, int YSize, byte[] X, int XIndex, int XSize)
        {
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_P, CloneBuffer(P,PIndex,PSize));
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_G, CloneBuffer(G,GIndex,GSize));
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_Y, CloneBuffer(Y,YIndex,YSize));
            FKey.SetKeyProp((byte[])SB_KEYPROP_ELGAMAL_X, CloneBuffer(X,XIndex,XSize));
        }

        public override void LoadFromXML(string Str)
        {
            // Clearing first means a failed parse below leaves no part of the previous key behind.
            Clear();
            // The XML parse must yield exactly six slots; slots 0 to 3 are taken as P, G, Y and X
            // in the order LoadSecret expects.
            byte[][] parts = __Global.ParseXmlString(Str, "ElGamalKeyValue", __Global.xmlElGamalParamNames);
            if ((parts == null) || (parts.Length != 6))
                throw new EElPublicKeyCryptoError("Invalid XML string");
            // An empty or absent G slot is filled from slot 4, so either of two element names can
            // carry the generator.
            if ((parts[1] == null) || (parts[1].Length == 0))
                parts[1] = parts[4];
            // Likewise an empty Y slot is filled from slot 5; the check below runs only after both
            // fallbacks have been applied.
            if ((parts[2] == null) || (parts[2].Length == 0))
                parts[2] = parts[5];
            if ((parts[0] == null) || (parts[0].Length == 0) ||
                (parts[1] == null) || (parts[1].Length == 0) ||
                (parts[2] == null) || (parts[2].Length == 0))
                throw new EElPublicKeyCryptoError("Invalid XML string");
            // A non-empty X selects a full key pair; otherwise the key is loaded as public only.
            if ((parts[3] != null) && (parts[3].Length > 0))
                LoadSecret(parts[0], 0, parts[0].Length, parts[1], 0, parts[1].Length, parts[2], 0, parts[2].Length,
                    parts[3], 0, parts[3].Length);
            else
                LoadPublic(parts[0], 0, parts[0].Length, parts[1], 0, parts[1].Length, parts[2], 0, parts[2].Length);
        }

        public override string SaveToXML([DefaultParameterValue(false)] bool IncludePrivateKey)
        {
            string result = "";
            // The private form is written only when it is requested and a private part is present;
            // otherwise the public form is used.
            if (IncludePrivateKey && this.SecretKey)
                result = $"<ElGamalKeyValue><P>{__Global.ConvertToBase64String(this.P)}</P><G>{__Global.ConvertToBase64String(this.G)}</G><Y>{__Global.ConvertToBase64String(this.Y)}</Y><X>{__Global.ConvertToBase64String(this.X)}</X></ElGamalKeyValue>";
            else if (this.PublicKey)
                result = $"<ElGamalKeyValue><P>{__Global.ConvertToBase64String(this.P)}</P><G>{__Global.ConvertToBase64String(this.G)}</G><Y>{__Global.ConvertToBase64String(this.Y)}</Y></ElGamalKeyValue>";
            // The result is an empty string when the key holds no public part and the private form
            // was not written.
            return result;
        }

        public override bool Equals(TElKeyMaterial Source, bool PublicOnly)
        {
            byte[] P1 = default, P2 = default;
            bool result = false;
            SetLength(ref P1, 0);
            SetLength(ref P2, 0);
            if (Source is TElElGamalKeyMaterial)
            {
                // Keys that differ in whether they hold a public part never compare equal, even
                // when PublicOnly is set.
                if (this.Key.IsPublic != Source.Key.IsPublic)
                    return result;

                // When both keys hold a private part and the caller asked for more than the public
                // part, the comparison is delegated to the key object.
                if (this.Key.IsSecret && Source.Key.IsSecret && !PublicOnly)
                {
                    result = this.Key.Equals(Source.Key, false, null);
                    return result;
                }

                // Otherwise G, P and Y are compared in that order, and the first length or byte
                // mismatch gives false.
                result = true;
                P1 = (Source as TElElGamalKeyMaterial).GetG();
                P2 = this.GetG();
                // Null is treated as length zero, so two missing values compare equal.
                if (result && ((P1?.Length ?? 0) == (P2?.Length ?? 0)) && CompareMem(P2, 0, P1, 0, P2?.Length ?? 0))
                {
                    P1 = (Source as TElElGamalKeyMaterial).GetP();
                    P2 = this.GetP();
                    if (result && ((P1?.Length ?? 0) == (P2?.Length ?? 0)) && CompareMem(P2, 0, P1, 0, P2?.Length ?? 0))
                    {
                        P1 = (Source as TElElGamalKeyMaterial).GetY();
                        P2 = this.GetY();
                        if (result && ((P1?.Length ?? 0) == (P2?.Length ?? 0)) && CompareMem(P2, 0, P1, 0, P2?.Length ?? 0))
                            result = true;
                        else
                            result = false;
                    }
                    else
                        result = false;
                }
                else
                    result = false;
            }
            return result;
        }

        public override void ClearSecret() => FKey.ClearSecret();

        public override void ClearPublic() => FKey.ClearPublic();

        ///  <summary> Returns the metaclass (class type). </summary>
        public override TElPublicKeyMaterial.MetaClass GetMetaClass() => TElElGamalKeyMaterial.MetaClass.instance;

        /// <summary>
        ///   This property contains P prime order parameter of El Gamal key.
        /// </summary>
        public byte[] P
        {
            get
            {
                return GetP();
            }
        }

        /// <summary>
        ///   This property contains G field generator parameter of El Gamal key.
        /// </summary>
        public byte[] G
        {
            get
            {
                return GetG();
            }
        }

        /// <summary>
        ///   This property contains Y public key parameter of El Gamal key.
        /// </summary>
        public byte[] Y
        {
            get
            {
                return GetY();
            }
        }

        /// <summary>
        ///   This property contains X private key parameter of El Gamal key.
        /// </summary>
        public byte[] X
        {
            get
            {
                return GetX();
            }
        }

///  <summary> This class implements metaclass functionality for its enclosing class. </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElPublicKeyMaterial.MetaClass
        {
            /// <summary> Protected constructor of the metaclass. </summary>
            protected internal MetaClass()
            : base() {}

            internal static readonly MetaClass instance = new TElElGamalKeyMaterial.MetaClass();

            /// <summary> Returns the singleton. </summary>
            public static MetaClass Instance { get { return instance; } }

            /// <summary> Returns the actual type of the corresponding class instance. </summary>
            public override Type ActualType { get { return typeof(TElElGamalKeyMaterial); } }

            public override object @new()
            { return new TElElGamalKeyMaterial(); }

            public override object @new(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
            { return new TElElGamalKeyMaterial(Manager, Prov); }

            public override object @new(TElCustomCryptoProvider Prov)
            { return new TElElGamalKeyMaterial(Prov); }
        }
    }
}
