/*
 * Generates a DSA key the same way as the shorter Generate overload: a 160-bit q from GenerateDSAQ
 * and p from GenerateDSAP. It also serializes the key as a six-INTEGER SEQUENCE in PrivateKeyBlob,
 * the layout DecodePrivateKeyClassic parses. Big integers are released in finally on success, on
 * cancellation and on failure. ProgressFunc is checked in both prime searches and passed into the
 * two modular exponentiations, and any exception from those becomes a false result.
 */
using SBMath;
using SBUtils;
using SBASN1Tree;
using SBConstants;

namespace SBDSA
{
	public partial class __Global
	{
		public static bool Generate(
			int Bits, ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, 
			ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, 
			ref int XSize, ref byte[] PrivateKeyBlob, ref int PrivateKeyBlobSize,
			TSBMathProgressFunc ProgressFunc = null, object Data = null)
		{
			TLInt Tmp, Tmp2, Tmp3, G1, B, Res, NBits, DMin;
			TRC4RandomContext Context = default;
			byte[] Buf = new byte[25];
			int TBSize;
			SBASN1Tree.TElASN1ConstrainedTag Asn1;
			SBASN1Tree.TElASN1SimpleTag Tag;
			byte[] TBuf = default;
			bool Result = false;

			// Example: Bits 1024 gives 128 * 4 + 21 + 64 = 597 bytes as the minimum blob capacity.
			TBSize = (Bits / 8) * 4 + 21 + 64;
			// Any short buffer makes the call return false after every size, PrivateKeyBlobSize
			// included, is set to what is needed.
			if (PSize < Bits / 8 || YSize < Bits / 8 || GSize < Bits / 8 || XSize < Bits / 8 || QSize < 20 || PrivateKeyBlobSize < TBSize)
			{
				PSize = Bits / 8;
				YSize = PSize;
				GSize = PSize;
				XSize = PSize;
				QSize = 20;
				PrivateKeyBlobSize = TBSize;
				return false;
			}

			Result = false;
			SBMath.__Global.LCreate(out Tmp);
			SBMath.__Global.LCreate(out Tmp2);
			SBMath.__Global.LCreate(out Tmp3);
			SBMath.__Global.LCreate(out G1);
			SBMath.__Global.LCreate(out B);
			SBMath.__Global.LCreate(out Res);
			SBMath.__Global.LCreate(out NBits);
			SBMath.__Global.LCreate(out DMin);
			try
			{
				SBMath.__Global.LShlNum(NBits, DMin, Bits - 1);
				do
				{
					GenerateDSAQ(ref Tmp, ref Buf);
					// Returning from inside try still runs the finally block, so a cancelled run
					// still frees every big integer.
					if ( SBMath.__Global.MathOperationCanceled( ProgressFunc, Data ) )
						return false;
				} while (!SBMath.__Global.LIsPrime(Tmp, null, null, false));

				SBMath.__Global.LRC4Init(ref Context);
				do
				{
					if ( SBMath.__Global.MathOperationCanceled( ProgressFunc, Data ) )
						return false;
					GenerateDSAP(ref Tmp2, Tmp, ref NBits, Bits);
				} while (!(SBMath.__Global.LGreater(Tmp2, DMin) && SBMath.__Global.LIsPrime(Tmp2, null, null, false)));
				// B's size is p's digit count times 4, minus a value from SBRndGenerate(2 *
				// Tmp2.Length), minus one.
				SBUtils.__Global.SBRndGenerateLInt(B, Tmp2.Length * 4 - (int)SBUtils.__Global.SBRndGenerate((uint)(2 * Tmp2.Length)) - 1);
				try
				{
					// g = B^NBits mod p, and y = g^x mod p with x of size argument 18. These calls
					// receive ProgressFunc and Data, and any exception they raise turns into a
					// false result.
					SBMath.__Global.LMModPower(B, NBits, Tmp2, ref G1, ProgressFunc, Data, true);
					SBUtils.__Global.SBRndGenerateLInt(Tmp3, 18);
					SBMath.__Global.LMModPower(G1, Tmp3, Tmp2, ref Res, ProgressFunc, Data, true);
				}
				catch
				{
					return false;
				}

				// The output arrays are written first, because the blob is assembled from these
				// byte arrays.
				SBUtils.__Global.LIntToPointer(Tmp2, ref P, ref PSize);
				SBUtils.__Global.LIntToPointer(G1, ref G, ref GSize);
				SBUtils.__Global.LIntToPointer(Tmp, ref Q, ref QSize);
				SBUtils.__Global.LIntToPointer(Res, ref Y, ref YSize);
				SBUtils.__Global.LIntToPointer(Tmp3, ref X, ref XSize);
				Asn1 = new SBASN1Tree.TElASN1ConstrainedTag();
				Asn1.TagId = 48;
				Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Tag.TagId = 2;
				SBUtils.__Global.SetLength(ref TBuf, 1);
				TBuf[0] = 0;
				Tag.Content = SBUtils.__Global.CloneBuffer(TBuf);
				TBuf = null;
				Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Tag.TagId = 2;
				// A value whose first byte is 0x80 or higher gets a 0x00 prefix so the DER INTEGER
				// reads as positive, and DecodePrivateKeyClassic strips that byte again. Example:
				// a 128-byte p starting with 0xC3 is stored as 129 bytes.
				if (P[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref TBuf, (P != null ? P.Length : 0) + 1);
					TBuf[0] = 0;
					SBUtils.__Global.Move(P, 0, TBuf, 1, P != null ? P.Length : 0);
				}
				else
				{
					SBUtils.__Global.SetLength(ref TBuf, P != null ? P.Length : 0);
					SBUtils.__Global.Move(P, 0, TBuf, 0, P != null ? P.Length : 0);
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(TBuf);
				Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Tag.TagId = 2;
				// TBuf is emptied before it is sized for the next value.
				SBUtils.__Global.SetLength(ref TBuf, 0);
				if (Q[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref TBuf, (Q != null ? Q.Length : 0) + 1);
					TBuf[0] = 0;
					SBUtils.__Global.Move(Q, 0, TBuf, 1, Q != null ? Q.Length : 0);
				}
				else
				{
					SBUtils.__Global.SetLength(ref TBuf, (Q != null ? Q.Length : 0));
					SBUtils.__Global.Move(Q, 0, TBuf, 0, Q != null ? Q.Length : 0);
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(TBuf);
				Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Tag.TagId = 2;
				SBUtils.__Global.SetLength(ref TBuf, 0);
				if (G[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref TBuf, (G != null ? G.Length : 0) + 1);
					TBuf[0] = 0;
					SBUtils.__Global.Move(G, 0, TBuf, 1, G != null ? G.Length : 0);
				}
				else
				{
					SBUtils.__Global.SetLength(ref TBuf, (G != null ? G.Length : 0));
					SBUtils.__Global.Move(G, 0, TBuf, 0, G != null ? G.Length : 0);
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(TBuf);
				Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Tag.TagId = 2;
				SBUtils.__Global.SetLength(ref TBuf, 0);
				if (Y[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref TBuf, (Y != null ? Y.Length : 0) + 1);
					TBuf[0] = 0;
					SBUtils.__Global.Move(Y, 0, TBuf, 1, Y != null ? Y.Length : 0);
				}
				else
				{
					SBUtils.__Global.SetLength(ref TBuf, (Y != null ? Y.Length : 0));
					SBUtils.__Global.Move(Y, 0, TBuf, 0, Y != null ? Y.Length : 0);
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(TBuf);
				Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				Tag.TagId = 2;
				SBUtils.__Global.SetLength(ref TBuf, 0);
				if (X[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref TBuf, (X != null ? X.Length : 0) + 1);
					TBuf[0] = 0;
					SBUtils.__Global.Move(X, 0, TBuf, 1, X != null ? X.Length : 0);
				}
				else
				{
					SBUtils.__Global.SetLength(ref TBuf, (X != null ? X.Length : 0));
					SBUtils.__Global.Move(X, 0, TBuf, 0, X != null ? X.Length : 0);
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(TBuf);
				// The method's result is the result of SaveToBuffer.
				Result = Asn1.SaveToBuffer(ref PrivateKeyBlob, ref PrivateKeyBlobSize);
			}
			finally
			{
				SBMath.__Global.LDestroy(ref NBits);
				SBMath.__Global.LDestroy(ref DMin);
				SBMath.__Global.LDestroy(ref Res);
				SBMath.__Global.LDestroy(ref Tmp3);
				SBMath.__Global.LDestroy(ref Tmp2);
				SBMath.__Global.LDestroy(ref Tmp);
				SBMath.__Global.LDestroy(ref G1);
				SBMath.__Global.LDestroy(ref B);
			}
			return Result;
		}
	}
}
