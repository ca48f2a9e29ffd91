namespace SBCryptoProvBuiltInPKI
{
    using System;

    #region auxilliary override classes for the Builtin PKI crypto plug-in class
    using SBUtils;
    using SBCryptoProv;
    using SBCryptoProvBuiltIn;
    #region ECDH

    /// <summary>
    /// ECDH implmentation.
    /// </summary>
    public class TElBuiltInECDHPublicKeyCrypto : TElBuiltInPublicKeyCrypto
    {
        protected internal byte[] FSpool;

        protected override bool GetSupportsEncryption()
        {
            return true;
        }

        protected override bool GetSupportsSigning()
        {
            return false;
        }

        protected override void SetKeyMaterial(TElCustomCryptoKey Material)
        {
            // Only key material with algorithm 0x7405 is accepted. Anything else is rejected
            // before it is stored.
            if (!(Material.Algorithm == 0x7405))
            {
                throw new EElBuiltInCryptoProviderError("Bad key material");
            }

            FKeyMaterial = Material;
        }

        protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
        {
            base.WriteToOutput(Buffer, Index, Size);
        }

        protected override void Reset()
        {
            base.Reset();
            // Clears the spooled input so that data from an earlier operation never mixes into the
            // next one.
            SBUtils.__Global.SetLength(ref FSpool, 0);
        }

        protected override void Dispose(bool Disposing)
        {
            // Repeated Dispose calls return early, so the base class is disposed only once.
            if (IsDisposed)
            {
                return;
            }
            try
            {
                if (Disposing)
                {
                    FSpool = null;
                }
            } finally
            {
                // Base disposal runs even if clearing the spool throws.
                base.Dispose(Disposing);
            }
        }

        /// <summary>
        /// Initializes an instance of the TElBuiltInECDHPublicKeyCrypto class by the specified OID.
        /// </summary>
        /// <param name="OID">The OID.</param>
        public TElBuiltInECDHPublicKeyCrypto(byte[] OID)
        {
        }

        /// <summary>
        /// Initializes an instance of the TElBuiltInECDHPublicKeyCrypto class by the specified Alg.
        /// </summary>
        /// <param name="Alg">The Alg.</param>
        public TElBuiltInECDHPublicKeyCrypto(int Alg)
        {
        }

        /// <summary>
        /// Initializes an instance of the TElBuiltInECDHPublicKeyCrypto class.
        /// </summary>
        public TElBuiltInECDHPublicKeyCrypto()
        {
        }

        /// <summary>
        /// Initializes ECDH encryption mode.
        /// </summary>
        /// <remarks>
        /// This method may throw an exception, if the key is invalid.
        /// </remarks>
        public override void EncryptInit()
        {
            if (FKeyMaterial == null)
            {
                throw new EElBuiltInCryptoProviderError("Bad key material");
            }
            // Encryption mode emits the public point, so the key must hold one.
            if (!FKeyMaterial.IsPublic)
            {
                throw new EElBuiltInCryptoProviderError("Bad key material");
            }
            SBUtils.__Global.SetLength(ref FSpool, 0);
        }

        /// <summary>
        /// Causes ECDH component to process the specified buffer.
        /// </summary>
        /// <param name="Buffer">Data to process.</param>
        /// <param name="Index">An index of the first byte in the Buffer to process.</param>
        /// <param name="Size">Size of data in Buffer.</param>
        public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
        {
            // Input is only appended here. A null spool counts as length 0, so this also works
            // before any Init call.
            int L = FSpool != null ? 
                (((Array)(FSpool)).Length) : 0;
            SBUtils.__Global.SetLength(ref FSpool, L + Size);
            SBUtils.__Global.Move(Buffer, Index, FSpool, L, Size);
        }

        /// <summary>
        /// Finalizes ECDH encryption mode.
        /// </summary>
        /// <exception cref="EElBuiltInCryptoProviderError">
        /// Thrown if the key holds no public point.
        /// </exception>
        /// <remarks>
        /// The method produces the result that encodes public key.
        /// </remarks>
        public override void EncryptFinal()
        {
            // The output is the key's own public point Q. Any data spooled by EncryptUpdate is not
            // used.
            byte[] xBuf = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Q, null);
            if (!((0 != (((Array)(xBuf)) != null ?
                (((Array)(xBuf)).Length) : 0))))
            {
                throw new EElBuiltInCryptoProviderError("Invalid public key");
            }
            WriteToOutput(xBuf, 0, (((Array)(xBuf)) != null ?
                (((Array)(xBuf)).Length) : 0));
        }

        /// <summary>
        /// Initializes ECDH decryption mode.
        /// </summary>
        /// <remarks>
        /// This method may throw an exception, if the key is invalid.
        /// </remarks>
        public override void DecryptInit()
        {
            if (FKeyMaterial == null)
            {
                throw new EElBuiltInCryptoProviderError("Bad key material");
            }
            // Decryption mode multiplies by the secret scalar D, so a secret key is required.
            if (!FKeyMaterial.IsSecret)
            {
                throw new EElBuiltInCryptoProviderError("Bad key material");
            }
            SBUtils.__Global.SetLength(ref FSpool, 0);
        }

        /// <summary>
        /// Processes input buffer.
        /// </summary>
        /// <param name="Buffer">Data to process.</param>
        /// <param name="Index">An index of the first byte in the Buffer to process.</param>
        /// <param name="Size">Size of data in Buffer.</param>
        public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
        {
            // The peer point may arrive in several pieces. It is concatenated here and parsed only
            // in DecryptFinal.
            int L = FSpool != null ? 
                (((Array)(FSpool)).Length) : 0;
            SBUtils.__Global.SetLength(ref FSpool, L + Size);
            SBUtils.__Global.Move(Buffer, Index, FSpool, L, Size);
        }

        /// <summary>
        /// Finalizes ECDH decryption mode.
        /// </summary>
        /// <remarks>
        /// The method multiplies the peer's point from the input buffer by the secret key
        /// and outputs the X coordinate of the result.
        /// </remarks>
        /// <exception cref="EElBuiltInCryptoProviderError">
        /// Thrown if size or the input buffer equals zero or if the calculation
        /// failed.
        /// </exception>
        public override void DecryptFinal()
        {
            // An empty spool means no peer point was supplied after DecryptInit.
            if (!((0 < (((Array)(FSpool)) != null ?
                (((Array)(FSpool)).Length) : 0))))
            {
                throw new EElBuiltInCryptoProviderError("Invalid input block size");
            }
            byte[] xRes = null, xXp = null, xYp = null, 
                xA, xB, xD, xP, xN;
            
            try
            {
                SBMath.TLInt Xp, Yp, P, A, B, D, N, X, Y;
                int X1 = 0, 
                    X2 = 0,
                    Field,
                    FieldType;
                // The first call only reports the coordinate lengths in X1 and X2; its result is
                // ignored because the buffers are not sized yet.
                SBECCommon.__Global.BufferToPoint(FSpool, (FKeyMaterial as TElBuiltInECCryptoKey).FDomainParameters, ref xXp, ref X1, ref xYp, ref X2);
                // Sizes the coordinate buffers from the lengths reported above, so that the second
                // call can fill them.
                SBUtils.__Global.SetLength(ref xXp, X1);
                SBUtils.__Global.SetLength(ref xYp, X2);
                
                // Only this second call decides success; an input that does not decode to a point
                // on the key's domain stops here.
                if (!(SBECCommon.__Global.BufferToPoint(FSpool, (FKeyMaterial as TElBuiltInECCryptoKey).FDomainParameters, ref xXp, ref X1, ref xYp, ref X2)))
                {
                    throw new EElBuiltInCryptoProviderError("Decryption failed");
                }

                // All curve values are read from the key, so the peer point must belong to the
                // same domain parameters as the own secret key.
                xN = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
                xD = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
                xP = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
                xA = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
                xB = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);

                Field = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(
                    FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT, null), 0);
                FieldType = SBCryptoProvUtils.
                    __Global.GetIntegerPropFromBuffer(
                    FKeyMaterial.GetKeyProp(
                    SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);

                SBMath.__Global.LCreate(out Xp);
                SBMath.__Global.LCreate(out Yp);
                SBMath.__Global.LCreate(out P);
                SBMath.__Global.LCreate(out A);
                SBMath.__Global.LCreate(out B);
                SBMath.__Global.LCreate(out D);
                SBMath.__Global.LCreate(out N);
                SBMath.__Global.LCreate(out X);
                SBMath.__Global.LCreate(out Y);
                
                try
                {
                    SBUtils.__Global.PointerToLInt(
                        ref Xp, xXp, 
                        (((Array)(xXp)) != null ? (((Array)(xXp)).Length) : 0));
                    SBUtils.__Global.PointerToLInt(
                        ref Yp, xYp, 
                        (((Array)(xYp)) != null ? (((Array)(xYp)).Length) : 0));
                    SBUtils.__Global.PointerToLInt(
                        ref N, xN, (((Array)(xN)) != null ?
                        (((Array)(xN)).Length) : 0));
                    SBUtils.__Global.PointerToLInt(
                        ref D, xD, (((Array)(xD)) != null ? 
                        (((Array)(xD)).Length) : 0));
                    SBUtils.__Global.PointerToLInt(
                        ref P, xP, (((Array)(xP)) != null ?
                        (((Array)(xP)).Length) : 0));
                    SBUtils.__Global.PointerToLInt(
                        ref A, xA, (((Array)(xA)) != null ?
                        (((Array)(xA)).Length) : 0));
                    SBUtils.__Global.PointerToLInt(
                        ref B, xB, (((Array)(xB)) != null ?
                        (((Array)(xB)).Length) : 0));
                    
                    // Prime curves use P and A only; binary curves also need B. Any other field
                    // type gives no result.
                    if (FieldType == 0x6001) // PRIME
                    {
                        SBECMath.__Global.ECPFpExpJA(Xp, Yp, P, A, D, ref X, ref Y, Field);
                    }
                    else
                    {
                        if (FieldType == 0x6002) // CHAR_TWO
                        {
                            SBECMath.__Global.ECPF2mPExpLDA(Xp, Yp, A, B, P, D, ref X, ref Y, Field);
                        }
                        else
                        {
                            throw new SBECMath.EElECError("Decryption failed");
                        }
                    }
                    
                    // The coordinate is written in ceil(FieldBits / 8) bytes, padded on the left,
                    // e.g. 521 field bits give 66 bytes. This matches the pkoDecrypt estimate.
                    X1 = (FKeyMaterial as TElBuiltInECCryptoKey).FDomainParameters.FieldBits;
                    X1 = ((X1 + 7) / 8);
                    SBUtils.__Global.SetLength(ref xRes, X1);
                    SBUtils.__Global.LIntToPointer(X, ref xRes, ref X1);
                    WriteToOutput(xRes, 0, X1);
                } finally
                {
                    SBMath.__Global.LDestroy(ref Xp);
                    SBMath.__Global.LDestroy(ref Yp);
                    SBMath.__Global.LDestroy(ref A);
                    SBMath.__Global.LDestroy(ref B);
                    SBMath.__Global.LDestroy(ref P);
                    SBMath.__Global.LDestroy(ref D);
                    SBMath.__Global.LDestroy(ref N);
                    SBMath.__Global.LDestroy(ref X);
                    SBMath.__Global.LDestroy(ref Y);
                }
            } finally
            {
                xRes = null;
                xXp = null;
                xYp = null;
                xA = null;
                xB = null;
                xD = null;
                xP = null;
                xN = null;
            }
        }

        /// <summary>
        /// Returns the estimated size of the buffer required to hold the result
        /// of an operation.
        /// </summary>
        /// <param name="InBuffer">The input data buffer.</param>
        /// <param name="InIndex">The index in the buffer in bytes.</param>
        /// <param name="InSize">The input block size in bytes.</param>
        /// <param name="Operation">The operation to perform.</param>
        /// <returns> The estimated size of the output buffer in bytes.</returns>
        public override long EstimateOutputSize(byte[] InBuffer, long InIndex,
            long InSize, TSBBuiltInPublicKeyOperation Operation)
        {
            int L;

            // Sign and verify are rejected before the key is inspected, because this class does
            // not support signing.
            switch (Operation)
            {
                case TSBBuiltInPublicKeyOperation.pkoSign :
                case TSBBuiltInPublicKeyOperation.pkoVerify :
                    throw new EElBuiltInCryptoProviderError(
                        "Not a signing algorithm");
                default :
                    break;
            }            

            if (!(KeyMaterial.Algorithm == 0x7405))
            {
                throw new EElBuiltInCryptoProviderError("Bad key material");
            }

            // L is the field size in bytes, rounded up, e.g. 256 bits give 32.
            L = (FKeyMaterial as TElBuiltInECCryptoKey).FDomainParameters.FieldBits;
            L = ((L + 7) / 8);
            
            switch (Operation)
            {
                case TSBBuiltInPublicKeyOperation.pkoEncrypt :
                    // Room for one prefix byte plus two coordinates, e.g. 2 * 32 + 1 = 65 for a
                    // 256-bit field.
                    return (2 * L + 1);
                case TSBBuiltInPublicKeyOperation.pkoDecrypt :
                    // The shared secret is one coordinate of field size.
                    return L;
                default :
                    return 0;
            }
        }

        public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
        { return TElBuiltInECDHPublicKeyCrypto.MetaClass.Instance; }

        protected internal static string GetDescription()
        { return TElBuiltInECDHPublicKeyCrypto.MetaClass.instance.GetDescription(); }

        protected internal static string GetName()
        { return TElBuiltInECDHPublicKeyCrypto.MetaClass.instance.GetName(); }

        protected internal static bool IsAlgorithmSupported(byte[] OID)
        { return TElBuiltInECDHPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID); }

        protected internal static bool IsAlgorithmSupported(int Alg)
        { return TElBuiltInECDHPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg); }

        #region " VCL metaclass"

        /// <summary>
        /// VCL metaclass for TElBuiltInECDHPublicKeyCrypto
        /// </summary>
        public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
        {
            // Need to have a reference to the instance in the base metaclass; on the other hand,
            // this attribute hides its counterpart in the base metaclass.
            new internal readonly static TElBuiltInECDHPublicKeyCrypto.MetaClass instance = 
                new TElBuiltInECDHPublicKeyCrypto.MetaClass();

            protected internal MetaClass()
                : base()
            {
            }

            new public static  TElBuiltInECDHPublicKeyCrypto.MetaClass Instance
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
                    return typeof(TElBuiltInECDHPublicKeyCrypto);
                }
            }

            public override object @new()
            {
                return new TElBuiltInECDHPublicKeyCrypto();
            }

            public override object @new(int Alg)
            {
                return new TElBuiltInECDHPublicKeyCrypto(Alg);
            }

            public override object @new(byte[] OID)
            {
                return new TElBuiltInECDHPublicKeyCrypto(OID);
            }

            // Property getter implementations

            protected internal override string GetDescription()
            {
                return "Implements ECDH key exchange algorithm";
            }

            protected internal override string GetName()
            {
                return "ECDH";
            }
            
            /// <summary>
            /// No OID is reported as supported; only the integer algorithm check can succeed.
            /// </summary>
            protected internal override bool IsAlgorithmSupported(byte[] OID)
            {
                return false;
            }

            protected internal override bool IsAlgorithmSupported(int Alg)
            {
                return (Alg == 0x7409);
            }
        }
        #endregion
    }
    #endregion

    #endregion
}
