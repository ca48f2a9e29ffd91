/*
 * Implements ElGamal over TLInt big integers. Generate builds a prime P whose P-1 is 2·Q times
 * QBitCount primes of P1BitCount bits, finds a generator G by testing it against those factors,
 * and draws a private X with public Y = G^X mod P. Encrypt/Decrypt and Sign/Verify work on these
 * key values and return false when an input exceeds P; each of these five methods creates its
 * temporaries with LCreate and releases them in a finally block with LDestroy. WienerQBits, backed
 * by WienerQBitsTable, sizes Q and the random exponents from the modulus size. EncodeResult and
 * DecodeResult move a pair of byte strings into and out of a DER SEQUENCE of two INTEGERs, using
 * caller-sized buffers that report the needed size when too small.
 */
using System;
#pragma warning disable CS0660, CS0661, CS0626, CS1591, BC42022
namespace SBElgamal
{
    public partial class __Global
    {
        /// <summary>
        /// Maps modulus bit sizes (first column, an upper bound) to exponent bit sizes (second
        /// column); WienerQBits takes the first row whose bound is at least the requested size.
        /// </summary>
        private static readonly int[,] WienerQBitsTable = new int[,]
        {
            { 512, 119 }, { 768, 145 }, { 1024, 165 }, { 1280, 183 }, { 1536, 198 },
            { 1792, 212 }, { 2048, 225 }, { 2304, 237 }, { 2560, 249 }, { 2816, 259 },
            { 3072, 269 }, { 3328, 279 }, { 3584, 288 }, { 3840, 296 }, { 4096, 305 },
            { 4352, 313 }, { 4608, 320 }, { 4864, 328 }, { 5120, 335 }
        };

