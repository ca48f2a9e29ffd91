/*
 * Holds a raw symmetric key as a byte value plus an optional IV and an integer algorithm ID, and
 * moves it to and from one self-checking binary blob. The blob holds a 2-byte algorithm ID, a
 * 2-byte key length, the key, a 2-byte IV length, the IV, then a 32-byte SHA-256 digest of all the
 * bytes before it; every length is big-endian. ExportPublic writes this blob and ImportPublic
 * checks and reads it. The secret variants forward to the public ones, so both paths share one
 * format. Generate and GenerateIV fill the value and IV with random bytes, and the MetaClass
 * singleton builds new instances for the provider.
 */
using System;
using System.Runtime.InteropServices;

using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBSHA2;
using SBUtils;

namespace SBCryptoProvBuiltInSym
{
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class TElBuiltInSymmetricCryptoKey : TElBuiltInCryptoKey
    {
        /// <summary>
        /// Algorithm ID reported by GetAlgorithm and written into the first two bytes of the
        /// exported blob; 0 when the provider-only constructor is used.
        /// </summary>
        internal int
            FAlgorithm;

        protected override int GetBits()
        {
            int result;
            {
                // The size is derived from the stored key bytes, not from the algorithm: a 16-byte
                // value gives 128, and a null value gives 0.
                byte[] _t1 = this.Value; int _t2; if (_t1 != null) _t2 = _t1.Length; else _t2 = 0; result = _t2 * 8;
            }
            return result;
        }

        protected override int GetAlgorithm()
        {
            return FAlgorithm;
        }

        /// <summary>
        /// The key reports itself as public, secret, exportable and valid all at once, and never as
        /// persistent or stored in a key storage.
        /// </summary>
        protected override bool GetIsPublic()
        {
            return true;
        }

        protected override bool GetIsSecret()
        {
            return true;
        }

        protected override bool GetIsExportable()
        {
            return true;
        }

        protected override bool GetIsPersistent()
        {
            return false;
        }

        protected override bool GetIsValid()
        {
            return true;
        }

        protected override TElCustomCryptoKeyStorage GetKeyStorage()
        {
            return null;
        }

        public TElBuiltInSymmetricCryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
        {
            FAlgorithm = 0;
        }

        public TElBuiltInSymmetricCryptoKey(TElCustomCryptoProvider CryptoProvider, byte[] AlgOID, byte[] AlgParams) : base(CryptoProvider)
        {
            // The algorithm comes from the OID lookup. The IV is assigned only when the parameter
            // extraction reports success; otherwise the inherited IV is left as it was.
            FAlgorithm = SBUtils.__Global.GetAlgorithmByOID(AlgOID, false);
            int Mode = 0;
            byte[] _IV = null;
            if (SBCryptoProvUtils.__Global.ExtractSymmetricCipherParams(AlgOID, AlgParams, ref Mode, ref _IV))
                IV = _IV;
        }

        public override void Generate(int Bits, TElCPParameters Params = default(TElCPParameters ), TSBProgressFunc ProgressFunc = null, object ProgressData = null)
        {
            // Only whole bytes are allowed: 128 bits gives 16 random bytes, while 100 bits throws.
            // Params and the progress callback are ignored, and the IV is not touched.
            if (Bits % 8 != 0)
            {
                throw new EElSymmetricCryptoError("Invalid input block size");
            }

            byte[] Key = null;
            SBUtils.__Global.SetLength(ref Key, Bits >> 3);
            SBUtils.__Global.SBRndGenerate(Key, 0, Bits >> 3);
            this.Value = Key;
        }

        /// <summary>
        /// Same byte rule as Generate, but the random bytes replace only the IV. A block of 64
        /// bits, for example, gives an 8-byte IV.
        /// </summary>
        public virtual void GenerateIV(int Bits)
        {
            if (Bits % 8 != 0)
            {
                throw new EElSymmetricCryptoError("Invalid input block size");
            }

            byte[] NewIV = null;
            SBUtils.__Global.SetLength(ref NewIV, Bits >> 3);
            SBUtils.__Global.SBRndGenerate(NewIV, 0, Bits >> 3);
            this.IV = NewIV;
        }

        public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = default(TElCPParameters ))
        {
            // 38 is the fixed overhead of the blob: three 2-byte length or ID fields plus the
            // 32-byte digest. This is the smallest possible blob, with an empty key and an empty
            // IV.
            if (Size < 38)
            {
                throw new EElSymmetricCryptoError("Invalid key material");
            }

            byte[] DataHash = null, Hash, Key = null, IV = null;
            try
            {
                ushort _Algorithm = (ushort)((Buffer[StartIndex + 0] << 8) + Buffer[StartIndex + 1]);
                int KeySize = (Buffer[StartIndex + 2] << 8) + Buffer[StartIndex + 3];
                // The key length is now known, so the blob must have room for the key plus the
                // fixed overhead before the IV length field after the key can be read.
                if (Size < 38 + KeySize)
                {
                    throw new EElSymmetricCryptoError("Invalid key material");
                }

                // These defaults apply to any algorithm ID not listed below: key lengths of 1 to
                // 56 bytes and an expected IV length of 0.
                int MinKeyLen = 1, MaxKeyLen = 56;
                int IVLine = 0;
                switch (_Algorithm)
                {
                    case 0x7001: MinKeyLen = 1; MaxKeyLen = 32; IVLine = 0; break;
                    case 0x7002: MinKeyLen = 8; MaxKeyLen = 8; IVLine = 8; break;
                    case 0x7003: MinKeyLen = 24; MaxKeyLen = 24; IVLine = 8; break;
                    case 0x7004: MinKeyLen = 1; MaxKeyLen = 16; IVLine = 8; break;
                    case 0x7005: MinKeyLen = 16; MaxKeyLen = 16; IVLine = 16; break;
                    case 0x7006: MinKeyLen = 24; MaxKeyLen = 24; IVLine = 16; break;
                    case 0x7007: MinKeyLen = 32; MaxKeyLen = 32; IVLine = 16; break;
                    case 0x7010: MinKeyLen = 4; MaxKeyLen = 56; IVLine = 8; break;
                    case 0x7011: MinKeyLen = 16; MaxKeyLen = 32; IVLine = 16; break;
                    case 0x7012: MinKeyLen = 16; MaxKeyLen = 32; IVLine = 16; break;
                    case 0x7013: MinKeyLen = 16; MaxKeyLen = 16; IVLine = 8; break;
                    case 0x7014: MinKeyLen = 16; MaxKeyLen = 16; IVLine = 8; break;
                    case 0x7015: MinKeyLen = 16; MaxKeyLen = 32; IVLine = 16; break;
                }
                if ((KeySize < MinKeyLen) || (KeySize > MaxKeyLen))
                {
                    throw new EElSymmetricCryptoError("Invalid key material");
                }

                int IVLength = (Buffer[StartIndex + 4 + KeySize] << 8) + Buffer[StartIndex + 5 + KeySize];
                // The IV must either be absent (length 0) or match the expected length for the
                // algorithm exactly. The size check then makes sure the IV and the digest both
                // fit.
                if (IVLine != IVLength && IVLength != 0 || Size < 38 + KeySize + IVLength)
                {
                    throw new EElSymmetricCryptoError("Invalid key material");
                }

                SBUtils.__Global.SetLength(ref DataHash, 0x20);
                SBUtils.__Global.Move(Buffer, StartIndex + 6 + KeySize + IVLength, DataHash, 0, 0x20);
                // The digest covers everything before it, 6 + KeySize + IVLength bytes. With a
                // 16-byte key and a 16-byte IV, it hashes 38 bytes and compares them with the 32
                // bytes stored at offset 38, in a 70-byte blob.
                Hash = SBUtils.__Global.DigestToByteArray256(SBSHA2.__Global.HashSHA256(Buffer, StartIndex, (uint)(6 + KeySize + IVLength)));
                if (!SBUtils.__Global.CompareMem(DataHash, 0, Hash, 0, 0x20))
                {
                    throw new EElSymmetricCryptoError("Invalid key material");
                }

                // The key's state is changed only after every check has passed. A rejected blob
                // therefore leaves the algorithm, value and IV unchanged.
                FAlgorithm = _Algorithm;
                SBUtils.__Global.SetLength(ref Key, KeySize);
                SBUtils.__Global.SetLength(ref IV, IVLength);
                SBUtils.__Global.Move(Buffer, StartIndex + 4, Key, 0, KeySize);
                SBUtils.__Global.Move(Buffer, StartIndex + 6 + KeySize, IV, 0, IVLength);
                this.Value = Key;
                this.IV = IV;
            }
            finally
            {
                DataHash = null;
                Hash = null;
            }
        }

