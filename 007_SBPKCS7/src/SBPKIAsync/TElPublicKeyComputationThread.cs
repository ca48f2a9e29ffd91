/*
 * Runs one public-key computation on a background thread for a TElPublicKeyComputationToken,
 * reading inputs from the token's fields and writing results back into them. Execute picks the
 * computation from the token type and runs it. It swallows any exception and then always reports
 * back through the owner's OnThreadTerminate. FFinished becomes true only when the chosen
 * computation completed, so the owner must check it to tell a result from a failure.
 * ProgressHandler is handed to the power, prime and key-generation calls so they can see
 * Terminated. The thread owns FElgG and FElgY: each constructor creates them and Dispose frees
 * them.
 */
using System;
using SBMath;
using SBUtils;
using SBThreading;

namespace SBPKIAsync
{
    internal class TElPublicKeyComputationThread : TElThread, IDisposable
    {
        /// <summary>
        /// Token that supplies the inputs and receives every result; it must be non-null before the
        /// thread runs.
        /// </summary>
        internal TElPublicKeyComputationToken FOwner;
        /// <summary>
        /// Base of the modular powers in ElgamalEncrypt, ElgamalSign and DSASign; the caller fills
        /// it before starting the thread.
        /// </summary>
        internal TLInt FElgG;
        /// <summary>
        /// Base of the second power, used only by ElgamalEncrypt.
        /// </summary>
        internal TLInt FElgY;
        /// <summary>
        /// Requested key size in bits; PrimeGeneration shifts it right by 5, while the RSA and DSA
        /// paths shift it right by 3.
        /// </summary>
        internal int FBits;
        /// <summary>
        /// Set only as the last step of a computation that ran to the end; stays false whenever
        /// that computation throws.
        /// </summary>
        internal bool FFinished;
        /// <summary>
        /// Guards Dispose so the two LInts are destroyed only once.
        /// </summary>
        internal bool FDisposed;

        /// <summary>
        /// Picks a random odd Key no larger than P whose LGCD with P minus OneConst yields exactly
        /// 1 in FElgT1. It then stores G^Key mod P in FElgA and Y^Key mod P in FElgT1.
        /// </summary>
        internal void ElgamalEncrypt()
        {
            TLInt Key;
            SBMath.__Global.LCreate(out Key);
            TLInt CTemp;
            SBMath.__Global.LCreate(out CTemp);
            TLInt PMinus;
            SBMath.__Global.LCreate(out PMinus);
            TLInt OneConst;
            SBMath.__Global.LCreate(out OneConst);
            try
            {
                bool bTestVar;
                do
                {
                    // Key gets as many digits as P, so it may exceed P and is reduced below.
                    SBMath.__Global.LGenerate(ref Key, FOwner.FElgP.Length);
                    // Halving until Key is not greater than P keeps it in range; with Key = 2P+1,
                    // one shift yields P and the loop stops.
                    while (true)
                    {
                        if (!SBMath.__Global.LGreater(Key, FOwner.FElgP))
                        {
                            break;
                        }

                        SBMath.__Global.LShr(ref Key);
                    }

                    // Setting the low bit makes Key odd, which can raise it by one.
                    Key.Digits[0] = (Key.Digits[0] | 1);
                    SBMath.__Global.LSub(FOwner.FElgP, OneConst, ref PMinus);
                    // FElgT1 serves as scratch here for the GCD output tested below.
                    SBMath.__Global.LGCD(Key, PMinus, ref FOwner.FElgT1, ref CTemp);
                    // A single digit equal to 1 ends the search; any other value draws a fresh
                    // Key.
                    bTestVar = FOwner.FElgT1.Length == 1 && FOwner.FElgT1.Digits[0] == 1;
                }
                while (!(bTestVar));
                // A failed power returns early with FFinished still false; the finally block still
                // frees the temporaries.
                try
                {
                    SBMath.__Global.LMModPower(FElgG, Key, FOwner.FElgP, ref FOwner.FElgA, ProgressHandler, null, true);
                    // Overwrites the GCD value in FElgT1, so after success it holds the second
                    // power.
                    SBMath.__Global.LMModPower(FElgY, Key, FOwner.FElgP, ref FOwner.FElgT1, ProgressHandler, null, true);
                }
                catch
                {
                    return;
                }

                FFinished = true;
            }
            finally
            {
                // Runs on every exit path, including the early return from the catch.
                SBMath.__Global.LDestroy(ref Key);
                SBMath.__Global.LDestroy(ref CTemp);
                SBMath.__Global.LDestroy(ref PMinus);
                SBMath.__Global.LDestroy(ref OneConst);
            }
        }

