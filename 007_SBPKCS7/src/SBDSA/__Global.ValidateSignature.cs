/*
 * Verifies a DSA signature. After truncating the hash to q's byte length, it checks ranges and
 * computes w = s^-1 mod q, u1 = hash w mod q and u2 = r w mod q. It then forms v = (g^u1 y^u2 mod
 * p) mod q and accepts only when v equals r. Variables are reused heavily, so each original value
 * is gone once it has been consumed.
 */
using SBMath;
using SBUtils;
using SBConstants;
using SBSHA;

namespace SBDSA
{
	public partial class __Global
	{
		/// <summary>
		/// Returns true when every digit is zero, and a Length of 0 also counts as zero.
		/// </summary>
		private static bool IsZeroLInt(TLInt A)
		{
			for (int k = 0; k < A.Length; k++)
				if (A.Digits[k] != 0)
					return false;
			return true;
		}

		public static bool ValidateSignature(byte[] Hash, byte[] P, byte[] Q, byte[] G, byte[] Y, byte[] R, byte[] S)
		{
			TLInt bighash, bigp, bigq, bigg, bigy, bigr, bigs, bigw, bigu2;
			int i;
			bool Result = false;

			SBMath.__Global.LCreate(out bigp);
			SBMath.__Global.LCreate(out bigq);
			SBMath.__Global.LCreate(out bigg);
			SBMath.__Global.LCreate(out bigy);
			SBMath.__Global.LCreate(out bigr);
			SBMath.__Global.LCreate(out bigs);
			SBMath.__Global.LCreate(out bigu2);
			SBMath.__Global.LCreate(out bighash);
			SBMath.__Global.LCreate(out bigw);

			try
			{
				SBUtils.__Global.PointerToLInt(ref bighash, Hash, Hash != null ? Hash.Length : 0);
				SBUtils.__Global.PointerToLInt(ref bigp, P, P != null ? P.Length : 0);
				SBUtils.__Global.PointerToLInt(ref bigq, Q, Q != null ? Q.Length : 0);
				SBUtils.__Global.PointerToLInt(ref bigg, G, G != null ? G.Length : 0);
				SBUtils.__Global.PointerToLInt(ref bigy, Y, Y != null ? Y.Length : 0);
				SBUtils.__Global.PointerToLInt(ref bigr, R, R != null ? R.Length : 0);
				SBUtils.__Global.PointerToLInt(ref bigs, S, S != null ? S.Length : 0);
				// Truncation happens before the range check, so a long hash is compared with p
				// only after it has been cut to q's byte length.
				i = (int)((SBMath.__Global.LBitCount(bighash) + 7) / 8 - (SBMath.__Global.LBitCount(bigq) + 7) / 8);
				if (i > 0)
				{
					SBMath.__Global.LShrNum(bighash, ref bigw, (uint)(i * 8));
					SBMath.__Global.LCopy(ref bighash, bigw);
				}

				if (SBMath.__Global.LGreater(bigq, bigp) || SBMath.__Global.LGreater(bigg, bigp) || SBMath.__Global.LGreater(bigy, bigp) || SBMath.__Global.LGreater(bighash, bigp))
					return false;
				// Both r and s must lie in 1..q-1: this line enforces the upper bound, and the
				// zero test below enforces the lower one.
				if (!SBMath.__Global.LGreater(bigq, bigr) || !SBMath.__Global.LGreater(bigq, bigs))
					return false;
				if (IsZeroLInt(bigr) || IsZeroLInt(bigs))
					return false;
				// bigu2 receives the value used as s^-1 mod q. From here on, bigs holds u1 and
				// bighash holds u2.
				SBMath.__Global.LGCD(bigs, bigq, ref bigw, ref bigu2);
				SBMath.__Global.LMult(bighash, bigu2, ref bigw);
				SBMath.__Global.LMod(bigw, bigq, ref bigs);
				SBMath.__Global.LMult(bigr, bigu2, ref bigw);
				SBMath.__Global.LMod(bigw, bigq, ref bighash);
				SBMath.__Global.LMModPower(bigg, bigs, bigp, ref bigw, null, null, false);
				// bigg is overwritten by y^u2 mod p, so g is no longer available after this step.
				SBMath.__Global.LMModPower(bigy, bighash, bigp, ref bigg, null, null, false);
				SBMath.__Global.LMult(bigg, bigw, ref bigs);
				SBMath.__Global.LMod(bigs, bigp, ref bigw);
				SBMath.__Global.LMod(bigw, bigq, ref bigs);

				Result = SBMath.__Global.LEqual(bigs, bigr);
			}
			finally
			{

				SBMath.__Global.LDestroy(ref bigp);
				SBMath.__Global.LDestroy(ref bigq);
				SBMath.__Global.LDestroy(ref bigg);
				SBMath.__Global.LDestroy(ref bigy);
				SBMath.__Global.LDestroy(ref bigr);
				SBMath.__Global.LDestroy(ref bigs);
				SBMath.__Global.LDestroy(ref bigu2);
				SBMath.__Global.LDestroy(ref bighash);
				SBMath.__Global.LDestroy(ref bigw);
			}
			return Result;
		}
	}
}
