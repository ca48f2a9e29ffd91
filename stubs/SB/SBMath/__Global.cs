// Stand-in for the crypto library's SBMath unit: long-integer functions over System.Numerics.BigInteger.
using System.Numerics;
using System.Security.Cryptography;

namespace SBMath
{
	public partial class __Global
	{
		static void Put(ref TLInt R, BigInteger v) { if (R == null) R = new TLInt(); R.Set(v); }

		static BigInteger Mod(BigInteger a, BigInteger n) { BigInteger r = BigInteger.Remainder(a, n); return r.Sign < 0 ? r + n : r; }

		public static void LCreate(out TLInt A) { A = new TLInt(); A.Digits[0] = 1; }

		public static void LDestroy(ref TLInt A) { A = null; }

		public static void LCopy(ref TLInt A, TLInt B) { Put(ref A, B.ToBig()); }

		public static void LCopy2(TLInt A, TLInt B) { A.Set(B.ToBig()); }

		public static void LSwap(ref TLInt A, ref TLInt B) { TLInt T = A; A = B; B = T; }

		public static void LTrim(ref TLInt A) { A.Set(A.ToBig()); }

		public static void LInit(ref TLInt A, string Hex) { Put(ref A, BigInteger.Parse("0" + (Hex ?? "").Trim(), System.Globalization.NumberStyles.HexNumber)); }

		public static bool LNull(TLInt A) { return A.ToBig().IsZero; }

		public static bool LEqual(TLInt A, TLInt B) { return A.ToBig() == B.ToBig(); }

		public static bool LGreater(TLInt A, TLInt B) { return A.ToBig() > B.ToBig(); }

		public static int LBitCount(TLInt A) { BigInteger v = BigInteger.Abs(A.ToBig()); return v.IsZero ? 0 : (int)v.GetBitLength(); }

		public static void LAdd(TLInt A, TLInt B, ref TLInt C) { Put(ref C, A.ToBig() + B.ToBig()); }

		public static void LSub(TLInt A, TLInt B, ref TLInt C) { Put(ref C, A.ToBig() - B.ToBig()); }

		public static void LInc(ref TLInt A) { A.Set(A.ToBig() + 1); }

		public static void LDec(ref TLInt A) { A.Set(A.ToBig() - 1); }

		public static void LMult(TLInt A, TLInt B, ref TLInt C) { Put(ref C, A.ToBig() * B.ToBig()); }

		public static void LMultSh(TLInt A, uint B, ref TLInt C) { Put(ref C, A.ToBig() * B); }

		public static void LDiv(TLInt A, TLInt B, ref TLInt Q, ref TLInt R)
		{
			BigInteger rem; BigInteger q = BigInteger.DivRem(A.ToBig(), B.ToBig(), out rem);
			Put(ref Q, q); Put(ref R, rem);
		}

		public static void LMod(TLInt A, TLInt N, ref TLInt R) { Put(ref R, Mod(A.ToBig(), N.ToBig())); }

		public static void LModEx(TLInt A, TLInt N, ref TLInt R) { Put(ref R, Mod(A.ToBig(), N.ToBig())); }

		/// <summary>G = gcd(A, N); Inv = A^-1 mod N (0 when none).</summary>
		public static void LGCD(TLInt A, TLInt N, ref TLInt G, ref TLInt Inv)
		{
			BigInteger a = A.ToBig(), n = N.ToBig();
			BigInteger g = BigInteger.GreatestCommonDivisor(a, n);
			Put(ref G, g);
			Put(ref Inv, g.IsOne ? ModInverse(Mod(a, n), n) : BigInteger.Zero);
		}

		static BigInteger ModInverse(BigInteger a, BigInteger n)
		{
			BigInteger t = 0, nt = 1, r = n, nr = a;
			while (!nr.IsZero)
			{
				BigInteger q = r / nr;
				BigInteger tmp = t - q * nt; t = nt; nt = tmp;
				tmp = r - q * nr; r = nr; nr = tmp;
			}
			return t.Sign < 0 ? t + n : t;
		}

		public static bool MathOperationCanceled(TSBMathProgressFunc ProgressFunc, object Data)
		{
			return (ProgressFunc != null) && !ProgressFunc(Data);
		}