        /// <summary>
        /// Returns true with P, G, X and Y filled, or false when Bits is under 512 or when one of
        /// the prime generation, primality or modular power calls throws EElMathException.
        /// </summary>
        public static bool Generate(int Bits, SBMath.TLInt P, SBMath.TLInt G, SBMath.TLInt X, SBMath.TLInt Y, SBMath.TSBMathProgressFunc ProgressFunc = null, object Data = null)
        {
            byte[] DigitArray = default;
            bool Result = false;
            int Index = default, BitCount2 = default;
            if (Bits < 512)
                return Result;
            int QBits = default;
            QBits = WienerQBits(Bits);
            int QBitCount = default, P1BitCount = default;
            // QBitCount is how many P1BitCount-bit primes go into P-1 besides Q and 2, and QBits
            // is then recomputed so the parts add up to Bits. For Bits = 1024: QBits 165,
            // QBitCount = 858/165 = 5, P1BitCount = 858/5 = 171, QBits = 1024 - 855 = 169.
            QBitCount = (Bits - QBits - 1) / QBits;
            P1BitCount = (Bits - QBits - 1) / QBitCount;
            QBits = Bits - P1BitCount * QBitCount;
            int P1PCount = default;
            // The candidate pool holds about three times as many primes as are used, at least 15,
            // so DecP1LastBitCount has many subsets to try before the pool is regenerated; for
            // 1024 bits this is 17.
            P1PCount = 3 * QBitCount + 2;
            if (P1PCount < 15)
                P1PCount = 15;
            SBMath.TLInt[] P1P = new SBMath.TLInt[P1PCount];
            SBUtils.__Global.SetLength(ref DigitArray, P1PCount);
            SBMath.TLInt Q = default, Dig = default, Rem = default, Temp = default, P1 = default;
            SBMath.__Global.LCreate(out Q);
            SBMath.__Global.LCreate(out P1);
            SBMath.__Global.LCreate(out Rem);
            SBMath.__Global.LCreate(out Dig);
            SBMath.__Global.LCreate(out Temp);
            int a = P1PCount - 1;
            for (Index = 0; Index <= a; Index++)
                SBMath.__Global.LCreate(out P1P[Index]);
            try
            {
                bool DataFound = false;
                int a1 = default, a2 = default;
                int b = default;
                int ErrQCount = default, ErrPCount = default;
                do
                {
                    try
                    {
                        // A fresh Q and a fresh pool are drawn on each pass of the outer loop,
                        // that is, after every subset of the previous pool has failed.
                        SBMath.__Global.LGenPrimeEx(Q, QBits, false, ProgressFunc, Data, true);
                        b = P1PCount - 1;
                        for (Index = 0; Index <= b; Index++)
                        {
                            SBMath.__Global.LGenPrimeEx(P1P[Index], P1BitCount, false, ProgressFunc, Data, false);
                        }
                    }
                    catch (SBMath.EElMathException)
                    {
                        return Result;
                    }

                    a1 = P1PCount - 1;
                    for (Index = QBitCount; Index <= a1; Index++)
                    {
                        DigitArray[Index] = 0;
                    }
                    // DigitArray marks which pool primes are multiplied in; the first selection
                    // takes the first QBitCount entries, and DecP1LastBitCount keeps the count of
                    // ones unchanged.
                    a2 = QBitCount - 1;
                    for (Index = 0; Index <= a2; Index++)
                    {
                        DigitArray[Index] = 1;
                    }
                    ErrQCount = 0;
                    ErrPCount = 0;
                    bool f1;
                    do
                    {
                        // Candidate P = 2·Q·(product of the marked primes) + 1, so the
                        // factorization of P-1 is known by construction.
                        SBMath.__Global.LMultSh(Q, 2, ref P);
                        b = P1PCount - 1;
                        for (Index = 0; Index <= b; Index++)
                        {
                            if (DigitArray[Index] == 1)
                            {
                                SBMath.__Global.LMult(P, P1P[Index], ref Temp);
                                SBMath.__Global.LCopy(ref P, Temp);
                            }
                        }

                        SBMath.__Global.LAdd(P, 1, ref P);
                        BitCount2 = (int)SBMath.__Global.LBitCount(P);
                        // After 20 candidates that are too short (or, below, too long) Q is
                        // regenerated one bit larger (or smaller) and both counters restart; the
                        // changed QBits also sets the size of X later.
                        if (BitCount2 < Bits)
                        {
                            ErrQCount = ErrQCount + 1;
                            if (ErrQCount >= 20)
                            {
                                ErrQCount = 0;
                                ErrPCount = 0;
                                QBits = QBits + 1;
                                try
                                {
                                    SBMath.__Global.LGenPrimeEx(Q, QBits, false, ProgressFunc, Data, true);
                                }
                                catch (SBMath.EElMathException)
                                {
                                    return Result;
                                }
                            }
                        }

                        if (BitCount2 > Bits)
                        {
                            ErrPCount = ErrPCount + 1;
                            if (ErrPCount >= 20)
                            {
                                ErrQCount = 0;
                                ErrPCount = 0;
                                QBits = QBits - 1;
                                try
                                {
                                    SBMath.__Global.LGenPrimeEx(Q, QBits, false, ProgressFunc, Data, true);
                                }
                                catch (SBMath.EElMathException)
                                {
                                    return Result;
                                }
                            }
                        }

                        try
                        {
                            // Only a candidate of exactly Bits bits goes to the primality test.
                            if (BitCount2 == Bits && SBMath.__Global.LIsPrime(P, ProgressFunc, Data, true))
                                DataFound = true;
                        }
                        catch (SBMath.EElMathException)
                        {
                            return Result;
                        }

                        // When stepping to the next subset fails, every subset of this pool has
                        // been used, so the inner loop ends and the outer loop draws new primes.
                        f1 = DataFound || !DecP1LastBitCount(ref DigitArray);
                    }
                    while (!f1);
                }
                while (!DataFound);
                DataFound = false;
                // P1 = P-1 is kept as the dividend for the generator test.
                SBMath.__Global.LSub(P, 1, ref P1);
                int rIndex = 0;
                int f2 = P1PCount - 1;
                // Moves the marked primes to the front of P1P; Q and the constant 2 are then
                // appended, so the first rIndex entries are the QBitCount + 2 prime factors of
                // P-1. There is room because P1PCount is at least 3·QBitCount + 2. The swap leaves
                // an unused pool prime in Q, which the finally block destroys.
                for (Index = 0; Index <= f2; Index++)
                {
                    if (DigitArray[Index] == 1)
                    {
                        if (Index != rIndex)
                            SBMath.__Global.LSwap(ref P1P[rIndex], ref P1P[Index]);

                        rIndex = rIndex + 1;
                    }
                }

                SBMath.__Global.LSwap(ref P1P[rIndex], ref Q);
                P1P[rIndex + 1].Length = 1;
                P1P[rIndex + 1].Digits[0] = 2;
                rIndex = rIndex + 2;
                // G is a one-digit value starting at 5; only Digits[0] is incremented between
                // attempts.
                G.Digits[0] = 4;
                G.Length = 1;
                do
                {
                    G.Digits[0] = G.Digits[0] + 1;
                    b = rIndex - 1;
                    for (Index = 0; Index <= b; Index++)
                    {
                        // For each prime factor of P-1, G is raised mod P to the LDiv result held
                        // in Rem; a result of 1 rejects G, the for loop breaks without setting
                        // DataFound, and the next G is tried. G is accepted only when the last
                        // factor passes.
                        SBMath.__Global.LDiv(P1, P1P[Index], ref Rem, ref Dig);
                        try
                        {
                            SBMath.__Global.LMModPower(G, Rem, P, ref Dig, ProgressFunc, Data, true);
                        }
                        catch (SBMath.EElMathException)
                        {
                            return Result;
                        }

                        // Trimming drops leading zero digits so the one-digit comparison with 1
                        // holds.
                        SBMath.__Global.LTrim(ref Dig);
                        if (Dig.Length == 1 && Dig.Digits[0] == 1)
                            break;

                        if (Index == rIndex - 1)
                            DataFound = true;
                    }
                }
                while (!DataFound);
                // The length argument is (QBits<<1)>>3, e.g. 42 for QBits = 169; X is then halved
                // until it is not greater than P and forced odd.
                SBUtils.__Global.SBRndGenerateLInt(X, (QBits << 1) >> 3);
                while (SBMath.__Global.LGreater(X, P))
                    SBMath.__Global.LShr(ref X);
                X.Digits[0] = X.Digits[0] | 1u;
                try
                {
                    // Y = G^X mod P is the public value paired with the private X.
                    SBMath.__Global.LMModPower(G, X, P, ref Y, ProgressFunc, Data, true);
                }
                catch (SBMath.EElMathException)
                {
                    return Result;
                }

                Result = true;
            }

            finally
            {
                SBMath.__Global.LDestroy(ref Rem);
                SBMath.__Global.LDestroy(ref Dig);
                SBMath.__Global.LDestroy(ref Q);
                SBMath.__Global.LDestroy(ref P1);
                SBMath.__Global.LDestroy(ref Temp);
                int c = P1PCount - 1;
                for (Index = 0; Index <= c; Index++)
                    SBMath.__Global.LDestroy(ref P1P[Index]);
            }

            return Result;
        }

