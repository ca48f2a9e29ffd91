// Stands in for the crypto library's Blowfish unit (SBBlowfish): Blowfish over the unit's own context record.
using System.Numerics;

namespace SBBlowfish
{
	public class __Global
	{
		static uint[] PiWords;

		/// <summary>The first 1042 words of pi's fraction in hex: Blowfish's initial P-array (18) and S-boxes (4 x 256).</summary>
		static uint[] InitialWords()
		{
			if (PiWords != null)
				return PiWords;
			const int Bits = 1042 * 32 + 64;
			BigInteger one = BigInteger.One << Bits;
			// Machin: pi = 16 atan(1/5) - 4 atan(1/239)
			BigInteger pi = 16 * ArcTanInv(5, one) - 4 * ArcTanInv(239, one);
			pi >>= 64;
			uint[] w = new uint[1042];
			for (int i = 1041; i >= 0; i--)
			{
				w[i] = (uint)(pi & uint.MaxValue);
				pi >>= 32;
			}
			PiWords = w;
			return w;
		}

		static BigInteger ArcTanInv(int X, BigInteger One)
		{
			BigInteger sum = 0, term = One / X, x2 = X * X;
			for (int k = 0; !term.IsZero; k++)
			{
				BigInteger t = term / (2 * k + 1);
				sum += (k & 1) == 0 ? t : -t;
				term /= x2;
			}
			return sum;
		}

		static uint F(ref TSBBlowfishContext C, uint X)
		{
			return ((C.S0[X >> 24] + C.S1[(X >> 16) & 0xFF]) ^ C.S2[(X >> 8) & 0xFF]) + C.S3[X & 0xFF];
		}

		static uint[] GetP(ref TSBBlowfishContext C)
		{
			return new uint[] { C.P0, C.P1, C.P2, C.P3, C.P4, C.P5, C.P6, C.P7, C.P8, C.P9, C.P10, C.P11, C.P12, C.P13, C.P14, C.P15, C.P16, C.P17 };
		}

		static void SetP(ref TSBBlowfishContext C, uint[] P)
		{
			C.P0 = P[0]; C.P1 = P[1]; C.P2 = P[2]; C.P3 = P[3]; C.P4 = P[4]; C.P5 = P[5]; C.P6 = P[6]; C.P7 = P[7]; C.P8 = P[8];
			C.P9 = P[9]; C.P10 = P[10]; C.P11 = P[11]; C.P12 = P[12]; C.P13 = P[13]; C.P14 = P[14]; C.P15 = P[15]; C.P16 = P[16]; C.P17 = P[17];
		}

		static void Crypt(ref TSBBlowfishContext C, uint[] P, ref uint L, ref uint R, bool Decrypt)
		{
			for (int i = 0; i < 16; i++)
			{
				L ^= P[Decrypt ? 17 - i : i];
				R ^= F(ref C, L);
				uint t = L; L = R; R = t;
			}
			uint u = L; L = R; R = u;
			R ^= P[Decrypt ? 1 : 16];
			L ^= P[Decrypt ? 0 : 17];
		}

		/// <summary>Key schedule: pi's digits, the key XORed into P, then P and S replaced by repeated encryption.</summary>
		public static void Initialize(ref TSBBlowfishContext Context, byte[] Key)
		{
			uint[] w = InitialWords();
			Context.Initialize();
			uint[] p = new uint[18];
			System.Array.Copy(w, p, 18);
			System.Array.Copy(w, 18, Context.S0, 0, 256);
			System.Array.Copy(w, 274, Context.S1, 0, 256);
			System.Array.Copy(w, 530, Context.S2, 0, 256);
			System.Array.Copy(w, 786, Context.S3, 0, 256);
			int j = 0;
			for (int i = 0; i < 18; i++)
			{
				uint d = 0;
				for (int k = 0; k < 4; k++, j = (j + 1) % Key.Length)
					d = (d << 8) | Key[j];
				p[i] ^= d;
			}
			uint l = 0, r = 0;
			for (int i = 0; i < 18; i += 2)
			{
				Crypt(ref Context, p, ref l, ref r, false);
				p[i] = l; p[i + 1] = r;
			}
			foreach (uint[] s in new[] { Context.S0, Context.S1, Context.S2, Context.S3 })
				for (int i = 0; i < 256; i += 2)
				{
					Crypt(ref Context, p, ref l, ref r, false);
					s[i] = l; s[i + 1] = r;
				}
			SetP(ref Context, p);
		}

		public static void EncryptBlock(ref TSBBlowfishContext Context, ref uint L, ref uint R)
		{
			Crypt(ref Context, GetP(ref Context), ref L, ref R, false);
		}

		public static void DecryptBlock(ref TSBBlowfishContext Context, ref uint L, ref uint R)
		{
			Crypt(ref Context, GetP(ref Context), ref L, ref R, true);
		}
	}
}
