/*
 * Implements ECDSA key generation, signing and verification over prime or binary curves, plus the
 * exception types the EC code raises. Each entry point parses the big-endian curve parameters (A,
 * B, base point X/Y, order N, modulus P) into TLInt values. It then runs scalar multiplication
 * through SBECMath, picking the prime-field or binary-field routine by FldType, and writes results
 * back through truncated byte buffers. Generation and signing first check the caller's output
 * capacities: if any is too small they report the needed sizes and return false, so the caller can
 * allocate and call again. Every TLInt is created up front and released in a finally block.
 */
using System;

namespace SBECMath
{
    using SBMath;
    using SBUtils;

    /// <summary>
    /// Base exception for elliptic-curve arithmetic failures, also thrown by the ECDSA routines
    /// below for an unsupported field type; all constructors forward unchanged to EZalreNoError.
    /// </summary>
    public class EElECError : EZalreNoError
    {
        public EElECError(string Message) : 
                base(Message)
        {
        }
        
        public EElECError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
                base(Message, Code, Fake)
        {
        }

        public EElECError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
                base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}

namespace SBECCommon
{
    using SBMath;
    using SBStrUtils;

    /// <summary>
    /// Raised for point-compression problems; it derives from EElECError, so handlers for the
    /// general EC error also catch it.
    /// </summary>
    public class EElECPointCompressionError : SBECMath.EElECError
    {
        
        public EElECPointCompressionError(string Message) : 
                base(Message)
        {
        }

        public EElECPointCompressionError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
                base(Message, Code, Fake)
        {
        }

        public EElECPointCompressionError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake) : 
                base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }

}

namespace SBECDSA
{
    /// <summary>
    /// The two private constants are the only FldType values the routines accept; any other value
    /// makes them throw EElECError("Unsupported field") once they reach the curve step.
    /// </summary>
    public class __Global
    {
        private const int FieldTypePrime = 24577;
        private const int FieldTypeBinary = 24578;

