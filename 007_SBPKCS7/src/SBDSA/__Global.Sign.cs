/*
 * Produces DSA signatures (r, s) from a hash and p, q, g and x. Sign takes explicit lengths and
 * requires 20-byte capacities, and its array-only overload derives the lengths from the arrays.
 * SignEx takes the hash length and sizes r and s by QSize. Each variant rejects inputs above p,
 * truncates the hash to q's byte length and picks k in 1..q-1. It then computes r = (g^k mod p)
 * mod q and s = k^-1 (hash + x r) mod q, freeing big integers in finally.
 */
using SBMath;
using SBUtils;

namespace SBDSA
{
	public partial class __Global
	{
		public static bool Sign(byte[] Hash, 
			byte[] P, int PSize, byte[] Q, int QSize, 
			byte[] G, int GSize, byte[] X, int XSize, 
			ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			TLInt BigP, BigQ, BigG, BigK, BigHash, BigR, BigS, BigX, Tmp1, Tmp2;
			int i;
			bool Result = false;

			// Undersized r or s buffers make the call return false with both sizes set to 20.
			if (RSize < 20 || SSize < 20)
			{
				RSize = 20;
				SSize = 20;
				return false;
			}

			SBMath.__Global.LCreate(out BigP);
			SBMath.__Global.LCreate(out BigQ);
			SBMath.__Global.LCreate(out BigG);
			SBMath.__Global.LCreate(out BigK);
			SBMath.__Global.LCreate(out BigR);
			SBMath.__Global.LCreate(out BigS);
			SBMath.__Global.LCreate(out BigX);
			SBMath.__Global.LCreate(out BigHash);
			SBMath.__Global.LCreate(out Tmp1);
			SBMath.__Global.LCreate(out Tmp2);
			try
			{
				SBUtils.__Global.PointerToLInt(ref BigP, P, PSize);
				SBUtils.__Global.PointerToLInt(ref BigG, G, GSize);
				SBUtils.__Global.PointerToLInt(ref BigQ, Q, QSize);
				SBUtils.__Global.PointerToLInt(ref BigX, X, XSize);
				SBUtils.__Global.PointerToLInt(ref BigHash, Hash, Hash != null ? Hash.Length : 0);

				if (SBMath.__Global.LGreater(BigG, BigP) || SBMath.__Global.LGreater(BigQ, BigP) || SBMath.__Global.LGreater(BigX, BigP) || SBMath.__Global.LGreater(BigHash, BigP))
				{
					return false;
				}

				// i is the byte-length excess of the hash over q. Example: a 32-byte hash with a
				// 20-byte q gives i = 12, and shifting right by 96 bits keeps the leftmost 20
				// bytes.
				i = (int)((SBMath.__Global.LBitCount(BigHash) + 7) / 8 - (SBMath.__Global.LBitCount(BigQ) + 7) / 8);
				if (i > 0)
				{
					SBMath.__Global.LShrNum(BigHash, ref Tmp1, (uint)(i * 8));
					SBMath.__Global.LCopy(ref BigHash, Tmp1);
				}

				// k = (random of size QSize + 8, mod (q - 1)) + 1, so k lies in 1..q-1.
				SBMath.__Global.LCopy(ref Tmp1, BigQ);
				SBMath.__Global.LDec(ref Tmp1);
				SBUtils.__Global.SBRndGenerateLInt(Tmp2, QSize + 8);
				SBMath.__Global.LMod(Tmp2, Tmp1, ref BigK);
				SBMath.__Global.LInc(ref BigK);

				SBMath.__Global.LMModPower(BigG, BigK, BigP, ref Tmp2, null, null, false);
				SBMath.__Global.LMod(Tmp2, BigQ, ref BigR);
				SBMath.__Global.LMult(BigX, BigR, ref Tmp2);
				// Tmp1 must hold x r + hash before LGCD overwrites BigHash, so this order has to
				// be kept.
				SBMath.__Global.LAdd(Tmp2, BigHash, ref Tmp1);
				// The fourth output of LGCD, stored in BigHash, is used as the inverse of k modulo
				// q.
				SBMath.__Global.LGCD(BigK, BigQ, ref Tmp2, ref BigHash);
				SBMath.__Global.LMult(BigHash, Tmp1, ref Tmp2);
				SBMath.__Global.LMod(Tmp2, BigQ, ref BigS);
				// Sizes are reset to 20 before writing, and LIntToPointer then updates them by
				// ref.
				RSize = 20;
				SSize = 20;
				SBUtils.__Global.LIntToPointer(BigR, ref R, ref RSize);
				SBUtils.__Global.LIntToPointer(BigS, ref S, ref SSize);
				Result = true;
			}
			finally
			{

				SBMath.__Global.LDestroy(ref Tmp2);
				SBMath.__Global.LDestroy(ref Tmp1);
				SBMath.__Global.LDestroy(ref BigP);
				SBMath.__Global.LDestroy(ref BigQ);
				SBMath.__Global.LDestroy(ref BigG);
				SBMath.__Global.LDestroy(ref BigK);
				SBMath.__Global.LDestroy(ref BigR);
				SBMath.__Global.LDestroy(ref BigS);
				SBMath.__Global.LDestroy(ref BigX);
				SBMath.__Global.LDestroy(ref BigHash);
			}
			return Result;
		}

