/*
 * Generates a DSA key with a 160-bit q. GenerateDSAQ is called until it yields a prime q, and
 * GenerateDSAP until it yields a prime p greater than DMin. g and the key pair are then derived
 * and written out through LIntToPointer. If any output capacity is too small, the method returns
 * false after setting each size to what it needs, so callers can allocate and call again.
 */
using SBUtils;
using SBConstants;
using SBMath;

namespace SBDSA
{
	public partial class __Global
	{
		public static bool Generate(
			int Bits, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, 
			ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, 
			ref int XSize)
		{
			TLInt Tmp, Tmp2, I, G2, A, B, NBits, DMin;
			TRC4RandomContext Context = default;
			byte[] Buf = new byte[25];
			bool Result = false;

			// Example: Bits 1024 needs 128 bytes each for p, g, y and x, and 20 bytes for q.
			if (PSize < Bits / 8 || YSize < Bits / 8 || GSize < Bits / 8 || XSize < Bits / 8 || QSize < 20)
			{
				PSize = Bits / 8;
				YSize = PSize;
				GSize = PSize;
				XSize = PSize;
				QSize = 20;
				return Result;
			}

			SBMath.__Global.LCreate(out Tmp);
			SBMath.__Global.LCreate(out Tmp2);
			SBMath.__Global.LCreate(out I);
			SBMath.__Global.LCreate(out G2);
			SBMath.__Global.LCreate(out A);
			SBMath.__Global.LCreate(out B);
			SBMath.__Global.LCreate(out NBits);
			SBMath.__Global.LCreate(out DMin);
			// DMin is NBits shifted left by Bits - 1, and p candidates must be greater than it.
			SBMath.__Global.LShlNum(NBits, DMin, Bits - 1);

			do
			{
				// Buf carries the seed between calls, since GenerateDSAQ reads its last byte and
				// overwrites it.
				GenerateDSAQ(ref Tmp, ref Buf);
			} while (!SBMath.__Global.LIsPrime(Tmp, null, null, false));

			SBMath.__Global.LRC4Init(ref Context);

			do
			{
				GenerateDSAP(ref Tmp2, Tmp, ref NBits, Bits);
			} while (!(SBMath.__Global.LGreater(Tmp2, DMin) && SBMath.__Global.LIsPrime(Tmp2, null, null, false)));
			SBUtils.__Global.SBRndGenerateLInt(B, Tmp2.Length * 4 - (int)SBUtils.__Global.SBRndGenerate((uint)(2 * Tmp2.Length)) - 1);
			// g is B raised to the NBits value that GenerateDSAP returned by ref, modulo p.
			SBMath.__Global.LMModPower(B, NBits, Tmp2, ref G2, null, null, false);
			// x is random with size argument 18, and y = g^x mod p.
			SBUtils.__Global.SBRndGenerateLInt(I, 18);
			SBMath.__Global.LMModPower(G2, I, Tmp2, ref A, null, null, false);

			SBUtils.__Global.LIntToPointer(Tmp2, ref P, ref PSize);
			SBUtils.__Global.LIntToPointer(G2, ref G, ref GSize);
			SBUtils.__Global.LIntToPointer(Tmp, ref Q, ref QSize);
			SBUtils.__Global.LIntToPointer(A, ref Y, ref YSize);
			SBUtils.__Global.LIntToPointer(I, ref X, ref XSize);
			Result = true;
			SBMath.__Global.LDestroy(ref NBits);
			SBMath.__Global.LDestroy(ref DMin);
			SBMath.__Global.LDestroy(ref B);
			SBMath.__Global.LDestroy(ref Tmp2);
			SBMath.__Global.LDestroy(ref Tmp);
			SBMath.__Global.LDestroy(ref A);
			SBMath.__Global.LDestroy(ref G2);
			SBMath.__Global.LDestroy(ref I);
			return Result;
		}
	}
}