        /// <summary>
        /// Computes P minus OneConst into FElgT2, then picks a random odd Key no larger than P
        /// whose LGCD with FElgT2 gives 1 in CTemp. It keeps LGCD's fourth output in FElgKInv and
        /// stores G^Key mod P in FElgA.
        /// </summary>
        internal void ElgamalSign()
        {
            TLInt Key;
            SBMath.__Global.LCreate(out Key);
            TLInt CTemp;
            SBMath.__Global.LCreate(out CTemp);
            TLInt OneConst;
            SBMath.__Global.LCreate(out OneConst);
            try
            {
                // Computed once, before the loop; FElgT2 stays in the owner as part of the result.
                SBMath.__Global.LSub(FOwner.FElgP, OneConst, ref FOwner.FElgT2);
                bool bTestVar;
                do
                {
                    SBMath.__Global.LGenerate(ref Key, FOwner.FElgP.Length);
                    while (true)
                    {
                        if (!SBMath.__Global.LGreater(Key, FOwner.FElgP))
                        {
                            break;
                        }

                        SBMath.__Global.LShr(ref Key);
                    }

                    Key.Digits[0] = (Key.Digits[0] | 1);
                    // FElgKInv is rewritten on every attempt, so only the value for the accepted
                    // Key remains.
                    SBMath.__Global.LGCD(Key, FOwner.FElgT2, ref CTemp, ref FOwner.FElgKInv);
                    bTestVar = CTemp.Length == 1 && CTemp.Digits[0] == 1;
                }
                while (!(bTestVar));
                try
                {
                    // Unlike ElgamalEncrypt, passes this thread as the progress data.
                    SBMath.__Global.LMModPower(FElgG, Key, FOwner.FElgP, ref FOwner.FElgA, ProgressHandler, this, true);
                }
                catch
                {
                    return;
                }

                FFinished = true;
            }
            finally
            {
                SBMath.__Global.LDestroy(ref Key);
                SBMath.__Global.LDestroy(ref CTemp);
                SBMath.__Global.LDestroy(ref OneConst);
            }
        }

        /// <summary>
        /// Generates a prime into the owner's FPrime with a size argument of FBits shifted right by
        /// 5, so 1024 bits gives 32. An exception ends the method with FFinished still false.
        /// </summary>
        internal void PrimeGeneration()
        {
            try
            {
                SBMath.__Global.LGenPrime(FOwner.FPrime, FBits >> 5, false, ProgressHandler, null, true);
            }
            catch
            {
                return;
            }

            FFinished = true;
        }

        /// <summary>
        /// Draws a random FDSAK, sets FDSAT1 to FElgG^K mod FDSAP, then sets FDSAR to FDSAT1 mod
        /// FDSAQ. The base is this thread's FElgG rather than the owner's FDSAG, so the caller must
        /// load it first.
        /// </summary>
        internal void DSASign()
        {
            // Called outside the try, so an exception here reaches Execute's catch instead of the
            // local one.
            SBUtils.__Global.SBRndGenerateLInt(FOwner.FDSAK, 18);
            try
            {
                SBMath.__Global.LMModPower(FElgG, FOwner.FDSAK, FOwner.FDSAP, ref FOwner.FDSAT1, ProgressHandler, null, true);
            }
            catch
            {
                return;
            }

            SBMath.__Global.LModEx(FOwner.FDSAT1, FOwner.FDSAQ, ref FOwner.FDSAR);
            FFinished = true;
        }

