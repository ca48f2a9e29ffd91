// Stands in for the crypto library's EC point maths (SBECMath): curves and points are BouncyCastle's FpCurve and F2mCurve.
using Org.BouncyCastle.Math.EC;
using SBMath;
using BcInt = Org.BouncyCastle.Math.BigInteger;

namespace SBECMath
{
	public class __Global
	{
		static BcInt Bc(TLInt A)
		{
			System.Numerics.BigInteger v = A.ToBig();
			return v.IsZero ? BcInt.Zero : new BcInt(v.Sign, v.ToByteArray(true, true));
		}

		static void Put(ref TLInt A, BcInt V)
		{
			if (A == null)
				A = new TLInt();
			A.Set(new System.Numerics.BigInteger(V.ToByteArrayUnsigned(), true, true));
		}

		/// <summary>A point of the curve; (0, 0) stands for the point at infinity.</summary>
		static ECPoint Point(ECCurve Curve, TLInt X, TLInt Y)
		{
			BcInt x = Bc(X), y = Bc(Y);
			return x.SignValue == 0 && y.SignValue == 0 ? Curve.Infinity : Curve.CreatePoint(x, y);
		}

		static void Result(ECPoint R, ref TLInt X, ref TLInt Y)
		{
			R = R.Normalize();
			Put(ref X, R.IsInfinity ? BcInt.Zero : R.AffineXCoord.ToBigInteger());
			Put(ref Y, R.IsInfinity ? BcInt.Zero : R.AffineYCoord.ToBigInteger());
		}

		static ECCurve FpCurve(TLInt P, TLInt A, TLInt B)
		{
			return new FpCurve(Bc(P), Bc(A).Mod(Bc(P)), Bc(B).Mod(Bc(P)), null, null);
		}

		/// <summary>The curve's B, from a point on it: y^2 - x^3 - a*x (mod p).</summary>
		static TLInt FpB(TLInt X, TLInt Y, TLInt P, TLInt A)
		{
			BcInt p = Bc(P), x = Bc(X), y = Bc(Y);
			TLInt b = null;
			Put(ref b, y.Multiply(y).Subtract(x.Multiply(x).Multiply(x)).Subtract(Bc(A).Multiply(x)).Mod(p));
			return b;
		}

		/// <summary>The binary field x^M + x^K3 + x^K2 + x^K1 + 1 (K2 = K3 = 0 for a trinomial).</summary>
		static ECCurve F2mCurve(TLInt A, TLInt B, TLInt P) { return F2mCurve(Bc(A), Bc(B), P); }

		static ECCurve F2mCurve(BcInt A, BcInt B, TLInt P)
		{
			int m = 0, k1 = 0, k2 = 0, k3 = 0;
			GetBinaryFieldK(P, ref m, ref k1, ref k2, ref k3);
			return k2 == 0 ? new F2mCurve(m, k1, A, B, null, null) : new F2mCurve(m, k1, k2, k3, A, B, null, null);
		}

		public static void GetBinaryFieldK(TLInt P, ref int M, ref int K1, ref int K2, ref int K3)
		{
			BcInt p = Bc(P);
			M = p.BitLength - 1;
			int[] k = new int[3];
			int n = 0;
			for (int i = 1; i < M && n < 3; i++)
				if (p.TestBit(i))
					k[n++] = i;
			K1 = k[0]; K2 = k[1]; K3 = k[2];
		}

		public static void SetBinaryFieldK(ref TLInt P, int M, int K1, int K2, int K3)
		{
			BcInt p = BcInt.One.SetBit(M).SetBit(K1);
			if (K2 != 0) p = p.SetBit(K2).SetBit(K3);
			Put(ref P, p);
		}

		public static int FpCmp(TLInt A, TLInt B, TLInt P) { return Bc(A).CompareTo(Bc(B)); }

		public static int F2mPCmp(TLInt A, TLInt B, TLInt P) { return Bc(A).CompareTo(Bc(B)); }