        public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, TElCPParameters Params = default(TElCPParameters )) => ImportPublic(Buffer, StartIndex, Size, Params);

        public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = default(TElCPParameters ))
        {
            byte[] ResultHash;
            try
            {
                // The required size is the 38-byte overhead plus the key and IV lengths, with null
                // counted as empty.
                int RequiredSize = 38 + (this.Value == null ? 0 : this.Value.Length) + (this.IV == null ? 0 : this.IV.Length);
                if (Size < RequiredSize)
                {
                    // Calling with Size 0 is a size query: the needed length is returned in Size
                    // and nothing is written. Any other size that is too small throws.
                    if (Size == 0)
                    {
                        Size = 38 + (this.Value == null ? 0 : this.Value.Length) + (this.IV == null ? 0 : this.IV.Length);
                        return;
                    }
                    else
                    {
                        throw new EElSymmetricCryptoError("Buffer too small");
                    }
                }

                Size = 38 + (this.Value == null ? 0 : this.Value.Length) + (this.IV == null ? 0 : this.IV.Length);
                int ValueLength = this.Value == null ? 0 : this.Value.Length;
                int IvLength = this.IV == null ? 0 : this.IV.Length;
                Buffer[StartIndex + 0] = ((byte)(FAlgorithm >> 8 & 0x000000ff));
                Buffer[StartIndex + 1] = ((byte)(FAlgorithm & 0x000000ff));
                Buffer[StartIndex + 2] = ((byte)(ValueLength >> 8 & 0x000000ff));
                Buffer[StartIndex + 3] = ((byte)(ValueLength & 0x000000ff));
                SBUtils.__Global.Move(this.Value, 0, Buffer, StartIndex + 4, ValueLength);
                Buffer[StartIndex + 4 + ValueLength] = ((byte)(IvLength >> 8 & 0x000000ff));
                Buffer[StartIndex + 5 + ValueLength] = ((byte)(IvLength & 0x000000ff));
                SBUtils.__Global.Move(FIV, 0, Buffer, StartIndex + 6 + ValueLength, IvLength);
                // Size - 32 equals 6 + ValueLength + IvLength, so the digest covers the same span
                // that ImportPublic hashes. It is then written right after the IV.
                ResultHash = SBUtils.__Global.DigestToByteArray256(SBSHA2.__Global.HashSHA256(Buffer, StartIndex, (uint)(Size - 32)));
                SBUtils.__Global.Move(ResultHash, 0, Buffer, StartIndex + 6 + ValueLength + IvLength, 0x20);
            }
            finally
            {
                ResultHash = null;
            }
        }

        public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, TElCPParameters Params = default(TElCPParameters )) => ExportPublic(ref Buffer, StartIndex, ref Size, Params);

        /// <summary>
        /// Only the ID changes. The key bytes and the IV are kept, and they are not checked against
        /// the new algorithm's length limits.
        /// </summary>
        public override void ChangeAlgorithm(int Algorithm)
        {
            this.FAlgorithm = Algorithm;
        }

        public override void Reset()
        {
            // Clears the mode, IV and key bytes but keeps FAlgorithm.
            FMode = 0;
            SBUtils.__Global.SetLength(ref FIV, 0);
            SBUtils.__Global.SetLength(ref FValue, 0);
        }

        public override TElCustomCryptoKey Clone(TElCPParameters Params = default(TElCPParameters ))
        {
            // Only a key whose provider is the built-in provider can be cloned; any other provider
            // throws.
            if (!(FCryptoProvider is TElBuiltInCryptoProvider))
                throw new EElBuiltInCryptoProviderError("Unsupported crypto provider");
            // The new key is built with the provider-only constructor, so its algorithm starts at
            // 0; FAlgorithm is copied over afterwards.
            TElCustomCryptoKey result = new TElBuiltInSymmetricCryptoKey(FCryptoProvider);
            ((TElBuiltInSymmetricCryptoKey)result).FAlgorithm = FAlgorithm;
            ((TElBuiltInSymmetricCryptoKey)result).Mode = FMode;
            ((TElBuiltInSymmetricCryptoKey)result).IV = FIV;
            ((TElBuiltInSymmetricCryptoKey)result).Value = FValue;
            return result;
        }

        /// <summary>
        /// Symmetric keys have no separate public part, so the public clone is a full clone that
        /// includes the key bytes.
        /// </summary>
        public override TElCustomCryptoKey ClonePublic(TElCPParameters Params = default(TElCPParameters )) => Clone(Params);

        /// <summary>
        /// Does nothing: the key material stays in place. Reset is what empties it.
        /// </summary>
        public override void ClearPublic()
        {
        }

        public override void ClearSecret()
        {
        }

        /// <summary>
        /// Properties are not supported. The result is always an empty buffer, whatever the
        /// property ID or default value.
        /// </summary>
        public override byte[] GetKeyProp(byte[] PropID, byte[] Default = default(byte[] )) => SBUtils.__Global.EmptyBuffer;

        public override void SetKeyProp(byte[] PropID, byte[] Value)
        {
        }

        public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, TElCPParameters Params = default(TElCPParameters ))
        {
            byte[] b = default(byte[] );
            bool res = false;
            SBUtils.__Global.SetLength(ref b, 0);
            // Keys with different algorithm IDs are unequal, whatever their bytes. PublicOnly is
            // ignored, because the value and the IV are compared in every case.
            if (this.Algorithm != Source.Algorithm)
                return res;
            res = true;
            b = (Source as TElBuiltInSymmetricCryptoKey).Value;
            // Null and empty arrays both count as length 0, so they compare as equal. The lengths
            // are checked before the bytes so that CompareMem only reads within both arrays.
            int ValueLength = FValue == null ? 0 : FValue.Length;
            res = res && (b == null ? 0 : b.Length) == ValueLength;
            res = res && SBUtils.__Global.CompareMem(FValue, 0, b, 0, ValueLength);
            b = (Source as TElBuiltInSymmetricCryptoKey).IV;
            int IvLength = FIV == null ? 0 : FIV.Length;
            res = res && (b == null ? 0 : b.Length) == IvLength;
            res = res && SBUtils.__Global.CompareMem(FIV, 0, b, 0, IvLength);
            return res;
        }

        [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
        public class MetaClass : TElBuiltInCryptoKey.MetaClass
        {
            protected internal MetaClass() { }

            public static MetaClass Instance => instance;
            /// <summary>
            /// Shared singleton returned by both Instance and GetMetaClass.
            /// </summary>
            internal static readonly MetaClass instance = new MetaClass();

            public override Type ActualType => typeof(SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoKey);

            /// <summary>
            /// Factory for the OID-based constructor, which takes the algorithm and possibly the IV
            /// from the OID and its parameters.
            /// </summary>
            public object @new(TElCustomCryptoProvider CryptoProvider, byte[] AlgOID, byte[] AlgParams)
            {
                return new TElBuiltInSymmetricCryptoKey(CryptoProvider, AlgOID, AlgParams);
            }

            /// <summary>
            /// Factory for the provider-only constructor, which leaves the algorithm at 0.
            /// </summary>
            public override object @new(TElCustomCryptoProvider CryptoProvider)
            {
                return new TElBuiltInSymmetricCryptoKey(CryptoProvider);
            }
        }

        public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass() => MetaClass.instance;
    }
}