        /// <summary>
        /// Generates an RSA key into byte buffers, then decodes the resulting key blob to get the
        /// primes, the two exponents and the coefficient. It copies the blob into FOwner.FKeyBlob
        /// and converts every component into the owner's LInt fields. Any failure throws, Execute
        /// swallows it, and FFinished stays false.
        /// </summary>
        internal void RSAGeneration()
        {
            byte[] PTemp1 = null;
            byte[] PTemp2 = null;
            byte[] PTemp3 = null;
            byte[] PTemp4 = null;
            byte[] PTemp5 = null;
            byte[] PTemp6 = null;
            byte[] PTemp7 = null;
            byte[] PTemp8 = null;
            byte[] PTemp9 = null;
            try
            {
                int ModulusLen, PrivExpLen, ExpLen, KeyBlobLen;
                int TrueBitCount;
                int prime1_len, prime2_len, exp1_len, exp2_len, coeff_len;
                // Sizes come from the byte length: for 1024 bits TrueBitCount is 128, the modulus
                // and exponent buffers are 132 bytes, and the blob is 128*4 + 65 + 5 + 64 = 646
                // bytes.
                TrueBitCount = FBits >> 3;
                ModulusLen = TrueBitCount + 4;
                PrivExpLen = ModulusLen;
                ExpLen = ModulusLen;
                KeyBlobLen = TrueBitCount * 4 + ((TrueBitCount >> 1) + 1) + 5 + 64;
                SBUtils.__Global.SetLength(ref PTemp1, ModulusLen);
                SBUtils.__Global.SetLength(ref PTemp2, PrivExpLen);
                SBUtils.__Global.SetLength(ref PTemp3, ExpLen);
                SBUtils.__Global.SetLength(ref PTemp4, KeyBlobLen);
                // Generate receives the lengths by reference and can change them, which is why
                // they are reset below.
                if (!SBRSA.__Global.Generate(FBits, ref PTemp1, ref ModulusLen, ref PTemp3, ref ExpLen, ref PTemp2, ref PrivExpLen, ref PTemp4, ref KeyBlobLen, ProgressHandler, this))
                    throw new EElPublicKeyAsyncCalculatorError("RSA generation failed");
                prime1_len = TrueBitCount;
                prime2_len = TrueBitCount;
                exp1_len = TrueBitCount;
                exp2_len = TrueBitCount;
                coeff_len = TrueBitCount;
                // Modulus and exponent lengths go back to full capacity before decoding, while
                // KeyBlobLen keeps the value Generate returned.
                ModulusLen = TrueBitCount + 4;
                PrivExpLen = ModulusLen;
                ExpLen = ModulusLen;
                SBUtils.__Global.SetLength(ref PTemp5, prime1_len);
                SBUtils.__Global.SetLength(ref PTemp6, prime2_len);
                SBUtils.__Global.SetLength(ref PTemp7, exp1_len);
                SBUtils.__Global.SetLength(ref PTemp8, exp2_len);
                SBUtils.__Global.SetLength(ref PTemp9, coeff_len);
                // Trims the blob to the length Generate reported, so DecodePrivateKey sees only
                // generated bytes.
                SBUtils.__Global.SetLength(ref PTemp4, KeyBlobLen);
                SBUtils.__Global.SetLength(ref PTemp1, ModulusLen);
                SBUtils.__Global.SetLength(ref PTemp3, ExpLen);
                SBUtils.__Global.SetLength(ref PTemp2, PrivExpLen);
                if (!SBRSA.__Global.DecodePrivateKey(PTemp4, ref PTemp1, ref ModulusLen, ref PTemp3, ref ExpLen, ref PTemp2, ref PrivExpLen, ref PTemp5, ref prime1_len, ref PTemp6, ref prime2_len, ref PTemp7, ref exp1_len, ref PTemp8, ref exp2_len, ref PTemp9, ref coeff_len))
                    throw new EElPublicKeyAsyncCalculatorError("RSA private key decoding failed");
                // Each length now holds what DecodePrivateKey reported, and every conversion reads
                // only that many bytes.
                SBUtils.__Global.SetLength(ref FOwner.FKeyBlob, KeyBlobLen);
                SBUtils.__Global.Move(PTemp4, 0, FOwner.FKeyBlob, 0, KeyBlobLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSAM, PTemp1, ModulusLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPrivExp, PTemp2, PrivExpLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPubExp, PTemp3, ExpLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPrime1, PTemp5, prime1_len);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSAPrime2, PTemp6, prime2_len);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSAExp1, PTemp7, exp1_len);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSAExp2, PTemp8, exp2_len);
                SBUtils.__Global.PointerToLInt(ref FOwner.FRSACoeff, PTemp9, coeff_len);
                FFinished = true;
            }
            finally
            {
                PTemp1 = null;
                PTemp2 = null;
                PTemp3 = null;
                PTemp4 = null;
                PTemp5 = null;
                PTemp6 = null;
                PTemp7 = null;
                PTemp8 = null;
                PTemp9 = null;
            }
        }

        /// <summary>
        /// Generates DSA parameters and a key pair into byte buffers. It converts P, Q, G, X and Y
        /// into the owner's LInt fields and copies the key blob into FOwner.FKeyBlob.
        /// </summary>
        internal void DSAGeneration()
        {
            int PLen, QLen, GLen, XLen, YLen, KeyBlobLen;
            byte[] PTemp1 = null;
            byte[] PTemp2 = null;
            byte[] PTemp3 = null;
            byte[] PTemp4 = null;
            byte[] PTemp5 = null;
            byte[] PTemp6 = null;
            try
            {
                // For 1024 bits, the P, G, X and Y buffers are 132 bytes and the blob is 132*4 +
                // 85 = 613 bytes; Q is fixed at 20.
                PLen = (FBits >> 3) + 4;
                QLen = 20;
                GLen = PLen;
                XLen = GLen;
                YLen = GLen;
                KeyBlobLen = GLen * 4 + 85;
                SBUtils.__Global.SetLength(ref PTemp1, PLen);
                SBUtils.__Global.SetLength(ref PTemp2, QLen);
                SBUtils.__Global.SetLength(ref PTemp3, GLen);
                SBUtils.__Global.SetLength(ref PTemp4, XLen);
                SBUtils.__Global.SetLength(ref PTemp5, YLen);
                SBUtils.__Global.SetLength(ref PTemp6, KeyBlobLen);
                // Generate takes the Y buffer (PTemp5) before the X buffer (PTemp4); the
                // conversions below keep that pairing.
                if (!SBDSA.__Global.Generate(FBits, ref PTemp1, ref PLen, ref PTemp2, ref QLen, ref PTemp3, ref GLen, ref PTemp5, ref YLen, ref PTemp4, ref XLen, ref PTemp6, ref KeyBlobLen, ProgressHandler, this))
                    throw new EElPublicKeyAsyncCalculatorError("DSA generation failed");
                SBUtils.__Global.PointerToLInt(ref FOwner.FDSAP, PTemp1, PLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FDSAQ, PTemp2, QLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FDSAG, PTemp3, GLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FDSAX, PTemp4, XLen);
                SBUtils.__Global.PointerToLInt(ref FOwner.FDSAY, PTemp5, YLen);
                SBUtils.__Global.SetLength(ref FOwner.FKeyBlob, KeyBlobLen);
                SBUtils.__Global.Move(PTemp6, 0, FOwner.FKeyBlob, 0, KeyBlobLen);
                FFinished = true;
            }
            finally
            {
                PTemp1 = null;
                PTemp2 = null;
                PTemp3 = null;
                PTemp4 = null;
                PTemp5 = null;
                PTemp6 = null;
            }
        }

        /// <summary>
        /// Generates Elgamal key material directly into the owner's FElgP, FElgT1, FElgT2 and
        /// FElgT3; a false result throws, leaving FFinished false.
        /// </summary>
        internal void ElgamalGeneration()
        {
            if (!SBElgamal.__Global.Generate(FBits, FOwner.FElgP, FOwner.FElgT1, FOwner.FElgT2, FOwner.FElgT3, ProgressHandler, this))
                throw new EElPublicKeyAsyncCalculatorError("Elgamal generation failed");
            FFinished = true;
        }

        /// <summary>
        /// Returns false once Terminated is set; the math calls above receive it as their progress
        /// callback.
        /// </summary>
        internal bool ProgressHandler(object Data)
        {
             TElPublicKeyComputationThread TempSelf = this;
             return !TempSelf.Terminated;
        }

        /// <summary>
        /// Maps token types 0 to 6 to the methods below, with 2 going to DSASign and 3 to
        /// PrimeGeneration; any other value runs nothing and leaves FFinished false.
        /// </summary>
        protected override void Execute()
        {
             TElPublicKeyComputationThread TempSelf = this;
            try
            {
                switch ((int)FOwner.FTokenType)
                {
                    case 0:
                        TempSelf.ElgamalEncrypt();
                        break;
                    case 1:
                        TempSelf.ElgamalSign();
                        break;
                    case 3:
                        TempSelf.PrimeGeneration();
                        break;
                    case 2:
                        TempSelf.DSASign();
                        break;
                    case 4:
                        TempSelf.DSAGeneration();
                        break;
                    case 5:
                        TempSelf.RSAGeneration();
                        break;
                    case 6:
                        TempSelf.ElgamalGeneration();
                        break;
                }
            }
            catch
            {
                // do nothing
            }

            // Reached after success, failure and unknown types alike, so the owner is notified
            // after every run.
            FOwner.OnThreadTerminate(this);
        }

        #region Constructors and destructors
        /// <summary>
        /// Creates the thread suspended, so the caller can set FElgG, FElgY and FBits before
        /// starting it.
        /// </summary>
        public TElPublicKeyComputationThread(TElPublicKeyComputationToken Owner) : base(true)
        {
            FOwner = Owner;
            SBMath.__Global.LCreate(out FElgG);
            SBMath.__Global.LCreate(out FElgY);
            FFinished = false;
            FDisposed = false;
        }

        /// <summary>
        /// Leaves FOwner null; it must be assigned before the thread runs, because Execute reads
        /// the owner's token type.
        /// </summary>
        public TElPublicKeyComputationThread(bool CreateSuspended) : base(CreateSuspended)
        {
            FOwner = null;
            SBMath.__Global.LCreate(out FElgG);
            SBMath.__Global.LCreate(out FElgY);
            FFinished = false;
            FDisposed = false;
        }

        /// <summary>
        /// Destroys the two thread-owned LInts once; later calls do nothing, and owner fields are
        /// left untouched.
        /// </summary>
        public virtual void Dispose()
        {
            if (!FDisposed)
            {
                SBMath.__Global.LDestroy(ref FElgG);
                SBMath.__Global.LDestroy(ref FElgY);
                FDisposed = true;
            }
        }

        public override TElThread.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
        }

        /// <summary>
        /// Singleton type descriptor that lets TElThread-based code query the concrete class and
        /// construct instances.
        /// </summary>
        new public class MetaClass : SBThreading.TElThread.MetaClass
        {
            protected internal MetaClass() : base()
            {
            }

            internal static readonly MetaClass instance = new MetaClass();

            public static MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            public override global::System.Type ActualType
            {
                get
                {
                    return typeof(TElPublicKeyComputationThread);
                }
            }

            public override object @new(bool CreateSuspended)
            {
                return new TElPublicKeyComputationThread(CreateSuspended);
            }

            /// <summary>
            /// Builds a suspended thread bound to the given owner.
            /// </summary>
            public object @new(TElPublicKeyComputationToken Owner)
            {
                return new TElPublicKeyComputationThread(Owner);
            }
        }
        #endregion
    }
}