		/// <summary>(RX, RY) = D * (X, Y) over GF(P) on y^2 = x^3 + A*x + b.</summary>
		public static void ECPFpExpJA(TLInt X, TLInt Y, TLInt P, TLInt A, TLInt D, ref TLInt RX, ref TLInt RY, int Field)
		{
			ECCurve c = FpCurve(P, A, FpB(X, Y, P, A));
			Result(Point(c, X, Y).Multiply(Bc(D)), ref RX, ref RY);
		}

		public static void ECPFpAdd(TLInt X1, TLInt Y1, TLInt X2, TLInt Y2, TLInt P, TLInt A, ref TLInt X3, ref TLInt Y3, int Field)
		{
			bool first = !(Bc(X1).SignValue == 0 && Bc(Y1).SignValue == 0);
			ECCurve c = FpCurve(P, A, first ? FpB(X1, Y1, P, A) : FpB(X2, Y2, P, A));
			Result(Point(c, X1, Y1).Add(Point(c, X2, Y2)), ref X3, ref Y3);
		}

		public static bool ECPFpPointOnCurve(TLInt X, TLInt Y, TLInt A, TLInt B, TLInt P, int Field)
		{
			try { return FpCurve(P, A, B).CreatePoint(Bc(X), Bc(Y)).IsValid(); }
			catch (System.ArgumentException) { return false; }
		}

		/// <summary>Y from X and the parity bit YBit; false when no point has that X.</summary>
		public static bool ECPFpDecompress(int YBit, TLInt X, TLInt A, TLInt B, TLInt P, ref TLInt Y, int Field)
		{
			return Decompress(FpCurve(P, A, B), YBit, X, ref Y);
		}

		static bool Decompress(ECCurve Curve, int YBit, TLInt X, ref TLInt Y)
		{
			try
			{
				byte[] x = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(Curve.FieldElementEncodingLength, Bc(X));
				byte[] enc = new byte[x.Length + 1];
				enc[0] = (byte)(2 + (YBit & 1));
				x.CopyTo(enc, 1);
				ECPoint pt = Curve.DecodePoint(enc).Normalize();
				Put(ref Y, pt.AffineYCoord.ToBigInteger());
				return true;
			}
			catch (System.ArgumentException)
			{
				return false;
			}
		}

		/// <summary>(RX, RY) = D * (X, Y) on y^2 + x*y = x^3 + A*x^2 + B over GF(2^m) reduced by P.</summary>
		public static void ECPF2mPExpLDA(TLInt X, TLInt Y, TLInt A, TLInt B, TLInt P, TLInt D, ref TLInt RX, ref TLInt RY, int Field)
		{
			ECCurve c = F2mCurve(A, B, P);
			Result(Point(c, X, Y).Multiply(Bc(D)), ref RX, ref RY);
		}

		public static void ECPF2mPAdd(TLInt X1, TLInt Y1, TLInt X2, TLInt Y2, TLInt A, TLInt B, TLInt P, ref TLInt X3, ref TLInt Y3, int Field)
		{
			ECCurve c = F2mCurve(A, B, P);
			Result(Point(c, X1, Y1).Add(Point(c, X2, Y2)), ref X3, ref Y3);
		}

		public static bool ECPF2mPPointOnCurve(TLInt X, TLInt Y, TLInt A, TLInt B, TLInt P, int Field)
		{
			try { return F2mCurve(A, B, P).CreatePoint(Bc(X), Bc(Y)).IsValid(); }
			catch (System.ArgumentException) { return false; }
		}

		/// <summary>The compression bit: the lowest bit of Y/X (0 when X is 0).</summary>
		public static int ECPF2mPGetYpBit(TLInt X, TLInt Y, TLInt P, int Field)
		{
			if (Bc(X).SignValue == 0)
				return 0;
			ECCurve c = F2mCurve(BcInt.Zero, BcInt.One, P);
			return c.CreatePoint(Bc(X), Bc(Y)).GetEncoded(true)[0] - 2;
		}

		public static bool ECPF2mPDecompress(int YBit, TLInt X, TLInt A, TLInt B, TLInt P, ref TLInt Y, int Field)
		{
			return Decompress(F2mCurve(A, B, P), YBit, X, ref Y);
		}
	}
}