        /// <summary>
        /// Returns the exponent size for a PBits-bit modulus: 1000 gives 165 (first bound at least
        /// 1000 is 1024), 512 or less gives 119, and above 5120 the formula PBits/8 + 200 applies,
        /// e.g. 6000 gives 950.
        /// </summary>
        internal static int WienerQBits(int PBits)
        {
            int Index = default, Result = default;
            int a = default;
            a = WienerQBitsTable.GetLength(0) - 1;
            for (Index = 0; Index <= a; Index++)
            {
                if (PBits <= WienerQBitsTable[Index, 0])
                {
                    Result = WienerQBitsTable[Index, 1];
                    return Result;
                }
            }

            return (PBits >> 3) + 200;
        }

        /// <summary>
        /// Advances the 0/1 selection to the next arrangement with the same number of ones: the
        /// first run of ones is found, its last one moves up one slot, and the rest of that run is
        /// packed at the start. Returns false when that run reaches the array's end, or when there
        /// are no ones or no array, meaning every arrangement has been visited. Example: 1100 →
        /// 1010 → 0110 → 1001 → 0101 → 0011, then false.
        /// </summary>
        private static bool DecP1LastBitCount(ref byte[] Data)
        {
            int ia = Data != null ? Data.Length : 0;
            int Index = default, a = default;
            int ra = ia;
            Index = 0;
            while (Index < ra && Data[Index] == 0)
                Index = Index + 1;

            int ZCount = 0;
            a = Index;
            while (a < ra && Data[a] != 0)
            {
                ZCount = ZCount + 1;
                a = a + 1;
            }

            if (a >= ra)
                return false;
            Data[a] = Data[a - 1];
            for (ra = 0; ra <= ZCount - 2; ra++)
                Data[ra] = Data[ra + Index];

            for (ra = ZCount - 1; ra <= a - 1; ra++)
                Data[ra] = 0;

            return true;
        }