		public static void LMModPower(TLInt A, TLInt E, TLInt N, ref TLInt R, TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			if (MathOperationCanceled(ProgressFunc, Data) && RaiseExceptionOnCancel)
				throw new EElMathException("Operation canceled");
			Put(ref R, BigInteger.ModPow(Mod(A.ToBig(), N.ToBig()), E.ToBig(), N.ToBig()));
		}

		public static void LShr(ref TLInt A) { A.Set(A.ToBig() >> 1); }

		public static void LShl(ref TLInt A) { A.Set(A.ToBig() << 1); }

		public static void LShrEx(ref TLInt A, int Bits) { A.Set(A.ToBig() >> Bits); }

		public static void LShrNum(TLInt A, ref TLInt B, uint Bits) { Put(ref B, A.ToBig() >> (int)Bits); }

		public static void LShlNum(TLInt A, TLInt B, int Bits) { B.Set(A.ToBig() << Bits); }

		/// <summary>Shifts left by whole 32-bit digits.</summary>
		public static void LShiftLeft(ref TLInt A, uint Digits) { A.Set(A.ToBig() << (int)(Digits * 32)); }

		static BigInteger Random(int Bytes)
		{
			byte[] b = new byte[Bytes + 1];
			RandomNumberGenerator.Fill(new System.Span<byte>(b, 0, Bytes));
			return new BigInteger(b);
		}

		/// <summary>Fills A with Digits random 32-bit digits.</summary>
		public static void LGenerate(ref TLInt A, int Digits) { Put(ref A, Random(Digits * 4)); }

		public static bool LIsPrime(TLInt P, TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			BigInteger n = P.ToBig();
			if (n < 2) return false;
			foreach (int sp in new[] { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 })
				if (n % sp == 0) return n == sp;
			BigInteger d = n - 1; int s = 0;
			while (d.IsEven) { d >>= 1; s++; }
			int len = n.ToByteArray().Length;
			for (int k = 0; k < 40; k++)
			{
				if (MathOperationCanceled(ProgressFunc, Data))
				{
					if (RaiseExceptionOnCancel) throw new EElMathException("Operation canceled");
					return false;
				}
				BigInteger a = Mod(Random(len), n - 3) + 2;
				BigInteger x = BigInteger.ModPow(a, d, n);
				if (x.IsOne || x == n - 1) continue;
				bool comp = true;
				for (int r = 1; r < s && comp; r++)
				{
					x = BigInteger.ModPow(x, 2, n);
					if (x == n - 1) comp = false;
				}
				if (comp) return false;
			}
			return true;
		}

		/// <summary>A random prime of exactly Bits bits, its top two bits set so that two of them make 2 * Bits bits.</summary>
		public static void LGenPrimeEx(TLInt P, int Bits, bool UseStrongPrime, TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			do
			{
				BigInteger v = Mod(Random((Bits + 7) / 8), BigInteger.One << Bits) | (new BigInteger(3) << (Bits - 2)) | 1;
				P.Set(v);
			} while (!LIsPrime(P, ProgressFunc, Data, RaiseExceptionOnCancel));
		}

		/// <summary>A random prime of Digits 32-bit digits.</summary>
		public static void LGenPrime(TLInt P, int Digits, bool UseStrongPrime, TSBMathProgressFunc ProgressFunc, object Data, bool RaiseExceptionOnCancel)
		{
			LGenPrimeEx(P, Digits * 32, UseStrongPrime, ProgressFunc, Data, RaiseExceptionOnCancel);
		}

		public static int HexToDecDigit(char C)
		{
			return System.Convert.ToInt32(C.ToString(), 16);
		}
	}
}

namespace SBMath
{
	/// <summary>State of the RC4-based random source that LRC4Init seeds.</summary>
	public struct TRC4RandomContext
	{
		public byte[] S;
		public byte I, J;
	}

	public partial class __Global
	{
		public static void LRC4Init(ref TRC4RandomContext Context)
		{
			Context.S = new byte[256];
			byte[] key = new byte[32];
			RandomNumberGenerator.Fill(key);
			for (int i = 0; i < 256; i++) Context.S[i] = (byte)i;
			int j = 0;
			for (int i = 0; i < 256; i++)
			{
				j = (j + Context.S[i] + key[i % key.Length]) & 0xFF;
				byte t = Context.S[i]; Context.S[i] = Context.S[j]; Context.S[j] = t;
			}
			Context.I = 0; Context.J = 0;
		}
	}
}