        /// <summary>
        /// Produces a private scalar D in [1, N-1] and the public point Q = D·G, where G is (X, Y).
        /// On return true, DSize, QxSize and QySize hold the written lengths.
        /// </summary>
        public static bool GenerateEx(byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, byte[] P, int FldType, int Fld, 
            ref byte[] D, ref int DSize, ref byte[] Qx, ref int QxSize, ref byte[] Qy, ref int QySize)
        {
            SBMath.TLInt CurveA, CurveB, Modulus, BaseX, BaseY, Order, PrivKey, PubX, PubY, Rnd;
            int FieldSize, OrderSize;

            // Byte lengths are rounded up from bit counts: a 256-bit N gives (256+7)>>3 = 32
            // bytes.
            OrderSize = (SBUtils.__Global.BufferBitCount(N, 0, (N != null) ? N.Length : 0) + 7) >> 3;
            // The binary-field branch subtracts one bit before rounding, so a 257-bit P needs 32
            // bytes here, against 33 on the prime path.
            if (FldType == FieldTypePrime)
                FieldSize = (SBUtils.__Global.BufferBitCount(P, 0, (P != null) ? P.Length : 0) + 7) >> 3;
            else
                FieldSize = (SBUtils.__Global.BufferBitCount(P, 0, (P != null) ? P.Length : 0) + 7 - 1) >> 3;

            // Capacity negotiation: if any single buffer is short, all three sizes are overwritten
            // with the requirement. Nothing is generated in that case.
            if ((DSize < OrderSize) || (QxSize < FieldSize) || (QySize < FieldSize))
            {
                DSize = OrderSize;
                QxSize = FieldSize;
                QySize = FieldSize;
                return false;
            }

            SBMath.__Global.LCreate(out BaseX);
            SBMath.__Global.LCreate(out BaseY);
            SBMath.__Global.LCreate(out CurveA);
            SBMath.__Global.LCreate(out CurveB);
            SBMath.__Global.LCreate(out Order);
            SBMath.__Global.LCreate(out Modulus);
            SBMath.__Global.LCreate(out PrivKey);
            SBMath.__Global.LCreate(out PubX);
            SBMath.__Global.LCreate(out PubY);
            SBMath.__Global.LCreate(out Rnd);

            // The finally block runs on every exit, including exceptions from parsing or the curve
            // routines, so all ten TLInt values are always destroyed.
            try
            {
                SBUtils.__Global.PointerToLInt(ref Modulus, P, (P != null) ? P.Length : 0);
                SBUtils.__Global.PointerToLInt(ref Order, N, (N != null) ? N.Length : 0);
                // Coordinates and curve coefficients go through BufferToFieldElement with the
                // modulus, while P and N themselves are read as plain integers.
                SBECCommon.__Global.BufferToFieldElement(X, ref BaseX, Modulus);
                SBECCommon.__Global.BufferToFieldElement(Y, ref BaseY, Modulus);
                SBECCommon.__Global.BufferToFieldElement(A, ref CurveA, Modulus);
                SBECCommon.__Global.BufferToFieldElement(B, ref CurveB, Modulus);

                // Draws random data the length of Order and reduces it mod N. It retries while the
                // result is zero, because a zero private key would give the point at infinity.
                do
                {
                    SBMath.__Global.LGenerate(ref Rnd, Order.Length);
                    SBMath.__Global.LModEx(Rnd, Order, ref PrivKey);
                } while (SBMath.__Global.LNull(PrivKey));

                // Fld is passed straight to the curve routine alongside the field-type choice.
                if (FldType == FieldTypePrime)
                    SBECMath.__Global.ECPFpExpJA(BaseX, BaseY, Modulus, CurveA, PrivKey, ref PubX, ref PubY, Fld);
                else if (FldType == FieldTypeBinary)
                    SBECMath.__Global.ECPF2mPExpLDA(BaseX, BaseY, CurveA, CurveB, Modulus, PrivKey, ref PubX, ref PubY, Fld);
                else
                    throw new SBECMath.EElECError("Unsupported field");

                // Writing happens only after the scalar multiplication succeeds, so on an
                // exception the caller's buffers are untouched.
                SBUtils.__Global.LIntToPointerTrunc(PrivKey, ref D, ref DSize);
                SBUtils.__Global.LIntToPointerTrunc(PubX, ref Qx, ref QxSize);
                SBUtils.__Global.LIntToPointerTrunc(PubY, ref Qy, ref QySize);
                return true;
            }
            finally
            {
                SBMath.__Global.LDestroy(ref BaseX);
                SBMath.__Global.LDestroy(ref BaseY);
                SBMath.__Global.LDestroy(ref CurveA);
                SBMath.__Global.LDestroy(ref CurveB);
                SBMath.__Global.LDestroy(ref Order);
                SBMath.__Global.LDestroy(ref Modulus);
                SBMath.__Global.LDestroy(ref PrivKey);
                SBMath.__Global.LDestroy(ref PubX);
                SBMath.__Global.LDestroy(ref PubY);
                SBMath.__Global.LDestroy(ref Rnd);
            }
        }