        /// <summary>
        /// Produces the ciphertext pair A = G^R mod P and B = Y^R·Src mod P for a random odd R;
        /// returns false without touching A or B if Src, G or Y exceeds P.
        /// </summary>
        public static bool Encrypt(SBMath.TLInt Src, SBMath.TLInt P, SBMath.TLInt G, SBMath.TLInt Y, SBMath.TLInt A, SBMath.TLInt B)
        {
            bool result = false;
            SBMath.TLInt R = default, T = default, KE = default, Modulo = default, Modulo2 = default;
            int RSize = default;
            if (((SBMath.__Global.LGreater(Src, P)) || (SBMath.__Global.LGreater(G, P))) || (SBMath.__Global.LGreater(Y, P)))
                return result;
            SBMath.__Global.LCreate(out R);
            SBMath.__Global.LCreate(out T);
            SBMath.__Global.LCreate(out KE);
            SBMath.__Global.LCreate(out Modulo);
            SBMath.__Global.LCreate(out Modulo2);
            try
            {
                // R's length in 32-bit digits: the modulus size P.Length·32 bits goes through
                // WienerQBits and is rounded up to whole digits, e.g. 32 digits → 1024 bits → 165
                // bits → 6 digits.
                RSize = (WienerQBits((int)(P.Length << 5)) + 31) >> 5;
                bool f1;
                do
                {
                    // R is redrawn until LGCD reports a gcd of 1 with Modulo; setting the low bit
                    // makes every candidate odd.
                    SBMath.__Global.LGenerate(ref R, RSize);
                    R.Digits[0] = R.Digits[0] | 1u;
                    SBMath.__Global.LSub(P, Modulo2, ref Modulo);
                    SBMath.__Global.LGCD(R, Modulo, ref T, ref KE);
                    f1 = (T.Length == 1) && (T.Digits[0] == 1UL);
                }
                while (!f1);
                SBMath.__Global.LMModPower(G, R, P, ref A, null, null, false);
                SBMath.__Global.LMModPower(Y, R, P, ref T, null, null, false);
                SBMath.__Global.LMult(T, Src, ref Modulo);
                SBMath.__Global.LModEx(Modulo, P, ref B);
                result = true;
            }

            finally
            {
                SBMath.__Global.LDestroy(ref R);
                SBMath.__Global.LDestroy(ref T);
                SBMath.__Global.LDestroy(ref KE);
                SBMath.__Global.LDestroy(ref Modulo);
                SBMath.__Global.LDestroy(ref Modulo2);
            }

            return result;
        }

        /// <summary>
        /// Recovers Dest = B·(A^-1)^X mod P from a pair made by Encrypt; returns false if G, X, A
        /// or B exceeds P.
        /// </summary>
        public static bool Decrypt(SBMath.TLInt P, SBMath.TLInt G, SBMath.TLInt X, SBMath.TLInt A, SBMath.TLInt B, SBMath.TLInt Dest)
        {
            bool result = false;
            SBMath.TLInt AT = default, T = default;
            if (((SBMath.__Global.LGreater(G, P)) || (SBMath.__Global.LGreater(X, P))) || (SBMath.__Global.LGreater(A, P)) || (SBMath.__Global.LGreater(B, P)))
                return result;
            SBMath.__Global.LCreate(out AT);
            SBMath.__Global.LCreate(out T);
            try
            {
                // The fourth LGCD output serves as A's inverse modulo P and is then raised to X.
                SBMath.__Global.LGCD(A, P, ref AT, ref T);
                SBMath.__Global.LMModPower(T, X, P, ref AT, null, null, false);
                SBMath.__Global.LMult(B, AT, ref T);
                SBMath.__Global.LModEx(T, P, ref Dest);
                result = true;
            }

            finally
            {
                SBMath.__Global.LDestroy(ref AT);
                SBMath.__Global.LDestroy(ref T);
            }

            return result;
        }

