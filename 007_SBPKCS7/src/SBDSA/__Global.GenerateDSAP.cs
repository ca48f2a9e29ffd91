/*
 * Forms a p candidate as Q * B + CheckInt, where B is random with size argument (Bits - 160) / 8
 * and has its lowest bit cleared so it is even. B is returned by ref for use as an exponent.
 */
using SBUtils;
using SBConstants;
using SBSHA;
using SBMath;

namespace SBDSA
{
	public partial class __Global
	{
		internal static void GenerateDSAP(ref TLInt P, TLInt Q, ref TLInt B, int Bits)
		{
			TLInt I, CheckInt;

			SBMath.__Global.LCreate(out I);
			SBMath.__Global.LCreate(out CheckInt);
			SBUtils.__Global.SBRndGenerateLInt(B, (Bits - 160) / 8);
			B.Digits[0] = B.Digits[0] & 0xFFFFFFFE;
			SBMath.__Global.LMult(Q, B, ref I);
			SBMath.__Global.LAdd(I, CheckInt, ref P);
			SBMath.__Global.LDestroy(ref I);
			SBMath.__Global.LDestroy(ref CheckInt);
		}
	}
}