        /// <summary>
        /// Signs a precomputed hash with private scalar D, producing r = (k·G).x mod N and s =
        /// k⁻¹·(h + D·r) mod N. Like GenerateEx, it returns false with updated RSize/SSize when the
        /// output buffers are too small.
        /// </summary>
        public static bool SignEx(byte[] hash, byte[] D, byte[] A, byte[] B, byte[] X, byte[] Y, byte[] N, 
            byte[] P, int FldType, int Fld, int Flag, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
        {
            int RequiredKeySize, BitCountDiff;
            SBMath.TLInt BaseX, BaseY, CurveA, CurveB, Order, Modulus, PtX, PtY, K, KInv, Tmp, HashInt, PrivKey, RInt, SInt;

            SBMath.__Global.LCreate(out HashInt); SBMath.__Global.LCreate(out BaseX); SBMath.__Global.LCreate(out BaseY); SBMath.__Global.LCreate(out CurveA);
            SBMath.__Global.LCreate(out CurveB); SBMath.__Global.LCreate(out Order); SBMath.__Global.LCreate(out Modulus); SBMath.__Global.LCreate(out PrivKey);
            SBMath.__Global.LCreate(out RInt); SBMath.__Global.LCreate(out SInt); SBMath.__Global.LCreate(out PtX); SBMath.__Global.LCreate(out PtY);
            SBMath.__Global.LCreate(out K); SBMath.__Global.LCreate(out KInv); SBMath.__Global.LCreate(out Tmp);

            try
            {
                SBUtils.__Global.PointerToLInt(ref Modulus, P, (P != null) ? P.Length : 0);
                SBUtils.__Global.PointerToLInt(ref Order, N, (N != null) ? N.Length : 0);
                SBECCommon.__Global.BufferToFieldElement(X, ref BaseX, Modulus);
                SBECCommon.__Global.BufferToFieldElement(Y, ref BaseY, Modulus);
                SBECCommon.__Global.BufferToFieldElement(A, ref CurveA, Modulus);
                SBECCommon.__Global.BufferToFieldElement(B, ref CurveB, Modulus);
                // R and S sizes come from the bit length of the order, not of the field modulus.
                RequiredKeySize = (int)((SBMath.__Global.LBitCount(Order) + 7) >> 3);

                // A private key longer than the order's byte length is rejected with an exception,
                // while too-small outputs only return false.
                if (((D != null) ? D.Length : 0) > RequiredKeySize)
                    throw new SBECMath.EElECError("Invalid EC parameter");

                // This check comes after the curve parameters are parsed, because the required
                // size depends on the parsed order.
                if ((SSize < RequiredKeySize) || (RSize < RequiredKeySize))
                {
                    RSize = RequiredKeySize;
                    SSize = RequiredKeySize;
                    return false;
                }

                SBUtils.__Global.PointerToLInt(ref HashInt, hash, (hash != null) ? hash.Length : 0);
                SBUtils.__Global.PointerToLInt(ref PrivKey, D, (D != null) ? D.Length : 0);
                // Bit 0 of Flag picks how the hash becomes an integer. When clear, it keeps only
                // the leftmost order-length bits: a 64-byte hash against a 256-bit order gives
                // 512-256 = 256, so HashInt is shifted right by 256.
                if ((Flag & 1) != 0)
                {
                    if (SBMath.__Global.LGreater(Order, HashInt))
                    {
                        SBMath.__Global.LModEx(HashInt, Order, ref Tmp);
                        SBMath.__Global.LCopy(ref HashInt, Tmp);
                    }
                }
                else
                {
                    BitCountDiff = ((hash != null) ? hash.Length : 0) * 8 - (int)SBMath.__Global.LBitCount(Order);
                    if (BitCountDiff > 0)
                        SBMath.__Global.LShrEx(ref HashInt, BitCountDiff);
                }

                // Each pass draws a fresh nonce k and reduces it mod N. A zero result is replaced
                // by 0+1 = 1, so k is never zero.
                do
                {
                    SBMath.__Global.LGenerate(ref K, (RequiredKeySize + 3) >> 2);
                    SBMath.__Global.LModEx(K, Order, ref Tmp);
                    if (SBMath.__Global.LNull(Tmp))
                        SBMath.__Global.LAdd(Tmp, 1u, ref K);
                    else
                        SBMath.__Global.LCopy(ref K, Tmp);

                    if (FldType == FieldTypePrime)
                        SBECMath.__Global.ECPFpExpJA(BaseX, BaseY, Modulus, CurveA, K, ref PtX, ref PtY, Fld);
                    else if (FldType == FieldTypeBinary)
                        SBECMath.__Global.ECPF2mPExpLDA(BaseX, BaseY, CurveA, CurveB, Modulus, K, ref PtX, ref PtY, Fld);
                    else
                        throw new SBECMath.EElECError("Unsupported field");

                    // The loop repeats with a new k whenever r = x mod N comes out zero, since a
                    // zero r is not a usable signature component.
                    SBMath.__Global.LModEx(PtX, Order, ref RInt);
                } while (SBMath.__Global.LNull(RInt));

                // LGCD's fourth output is used as k⁻¹ mod N in the s formula below.
                SBMath.__Global.LGCD(K, Order, ref Tmp, ref KInv);
                // PtX and PtY are reused as scratch: PtY = D·r, then PtX = D·r + h, then PtY =
                // (D·r + h)·k⁻¹, and finally the result is reduced mod N into SInt.
                SBMath.__Global.LMult(PrivKey, RInt, ref PtY);
                SBMath.__Global.LAdd(PtY, HashInt, ref PtX);
                SBMath.__Global.LMult(PtX, KInv, ref PtY);
                SBMath.__Global.LModEx(PtY, Order, ref SInt);
                SBUtils.__Global.LIntToPointerTrunc(RInt, ref R, ref RSize);
                SBUtils.__Global.LIntToPointerTrunc(SInt, ref S, ref SSize);
                return true;
            }
            finally
            {
                SBMath.__Global.LDestroy(ref HashInt); SBMath.__Global.LDestroy(ref BaseX); SBMath.__Global.LDestroy(ref BaseY); SBMath.__Global.LDestroy(ref CurveA);
                SBMath.__Global.LDestroy(ref CurveB); SBMath.__Global.LDestroy(ref Order); SBMath.__Global.LDestroy(ref Modulus); SBMath.__Global.LDestroy(ref PrivKey);
                SBMath.__Global.LDestroy(ref RInt); SBMath.__Global.LDestroy(ref SInt); SBMath.__Global.LDestroy(ref PtX); SBMath.__Global.LDestroy(ref PtY);
                SBMath.__Global.LDestroy(ref K); SBMath.__Global.LDestroy(ref KInv); SBMath.__Global.LDestroy(ref Tmp);
            }
        }

        /// <summary>
        /// Checks (R, S) against the hash and public point (Qx, Qy). It returns false for a
        /// malformed key or signature and for a mismatch, and throws only for an unsupported field
        /// type.
        /// </summary>
        public static bool VerifyEx(byte[] hash, byte[] Qx, byte[] Qy, byte[] R, byte[] S, byte[] A, byte[] B, byte[] X, 
            byte[] Y, byte[] N, byte[] P, int FldType, int Fld, int Flags)
        {
            int RequiredKeySize, BitCountDiff;
            SBMath.TLInt HashInt, BaseX, BaseY, CurveA, CurveB, Order, Modulus, PubX, PubY, RInt, SInt, SInv,
                Pt1X, Pt1Y, Pt2X, Pt2Y, U1, U2, Tmp;

            SBMath.__Global.LCreate(out HashInt); SBMath.__Global.LCreate(out BaseX); SBMath.__Global.LCreate(out BaseY); SBMath.__Global.LCreate(out CurveA);
            SBMath.__Global.LCreate(out CurveB); SBMath.__Global.LCreate(out Order); SBMath.__Global.LCreate(out Modulus); SBMath.__Global.LCreate(out PubX);
            SBMath.__Global.LCreate(out PubY); SBMath.__Global.LCreate(out RInt); SBMath.__Global.LCreate(out SInt); SBMath.__Global.LCreate(out SInv);
            SBMath.__Global.LCreate(out Pt1X); SBMath.__Global.LCreate(out Pt1Y); SBMath.__Global.LCreate(out Pt2X); SBMath.__Global.LCreate(out Pt2Y);
            SBMath.__Global.LCreate(out U1); SBMath.__Global.LCreate(out U2); SBMath.__Global.LCreate(out Tmp);

            try
            {
                SBUtils.__Global.PointerToLInt(ref Modulus, P, (P != null) ? P.Length : 0);
                SBUtils.__Global.PointerToLInt(ref Order, N, (N != null) ? N.Length : 0);
                SBECCommon.__Global.BufferToFieldElement(X, ref BaseX, Modulus);
                SBECCommon.__Global.BufferToFieldElement(Y, ref BaseY, Modulus);
                SBECCommon.__Global.BufferToFieldElement(A, ref CurveA, Modulus);
                SBECCommon.__Global.BufferToFieldElement(B, ref CurveB, Modulus);
                // Unlike SignEx, the size limit here comes from the modulus, since it bounds the
                // public-key coordinates.
                RequiredKeySize = (int)((SBMath.__Global.LBitCount(Modulus) + 7) >> 3);

                // Oversized public-key coordinates make the check fail with false instead of an
                // exception.
                if ((((Qx != null) ? Qx.Length : 0) > RequiredKeySize) || (((Qy != null) ? Qy.Length : 0) > RequiredKeySize))
                    return false;

                SBECCommon.__Global.BufferToFieldElement(Qx, ref PubX, Modulus);
                SBECCommon.__Global.BufferToFieldElement(Qy, ref PubY, Modulus);
                SBUtils.__Global.PointerToLInt(ref HashInt, hash, (hash != null) ? hash.Length : 0);
                SBUtils.__Global.PointerToLInt(ref RInt, R, (R != null) ? R.Length : 0);
                SBUtils.__Global.PointerToLInt(ref SInt, S, (S != null) ? S.Length : 0);

                // Hash conversion matches SignEx exactly. Flags bit 0 must be set the same way the
                // signer set it, or the recomputed value will differ.
                if ((Flags & 1) != 0)
                {
                    if (SBMath.__Global.LGreater(Order, HashInt))
                    {
                        SBMath.__Global.LModEx(HashInt, Order, ref Tmp);
                        SBMath.__Global.LCopy(ref HashInt, Tmp);
                    }
                }
                else
                {
                    BitCountDiff = ((hash != null) ? hash.Length : 0) * 8 - (int)SBMath.__Global.LBitCount(Order);
                    if (BitCountDiff > 0)
                        SBMath.__Global.LShrEx(ref HashInt, BitCountDiff);
                }

                // Zero values of r or s are rejected here before the inverse is taken.
                if ((SBMath.__Global.LGreater(RInt, Order)) || (SBMath.__Global.LGreater(SInt, Order)) || (SBMath.__Global.LNull(RInt)) || (SBMath.__Global.LNull(SInt)))
                    return false;

                // u1 = h·s⁻¹ mod N and u2 = r·s⁻¹ mod N, with Tmp reused for each product before
                // reduction.
                SBMath.__Global.LGCD(SInt, Order, ref Tmp, ref SInv);
                SBMath.__Global.LMult(SInv, HashInt, ref Tmp);
                SBMath.__Global.LModEx(Tmp, Order, ref U1);
                SBMath.__Global.LMult(SInv, RInt, ref Tmp);
                SBMath.__Global.LModEx(Tmp, Order, ref U2);

                // Computes u1·G + u2·Q. The sum is written into BaseX/BaseY, since the base point
                // is no longer needed at this stage.
                if (FldType == FieldTypePrime)
                {
                    SBECMath.__Global.ECPFpExpJA(BaseX, BaseY, Modulus, CurveA, U1, ref Pt1X, ref Pt1Y, Fld);
                    SBECMath.__Global.ECPFpExpJA(PubX, PubY, Modulus, CurveA, U2, ref Pt2X, ref Pt2Y, Fld);
                    SBECMath.__Global.ECPFpAdd(Pt1X, Pt1Y, Pt2X, Pt2Y, Modulus, CurveA, ref BaseX, ref BaseY, Fld);
                }
                else if (FldType == FieldTypeBinary)
                {
                    SBECMath.__Global.ECPF2mPExpLDA(BaseX, BaseY, CurveA, CurveB, Modulus, U1, ref Pt1X, ref Pt1Y, Fld);
                    SBECMath.__Global.ECPF2mPExpLDA(PubX, PubY, CurveA, CurveB, Modulus, U2, ref Pt2X, ref Pt2Y, Fld);
                    SBECMath.__Global.ECPF2mPAdd(Pt1X, Pt1Y, Pt2X, Pt2Y, CurveA, CurveB, Modulus, ref BaseX, ref BaseY, Fld);
                }
                else
                    throw new SBECMath.EElECError("Unsupported field");

                // An empty x coordinate from the point addition is treated as a failed
                // verification.
                if (BaseX.Length == 0)
                    return false;

                // The signature is valid when the x coordinate of the sum, reduced mod N, equals
                // r.
                SBMath.__Global.LModEx(BaseX, Order, ref Tmp);
                return SBMath.__Global.LEqual(Tmp, RInt);
            }
            finally
            {
                SBMath.__Global.LDestroy(ref HashInt); SBMath.__Global.LDestroy(ref BaseX); SBMath.__Global.LDestroy(ref BaseY); SBMath.__Global.LDestroy(ref CurveA);
                SBMath.__Global.LDestroy(ref CurveB); SBMath.__Global.LDestroy(ref Order); SBMath.__Global.LDestroy(ref Modulus); SBMath.__Global.LDestroy(ref PubX);
                SBMath.__Global.LDestroy(ref PubY); SBMath.__Global.LDestroy(ref RInt); SBMath.__Global.LDestroy(ref SInt); SBMath.__Global.LDestroy(ref SInv);
                SBMath.__Global.LDestroy(ref Pt1X); SBMath.__Global.LDestroy(ref Pt1Y); SBMath.__Global.LDestroy(ref Pt2X); SBMath.__Global.LDestroy(ref Pt2Y);
                SBMath.__Global.LDestroy(ref U1); SBMath.__Global.LDestroy(ref U2); SBMath.__Global.LDestroy(ref Tmp);
            }
        }
    }

    /// <summary>
    /// Unit adds no members; it exposes the same static ECDSA routines under a second class name.
    /// </summary>
    public class Unit : __Global
    {

    }
}