        /// <summary>
        /// Produces A = G^R mod P and B = (Src - A·X)·R^-1 reduced modulo RD, where RD is P minus
        /// Modulo and R is random with gcd(R, RD) = 1; returns false if Src, G or X exceeds P.
        /// </summary>
        public static bool Sign(SBMath.TLInt Src, SBMath.TLInt P, SBMath.TLInt G, SBMath.TLInt X, SBMath.TLInt A, SBMath.TLInt B)
        {
            bool result = false;
            SBMath.TLInt R = default, RD = default, AT = default, T = default, T1 = default, Modulo = default;
            if (((SBMath.__Global.LGreater(Src, P)) || (SBMath.__Global.LGreater(G, P))) || (SBMath.__Global.LGreater(X, P)))
                return result;
            SBMath.__Global.LCreate(out R);
            SBMath.__Global.LCreate(out RD);
            SBMath.__Global.LCreate(out T);
            SBMath.__Global.LCreate(out AT);
            SBMath.__Global.LCreate(out T1);
            SBMath.__Global.LCreate(out Modulo);
            try
            {
                SBMath.__Global.LSub(P, Modulo, ref RD);
                bool f1;
                do
                {
                    // R starts with as many digits as P, is halved until not greater than P and
                    // forced odd; LGCD's fourth output AT is R's inverse modulo RD, used for B at
                    // the end.
                    SBMath.__Global.LGenerate(ref R, P.Length);
                    while (SBMath.__Global.LGreater(R, P))
                        SBMath.__Global.LShr(ref R);
                    R.Digits[0] = R.Digits[0] | 1u;
                    SBMath.__Global.LGCD(R, RD, ref T, ref AT);
                    f1 = (T.Length == 1) && (T.Digits[0] == 1UL);
                }
                while (!f1);
                SBMath.__Global.LMModPower(G, R, P, ref A, null, null, false);
                SBMath.__Global.LMult(A, X, ref T);
                SBMath.__Global.LModEx(T, RD, ref T1);
                // The integers are unsigned, so RD is added to Src when Src is not greater than
                // T1, keeping T - T1 from going below zero; for Src equal to T1 this gives RD,
                // which reduces to 0.
                if (SBMath.__Global.LGreater(Src, T1))
                {
                    SBMath.__Global.LCopy(ref T, Src);
                }
                else
                {
                    SBMath.__Global.LAdd(Src, RD, ref T);
                }

                SBMath.__Global.LSub(T, T1, ref B);
                SBMath.__Global.LMult(B, AT, ref T);
                SBMath.__Global.LModEx(T, RD, ref B);
                result = true;
            }

            finally
            {
                SBMath.__Global.LDestroy(ref R);
                SBMath.__Global.LDestroy(ref RD);
                SBMath.__Global.LDestroy(ref T);
                SBMath.__Global.LDestroy(ref AT);
                SBMath.__Global.LDestroy(ref T1);
                SBMath.__Global.LDestroy(ref Modulo);
            }

            return result;
        }

        /// <summary>
        /// Accepts when Y^A·A^B mod P equals G^Src mod P; any of Src, G, Y, A or B greater than P
        /// gives false without computing.
        /// </summary>
        public static bool Verify(SBMath.TLInt Src, SBMath.TLInt P, SBMath.TLInt G, SBMath.TLInt Y, SBMath.TLInt A, SBMath.TLInt B)
        {
            bool result = false;
            SBMath.TLInt T = default, T1 = default, T2 = default;
            if (((SBMath.__Global.LGreater(Src, P)) || (SBMath.__Global.LGreater(G, P))) || (SBMath.__Global.LGreater(Y, P))
               || (SBMath.__Global.LGreater(A, P)) || (SBMath.__Global.LGreater(B, P)))
                return result;
            SBMath.__Global.LCreate(out T);
            SBMath.__Global.LCreate(out T1);
            SBMath.__Global.LCreate(out T2);
            try
            {
                SBMath.__Global.LMModPower(Y, A, P, ref T, null, null, false);
                SBMath.__Global.LMModPower(A, B, P, ref T1, null, null, false);
                SBMath.__Global.LMult(T, T1, ref T2);
                SBMath.__Global.LModEx(T2, P, ref T);
                SBMath.__Global.LMModPower(G, Src, P, ref T1, null, null, false);
                result = SBMath.__Global.LEqual(T1, T);
            }

            finally
            {
                SBMath.__Global.LDestroy(ref T);
                SBMath.__Global.LDestroy(ref T1);
                SBMath.__Global.LDestroy(ref T2);
            }

            return result;
        }

