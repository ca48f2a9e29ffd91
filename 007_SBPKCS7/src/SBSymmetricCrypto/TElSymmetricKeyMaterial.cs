/*
 * Wraps a provider-supplied symmetric crypto key, so the key bytes, IV, algorithm and bit size are
 * all read and written through the inherited FKey object. Constructors either create that key from
 * a provider or adopt an existing key, and they record the provider and manager used. When no
 * provider is given, one is picked from a provider manager. Key material moves in and out as a raw
 * byte buffer through ImportSecret and ExportSecret, and the stream overloads frame that buffer by
 * reading its length fields first. A nested MetaClass singleton offers factory methods matching
 * each constructor.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;

namespace SBSymmetricCrypto
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElSymmetricKeyMaterial : SBCustomCrypto.TElKeyMaterial
    {
        /// <summary>
        /// Provider the key was created by or adopted from; every constructor sets it.
        /// </summary>
        internal SBCryptoProv.TElCustomCryptoProvider FProvider;
        /// <summary>
        /// Set only by the two constructors that take a manager; it stays null otherwise.
        /// </summary>
        internal SBCryptoProv.TElCustomCryptoProviderManager FProviderManager;
        internal void SetKey(byte[] Value)
        {
            FKey.Value = Value;
        }

        internal void SetIV(byte[] Value)
        {
            FKey.IV = Value;
        }

        internal byte[] GetKey()
        {
            byte[] Result = default(byte[]);
            Result = FKey.Value;
            return Result;
        }

        internal byte[] GetIV()
        {
            byte[] Result = default(byte[]);
            Result = FKey.IV;
            return Result;
        }

        /// <summary>
        /// Empty here. Dispose calls it before releasing the key, so any cleanup placed here runs
        /// while FKey still exists.
        /// </summary>
        protected void Reset()
        {
        }

        protected override int GetBits()
        {
            int Result = 0;
            Result = FKey.Bits;
            return Result;
        }

        protected override int GetAlgorithm()
        {
            int Result = 0;
            Result = FKey.Algorithm;
            return Result;
        }

        /// <summary>
        /// Always reports valid, whether or not a key value has been set.
        /// </summary>
        protected override bool GetValid()
        {
            bool Result = false;
            Result = true;
            return Result;
        }

        protected void SetAlgorithm(int Value)
        {
            FKey.ChangeAlgorithm(Value);
        }

        /// <summary>
        /// The key is released only when Disposing is true. ReleaseKey goes through the key's own
        /// CryptoProvider, not FProvider. base.Dispose sits in finally, so it runs even if Reset or
        /// ReleaseKey throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            TElSymmetricKeyMaterial Self = this;
            if (em)
                return;
            try
            {
                if (Disposing)
                {
                    Self.Reset();
                    if (FKey != null)
                        FKey.CryptoProvider.ReleaseKey(ref FKey);
                }
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }

        /// <summary>
        /// When Prov is null, the default manager picks a provider for the constant 28706. The same
        /// constant is passed to CreateKey, so the new key comes from that chosen provider.
        /// </summary>
        public TElSymmetricKeyMaterial([DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
        {
            if (Prov == null)
                Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(28706, 0);
            FKey = Prov.CreateKey(28706, 0, default(SBCryptoProv.TElCPParameters));
            FProvider = Prov;
        }

        /// <summary>
        /// Adopts an existing key. With no provider given, the key's own CryptoProvider is
        /// recorded.
        /// </summary>
        public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
        {
            if (Prov == null)
                Prov = Key.CryptoProvider;
            FKey = Key;
            FProvider = Prov;
        }

        /// <summary>
        /// The manager is defaulted only when Prov is also null. Passing a provider with a null
        /// manager therefore leaves FProviderManager null.
        /// </summary>
        public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
        {
            if (Prov == null)
            {
                if (Manager == null)
                    Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
                Prov = Manager.GetSuitableProvider(28706, 0);
            }
            FKey = Prov.CreateKey(28706, 0, default(SBCryptoProv.TElCPParameters));
            FProvider = Prov;
            FProviderManager = Manager;
        }

        public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
        {
            if (Prov == null)
                Prov = Key.CryptoProvider;
            FKey = Key;
            FProvider = Prov;
            FProviderManager = Manager;
        }

        /// <summary>
        /// Passes only the bit count; the remaining Generate arguments are null.
        /// </summary>
        public override void Generate(int Bits)
        {
            FKey.Generate(Bits, null, null, null);
        }

        /// <summary>
        /// Example: Bits = 128 passes the check and yields 128 &gt;&gt; 3 = 16 random bytes, which
        /// become the IV through the IV property. Bits = 100 throws, because 100 % 8 is 4.
        /// </summary>
        public virtual void GenerateIV(int Bits)
        {
            TElSymmetricKeyMaterial Self = this;
            if (Bits % 8 != 0)
                throw new EElSymmetricCryptoError("Invalid input block size");
            byte[] Buffer = default(byte[]);
            SBUtils.__Global.SetLength(ref Buffer, Bits >> 3);
            SBUtils.__Global.SBRndGenerate(Buffer, 0, Bits >> 3);
            Self.IV = Buffer;
        }

        public virtual void Load(byte[] Buffer, int Index, ref int Size)
        {
            FKey.ImportSecret(Buffer, Index, Size, null);
        }

        public virtual void Save(ref byte[] Buffer, int Index, ref int Size)
        {
            FKey.ExportSecret(ref Buffer, Index, ref Size, null);
        }

        /// <summary>
        /// A Count of 0 means the rest of the stream is available. The layout is a 4-byte header
        /// whose bytes 2 and 3 give FirstLen big-endian, then FirstLen bytes, a 2-byte big-endian
        /// SecondLen, SecondLen bytes and a fixed 32-byte tail. Example: FirstLen 16 and SecondLen
        /// 8 give reads of 4, 18 and 40 bytes, making a 62-byte buffer that is passed whole to the
        /// buffer overload of Load.
        /// </summary>
        public override void Load(Stream Stream, [DefaultParameterValue(0)] int Count)
        {
            int TotalSize, FirstLen, SecondLen;
            long Available;
            byte[] Data = default(byte[]);
            try
            {
                if (Count == 0)
                    Available = Stream.Length - Stream.Position;
                else
                    Available = Count;
                // 38 is the fixed overhead: 4 header bytes, 2 length bytes and 32 tail bytes. Each
                // later check adds the length just read before reading any further.
                if (Available < 38)
                    throw new EElSymmetricCryptoError("Invalid key format");
                SBUtils.__Global.SetLength(ref Data, 4);
                Stream.Read(Data, 0, 4);
                FirstLen = (Data[2] << 8) + Data[3];
                if (Available < 38 + FirstLen)
                    throw new EElSymmetricCryptoError("Invalid key format");
                SBUtils.__Global.SetLength(ref Data, 6 + FirstLen);
                Stream.Read(Data, 4, FirstLen + 2);
                // SecondLen sits in the last two bytes of the second read, right after the
                // FirstLen bytes.
                SecondLen = (Data[4 + FirstLen] << 8) + Data[5 + FirstLen];
                if (Available < 38 + FirstLen + SecondLen)
                    throw new EElSymmetricCryptoError("Invalid key format");
                SBUtils.__Global.SetLength(ref Data, 38 + FirstLen + SecondLen);
                Stream.Read(Data, 6 + FirstLen, SecondLen + 32);
                TotalSize = 38 + FirstLen + SecondLen;
                Load(Data, 0, ref TotalSize);
            }
            finally
            {
                Data = null;
            }
        }

        /// <summary>
        /// Works in two passes. The first, with an empty buffer and Size 0, is used to learn Size.
        /// The buffer is then sized to it, and the second call fills it before it is written to the
        /// stream.
        /// </summary>
        public override void Save(Stream Stream)
        {
            byte[] Buffer = default(byte[]);
            int Size = 0;
            Save(ref Buffer, 0, ref Size);
            SBUtils.__Global.SetLength(ref Buffer, Size);
            Save(ref Buffer, 0, ref Size);
            Stream.Write(Buffer, 0, Size);
            Buffer = null;
        }

        public override void Persistentiate()
        {
            FKey.Persistentiate();
        }

        /// <summary>
        /// Virtual, so a derived class can return its own metaclass.
        /// </summary>
        public virtual TElSymmetricKeyMaterial.MetaClass GetMetaClass()
		{ return TElSymmetricKeyMaterial.MetaClass.instance; }
        
        /// <summary>
        /// Reads and writes go straight to FKey.Value.
        /// </summary>
        public byte[] Key
        {
            get
            {
                var __Self = this;
                return __Self.GetKey();
            }

            set
            {
                var __Self = this;
                __Self.SetKey(value);
            }
        }


        public byte[] IV
        {
            get
            {
                var __Self = this;
                return __Self.GetIV();
            }

            set
            {
                var __Self = this;
                __Self.SetIV(value);
            }
        }


        /// <summary>
        /// Setting the value calls FKey.ChangeAlgorithm rather than assigning a field.
        /// </summary>
        public int Algorithm
        {
            get
            {
                return GetAlgorithm();
            }

            set
            {
                var __Self = this;
                __Self.SetAlgorithm(value);
            }
        }
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass
		{

            protected internal MetaClass()
            { }
            
            
            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }
            internal static readonly MetaClass instance = new MetaClass();

            public virtual System.Type ActualType
            {
                get
                {
                    return typeof(TElSymmetricKeyMaterial);
                }
            }

			public virtual Object @new(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{ return new TElSymmetricKeyMaterial(Key, Manager, Prov); }
            public virtual Object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
            { return new TElSymmetricKeyMaterial(Manager, Prov); }
            public virtual Object @new(SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
            { return new TElSymmetricKeyMaterial(Key, Prov); }
            public virtual Object @new([DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
            { return new TElSymmetricKeyMaterial(Prov); }
        }
    }
}
