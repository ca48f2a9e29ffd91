/*
 * Checks DSA parameters and keys. Structural tests always run, and StrictMode adds primality and
 * exponentiation checks. Any failing test returns false, and the finally block frees every big
 * integer on all paths.
 */
using SBUtils;

namespace SBDSA
{
	public partial class __Global
	{
		public static bool IsValidKey(byte[] P, byte[] Q, byte[] G, byte[] Y, byte[] X, bool Secret, bool StrictMode = false)
		{
			SBMath.TLInt BigP, BigQ, BigG, BigY, BigX, ALInt;
			uint ABitCount;
			bool Result = false;

			SBMath.__Global.LCreate(out BigP);
			SBMath.__Global.LCreate(out BigQ);
			SBMath.__Global.LCreate(out BigG);
			SBMath.__Global.LCreate(out BigY);
			SBMath.__Global.LCreate(out BigX);
			SBMath.__Global.LCreate(out ALInt);
			
			try
			{
				SBUtils.__Global.PointerToLInt(ref BigP, P);
				SBUtils.__Global.PointerToLInt(ref BigQ, Q);

				if (StrictMode)
				{
					if (!SBMath.__Global.LIsPrime(BigP, null, null, false) || !SBMath.__Global.LIsPrime(BigQ, null, null, false))
						return false;
				}

				// q's bit length must be a multiple of 8, and p's must be at least 512 and a
				// multiple of 64. Example: a 1000-bit p fails because 1000 & 63 is 40.
				if ((SBMath.__Global.LBitCount(BigQ) & 7) != 0)
					return false;

				ABitCount = (uint)SBMath.__Global.LBitCount(BigP);
				if (ABitCount < 512 || 0 != (ABitCount & 63))
					return false;
				// p mod q must be exactly 1, held as a single digit.
				SBMath.__Global.LMod(BigP, BigQ, ref ALInt);
				if (ALInt.Length != 1 || ALInt.Digits[0] != 1)
					return false;

				SBUtils.__Global.PointerToLInt(ref BigG, G);
				if (!SBMath.__Global.LGreater(BigP, BigG))
					return false;
				if (StrictMode)
				{
					// Strict mode also requires g^q mod p to equal 1.
					SBMath.__Global.LMModPower(BigG, BigQ, BigP, ref ALInt, null, null, false);
					if (ALInt.Length > 1 || ALInt.Digits[0] != 1)
						return false;
				}
				SBUtils.__Global.PointerToLInt(ref BigY, Y);
				if (!SBMath.__Global.LGreater(BigP, BigY))
					return false;

				if (Secret)
				{
					// With Secret set, x must be below q, and strict mode also requires g^x mod p
					// to equal y.
					SBUtils.__Global.PointerToLInt(ref BigX, X);
					if (!SBMath.__Global.LGreater(BigQ, BigX))
						return false;
					if (StrictMode)
					{
						SBMath.__Global.LMModPower(BigG, BigX, BigP, ref ALInt, null, null, false);
						if (!SBMath.__Global.LEqual(ALInt, BigY))
							return false;
					}
				}

				Result = true;
			}
			finally
			{

				SBMath.__Global.LDestroy(ref BigP);
				SBMath.__Global.LDestroy(ref BigQ);
				SBMath.__Global.LDestroy(ref BigG);
				SBMath.__Global.LDestroy(ref BigY);
				SBMath.__Global.LDestroy(ref BigX);
				SBMath.__Global.LDestroy(ref ALInt);
			}
			return Result;
		}
	}
}