		/// <summary>
		/// Passes each array's length, or 0 for null, to the explicit-size overload.
		/// </summary>
		public static bool Sign(byte[] Hash, 
			byte[] P, byte[] Q, byte[] G, byte[] X, 
			ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			return Sign(Hash, 
				P, P != null ? P.Length : 0, Q, Q != null ? Q.Length : 0, 
				G, G != null ? G.Length : 0, X, X != null ? X.Length : 0, 
				ref R, ref RSize, ref S, ref SSize);
		}

		/// <summary>
		/// Same computation as Sign, except that r and s capacity is checked against QSize instead
		/// of 20 and the hash length comes from HashSize.
		/// </summary>
		public static bool SignEx(byte[] Hash, int HashSize,
			byte[] P, int PSize, byte[] Q, int QSize,
			byte[] G, int GSize, byte[] X, int XSize,
			ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			TLInt Hashv, CompP, CompQ, CompG, CompX, DBIGK, Tmp, Tmp2, DBIGR, DBigQ1, DBigR, DBIGS, DBIGQ;	
			int BitCount;
			bool Result = false;

			if (RSize < QSize || SSize < QSize)
			{
				RSize = QSize;
				SSize = QSize;
				return false;
			}
			SBMath.__Global.LCreate(out Hashv);
			SBMath.__Global.LCreate(out DBIGK);
			SBMath.__Global.LCreate(out CompP);
			SBMath.__Global.LCreate(out CompQ);
			SBMath.__Global.LCreate(out CompG);
			SBMath.__Global.LCreate(out CompX);
			SBMath.__Global.LCreate(out DBIGR);
			SBMath.__Global.LCreate(out DBIGS);
			SBMath.__Global.LCreate(out DBigQ1);
			SBMath.__Global.LCreate(out DBIGQ);
			SBMath.__Global.LCreate(out Tmp2);
			SBMath.__Global.LCreate(out DBigR);
			SBMath.__Global.LCreate(out Tmp);
			try
			{
				SBUtils.__Global.PointerToLInt(ref CompP, P, PSize);
				SBUtils.__Global.PointerToLInt(ref CompG, G, GSize);
				SBUtils.__Global.PointerToLInt(ref CompQ, Q, QSize);
				SBUtils.__Global.PointerToLInt(ref CompX, X, XSize);
				SBUtils.__Global.PointerToLInt(ref Hashv, Hash, HashSize);

				if (SBMath.__Global.LGreater(CompG, CompP) || SBMath.__Global.LGreater(CompQ, CompP) || SBMath.__Global.LGreater(CompX, CompP) || SBMath.__Global.LGreater(Hashv, CompP))
				{
					return false;
				}

				BitCount = (int)((SBMath.__Global.LBitCount(Hashv) + 7) / 8 - (SBMath.__Global.LBitCount(CompQ) + 7) / 8);
				if (BitCount > 0)
				{
					SBMath.__Global.LShrNum(Hashv, ref DBigR, (uint)(BitCount * 8));
					SBMath.__Global.LCopy(ref Hashv, DBigR);
				}

				SBMath.__Global.LCopy(ref DBigQ1, CompQ);
				SBMath.__Global.LDec(ref DBigQ1);
				SBUtils.__Global.SBRndGenerateLInt(DBIGR, QSize + 8);
				SBMath.__Global.LMod(DBIGR, DBigQ1, ref DBIGK);
				SBMath.__Global.LInc(ref DBIGK);

				// The inverse of k modulo q goes into Tmp before DBIGR is reused as scratch for
				// g^k mod p.
				SBMath.__Global.LGCD(DBIGK, CompQ, ref DBIGR, ref Tmp);
				SBMath.__Global.LMModPower(CompG, DBIGK, CompP, ref DBIGR, null, null, false);
				// DBIGS holds r, and DBIGQ later holds s = (x r + hash) * Tmp mod q.
				SBMath.__Global.LMod(DBIGR, CompQ, ref DBIGS);
				SBMath.__Global.LMult(CompX, DBIGS, ref DBIGR);
				SBMath.__Global.LAdd(DBIGR, Hashv, ref Tmp2);
				SBMath.__Global.LMult(Tmp2, Tmp, ref DBIGR);
				SBMath.__Global.LMod(DBIGR, CompQ, ref DBIGQ);
				RSize = QSize;
				SSize = QSize;
				SBUtils.__Global.LIntToPointer(DBIGS, ref R, ref RSize);
				SBUtils.__Global.LIntToPointer(DBIGQ, ref S, ref SSize);
				Result = true;
			}
			finally
			{
				SBMath.__Global.LDestroy(ref DBIGR);
				SBMath.__Global.LDestroy(ref DBIGQ);
				SBMath.__Global.LDestroy(ref Tmp2);
				SBMath.__Global.LDestroy(ref DBigR);
				SBMath.__Global.LDestroy(ref Tmp);
				SBMath.__Global.LDestroy(ref Hashv);
				SBMath.__Global.LDestroy(ref DBIGK);
				SBMath.__Global.LDestroy(ref CompP);
				SBMath.__Global.LDestroy(ref CompQ);
				SBMath.__Global.LDestroy(ref CompG);
				SBMath.__Global.LDestroy(ref CompX);
				SBMath.__Global.LDestroy(ref DBIGS);
				SBMath.__Global.LDestroy(ref DBigQ1);
			}
			return Result;
		}
	}
}
