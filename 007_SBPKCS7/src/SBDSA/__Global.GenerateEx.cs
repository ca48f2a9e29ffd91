/*
 * Generates DSA domain parameters and a key pair for chosen p and q bit lengths. A random seed is
 * hashed with a SHA variant matched to QBits, and candidates are drawn until q is prime. The seed
 * is then counted upward and hashed into blocks that form p candidates congruent to 1 mod 2q, with
 * up to 4096 tries before a new q is drawn. g is a random base raised to the division result of p
 * by q, and x is drawn in 1..q-1 with y = g^x mod p. ProgressFunc is polled during both prime
 * searches, and cancellation returns false.
 */
using SBUtils;
using SBConstants;
using SBMath;
using SBHashFunction;

namespace SBDSA
{
	public partial class __Global
	{
		public static bool GenerateEx(int PBits, int QBits, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize, TSBMathProgressFunc ProgressFunc = null, object Data = null)
		{
			TLInt q, h, w, c, x, nBits, qNBits, DMin;
			TLInt Tmp1;

			int SeedLen, j, counter, n;
			byte[] Seed, Result, W;
			SBHashFunction.TElHashFunction Hash;
			bool Found;

			// QBits must be a multiple of 8 in 160..512, and PBits a multiple of 32. Otherwise the
			// method returns false without touching the sizes.
			if (QBits > 512 || QBits < 160 || PBits % 32 != 0 || QBits % 8 != 0)
				return false;

			// On short buffers the needed sizes are reported: PBits/8 for p, g and y, and QBits/8
			// for q and x.
			if (PSize < PBits / 8 || YSize < PBits / 8 || GSize < PBits / 8 || XSize < QBits / 8
				|| QSize < QBits / 8)
			{
				PSize = PBits / 8;
				QSize = QBits / 8;
				YSize = PSize;
				GSize = PSize;
				XSize = QSize;
				return false;
			}

			SBMath.__Global.LCreate(out w);
			SBMath.__Global.LCreate(out q);
			SBMath.__Global.LCreate(out x);
			SBMath.__Global.LCreate(out h);
			SBMath.__Global.LCreate(out c);
			SBMath.__Global.LCreate(out nBits);
			SBMath.__Global.LCreate(out DMin);
			SBMath.__Global.LCreate(out Tmp1);
			SBMath.__Global.LCreate(out qNBits);
			SBMath.__Global.LShlNum(nBits, DMin, PBits - 1);

			// Seed length equals the digest size. Example: QBits 200 selects SHA-224 with a
			// 28-byte seed, and q is the digest shifted right by 224 - 200 = 24 bits.
			if (QBits == 160)
			{
				SeedLen = 20;
				Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1, (SBCryptoProv.TElCustomCryptoProvider)null);
			}
			else if (QBits <= 224)
			{
				SeedLen = 28;
				Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA224, (SBCryptoProv.TElCustomCryptoProvider)null);
			}
			else if (QBits <= 256)
			{
				SeedLen = 32;
				Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, (SBCryptoProv.TElCustomCryptoProvider)null);
			}
			else if (QBits <= 384)
			{
				SeedLen = 48;
				Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA384, (SBCryptoProv.TElCustomCryptoProvider)null);
			}
			else
			{
				SeedLen = 64;
				Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA512, (SBCryptoProv.TElCustomCryptoProvider)null);
			}

			Seed = new byte[SeedLen];
			Found = false;
			while (!Found)
			{
				do
				{
					Hash.Reset();
					SBUtils.__Global.SBRndGenerate( Seed, 0, SeedLen );
					Hash.Update(Seed, 0, SeedLen);
					W = Hash.Finish();

					if (SeedLen * 8 == QBits)
						SBUtils.__Global.PointerToLInt(ref q, W, 0, SeedLen);
					else
					{
						SBUtils.__Global.PointerToLInt(ref h, W, 0, SeedLen);
						SBMath.__Global.LShrNum(h, ref q, (uint)SeedLen * 8 - (uint)QBits);
					}
					// Bit 0 makes q odd. C# masks the shift count of 1 << (QBits - 1) to five
					// bits, so this sets bit (QBits - 1) mod 32 in the top digit. Example: QBits
					// 160 gives digit 4, bit 31, which is bit 159.
					q.Digits[0] = q.Digits[0] | 1;
					q.Digits[(QBits + 31) / 32 - 1] = (uint)((uint)q.Digits[(QBits + 31) / 32 - 1] | 1 << (QBits - 1));
					if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
						return false;
				} while (!SBMath.__Global.LIsPrime(q, null, null, false));

				SBUtils.__Global.PointerToLInt(ref x, Seed, 0, SeedLen);

				// n is the number of digest blocks needed to cover PBits. Example: PBits 1024 with
				// a 20-byte seed gives n = (1024 + 159) / 160 = 7.
				n = (PBits + SeedLen * 8 - 1) / (SeedLen * 8);

				Result = new byte[SeedLen * n];

				for (counter = 0; counter <= 4095; counter ++)
				{
					for (j = 0; j <= n - 1; j ++)
					{
						SBMath.__Global.LInc(ref x);
						// When incrementing carries past SeedLen / 4 digits, x is cut back to that
						// width, so the counter wraps within SeedLen bytes.
						if (x.Length > SeedLen / 4)
						{
							x.Length = SeedLen / 4;
							x.Digits[x.Length + 1 - 1] = 0;
						}
						SBUtils.__Global.LIntToPointer(x, ref Seed, 0, ref SeedLen);
						Hash.Reset();
						Hash.Update(Seed, 0, SeedLen);
						W = Hash.Finish();
						SBUtils.__Global.Move( W, 0, Result, j * SeedLen, SeedLen );
					}
					SBUtils.__Global.PointerToLInt(ref h, Result, 0, n * SeedLen);
					// The shift discards n*SeedLen*8 - PBits + 1 bits, leaving PBits - 1 bits. In
					// the example above that is 1120 - 1024 + 1 = 97 bits.
					SBMath.__Global.LShrNum(h, ref w, (uint)(n * SeedLen * 8 - PBits + 1));
					SBMath.__Global.LAdd(w, DMin, ref h);
					SBMath.__Global.LCopy(ref Tmp1, q);
					SBMath.__Global.LShl(ref Tmp1);
					// c becomes (h mod 2q) - 1 and w = h - c, so w mod 2q is 1 and w - 1 is a
					// multiple of q.
					SBMath.__Global.LMod(h, Tmp1, ref c);
					SBMath.__Global.LDec(ref c);
					// w = h - (c - 1)
					SBMath.__Global.LSub(h, c, ref w);

					// Candidates with fewer than PBits - 1 bits are skipped without a primality
					// test.
					if (SBMath.__Global.LBitCount(w) < PBits - 1)
						continue;

					if (SBMath.__Global.LIsPrime(w, null, null, false))
					{
						Found = true;
						break;
					}
					else
						if (SBMath.__Global.MathOperationCanceled(ProgressFunc, Data))
							return false;
				}
			}

			// Tmp1 and nBits receive the results of dividing w by q, and Tmp1 then serves as the
			// exponent for g.
			SBMath.__Global.LDiv(w, q, ref Tmp1, ref nBits);

			Found = false;
			do
			{
				SBUtils.__Global.SBRndGenerateLInt(nBits, PBits / 8);
				SBMath.__Global.LMod(nBits, w, ref h);

				SBMath.__Global.LMModPower(h, Tmp1, w, ref c, null, null, false);

				// A result with a bit count of 0 or 1 (that is, the value 0 or 1) is rejected as a
				// generator.
				if (SBMath.__Global.LBitCount(c) > 1)
					Found = true;
			} while (!Found);

			// x = (random mod (q - 1)) + 1, so x lies in 1..q-1.
			SBUtils.__Global.SBRndGenerateLInt(h, PBits / 8 + 8);
			SBMath.__Global.LCopy(ref Tmp1, q);
			SBMath.__Global.LDec(ref Tmp1);
			SBMath.__Global.LMod(h, Tmp1, ref x);
			SBMath.__Global.LInc(ref x);

			// qNBits receives y = g^x mod p.
			SBMath.__Global.LMModPower(c, x, w, ref qNBits, null, null, false);
			SBUtils.__Global.LIntToPointer(w, ref P, ref PSize);
			SBUtils.__Global.LIntToPointer(c, ref G, ref GSize);
			SBUtils.__Global.LIntToPointer(q, ref Q, ref QSize);
			SBUtils.__Global.LIntToPointer(qNBits, ref Y, ref YSize);
			SBUtils.__Global.LIntToPointer(x, ref X, ref XSize);
			Found = true;
			{ object tempObject = 
				Hash;
				SBUtils.__Global.FreeAndNil(ref tempObject);
			Hash = tempObject as SBHashFunction.TElHashFunction; }
			SBMath.__Global.LDestroy(ref h);
			SBMath.__Global.LDestroy(ref x);
			SBMath.__Global.LDestroy(ref qNBits);
			SBMath.__Global.LDestroy(ref Tmp1);
			SBMath.__Global.LDestroy(ref w);
			SBMath.__Global.LDestroy(ref q);
			SBMath.__Global.LDestroy(ref c);
			SBMath.__Global.LDestroy(ref nBits);
			SBMath.__Global.LDestroy(ref DMin);

			return Found;
		}
	}
}