        /// <summary>
        /// Writes SEQUENCE { INTEGER R, INTEGER S } into Blob. RealBlobSize = R + S + 16 is checked
        /// up front: if BlobSize is smaller it is set to that value and false is returned, so the
        /// caller can retry with a larger buffer; otherwise the result is that of SaveToBuffer.
        /// </summary>
        public static bool EncodeResult(byte[] R, byte[] S, ref byte[] Blob, ref int BlobSize)
        {
            int SLength = S != null ? S.Length : 0;
            int RealBlobSize = default;
            byte[] Data = null, Data2 = null;
            SBASN1Tree.TElASN1ConstrainedTag Result = default;
            SBASN1Tree.TElASN1SimpleTag Tag1 = default;
            int RLength = default;
            RLength = R != null ? R.Length : 0;
            RealBlobSize = RLength + SLength + 16;
            if (BlobSize < RealBlobSize)
            {
                BlobSize = RealBlobSize;
                return false;
            }

            // we need to insert a zero byte, to keep the positivity.
            if (R[0] >= 128)
            {
                // Example: a 128-byte R beginning with 0x80 becomes 129 bytes with 0x00 first; S
                // gets the same treatment below.
                Data = new byte[RLength + 1];
                SBUtils.__Global.Move(R, 0, Data, 1, RLength);
                Data[0] = 0;
            }
            else
            {
                Data = new byte[RLength];
                SBUtils.__Global.Move(R, 0, Data, 0, RLength);
            }

            if (S[0] >= 128)
            {
                Data2 = new byte[SLength + 1];
                SBUtils.__Global.Move(S, 0, Data2, 1, SLength);
                Data2[0] = 0;
            }
            else
            {
                Data2 = new byte[SLength];
                SBUtils.__Global.Move(S, 0, Data2, 0, SLength);
            }

            Result = new SBASN1Tree.TElASN1ConstrainedTag();
            Result.TagId = SBASN1Tree.Unit.SB_ASN1_SEQUENCE;
            // AddField(false) adds a child that is cast to TElASN1SimpleTag to set its tag and
            // content.
            Tag1 = (SBASN1Tree.TElASN1SimpleTag)Result.GetField(Result.AddField(false));
            Tag1.TagId = SBASN1Tree.Unit.SB_ASN1_INTEGER;
            Tag1.Content = Data;
            Tag1 = (SBASN1Tree.TElASN1SimpleTag)Result.GetField(Result.AddField(false));
            Tag1.TagId = SBASN1Tree.Unit.SB_ASN1_INTEGER;
            Tag1.Content = Data2;
            return Result.SaveToBuffer(ref Blob, ref BlobSize);
        }

        /// <summary>
        /// Accepts only a buffer holding exactly one SEQUENCE of two primitive INTEGERs and copies
        /// their contents into R and S. If either content is longer than RSize or SSize, both sizes
        /// are set to the needed lengths and false is returned so the caller can resize; on success
        /// the sizes hold the copied lengths. Contents are copied as stored, so a leading zero byte
        /// added by EncodeResult is kept.
        /// </summary>
        public static bool DecodeResult(byte[] Blob, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
        {
            bool result = false;
            SBASN1Tree.TElASN1ConstrainedTag BlobTree = default, InternalNode = default;
            byte[] S1 = default, S2 = default;
            BlobTree = new SBASN1Tree.TElASN1ConstrainedTag();
            // first, load to the memory
            if (BlobTree.LoadFromBuffer(Blob))
            {
                // It should consist of a single object
                if (!BlobTree.IsConstrained || BlobTree.Count != 1)
                    return result;
                InternalNode = (SBASN1Tree.TElASN1ConstrainedTag)BlobTree.GetField(0);
                // now, as we already known, there's a sequence there
                if (InternalNode.TagId != SBASN1Tree.Unit.SB_ASN1_SEQUENCE)
                    return result;
                // and that's it - two integers inside
                if (InternalNode.Count != 2)
                    return result;
                // and they should be integers.
                if (InternalNode.GetField(0).IsConstrained || InternalNode.GetField(1).IsConstrained ||
                   (InternalNode.GetField(0).TagId != SBASN1Tree.Unit.SB_ASN1_INTEGER) ||
                   (InternalNode.GetField(1).TagId != SBASN1Tree.Unit.SB_ASN1_INTEGER))
                    return result;
                S1 = ((SBASN1Tree.TElASN1SimpleTag)InternalNode.GetField(0)).Content;
                S2 = ((SBASN1Tree.TElASN1SimpleTag)InternalNode.GetField(1)).Content;
                int S1Length = S1 != null ? S1.Length : 0;
                int S2Length = S2 != null ? S2.Length : 0;
                if ((S1Length > RSize) || (S2Length > SSize))
                {
                    RSize = S1Length;
                    SSize = S2Length;
                    return result;
                }

                SBUtils.__Global.Move(S1, 0, R, 0, S1Length);
                RSize = S1Length;
                SBUtils.__Global.Move(S2, 0, S, 0, S2Length);
                SSize = S2Length;
                result = true;
            }

            return result;
        }
    }
}
namespace SBElgamal
{
    /// <summary>
    /// Derives from __Global and adds no members of its own.
    /// </summary>
    public class Unit : __Global
    {
    }
}
