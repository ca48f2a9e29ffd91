// Stands in for the crypto library's SRP unit (SBSRP): the SRP-6a server side of RFC 5054 (SHA-1), over SBMath's TLInt.
using System.Numerics;
using SBMath;

namespace SBSRP
{
	public class __Global
	{
		static BigInteger Big(byte[] B) { return new BigInteger(B ?? new byte[0], true, true); }

		public static byte[] LIntToBytes(TLInt A)
		{
			return A == null ? new byte[0] : BigInteger.Abs(A.ToBig()).ToByteArray(true, true);
		}

		/// <summary>Sets A to the big-endian number in B.</summary>
		public static void LInitBytes(TLInt A, byte[] B)
		{
			A.Set(Big(B));
		}

		public static void SrpInitContext(ref TSRPContext Context)
		{
			Context.Salt = new TLInt(); Context.A = new TLInt(); Context.A_Small = new TLInt(); Context.B = new TLInt();
			Context.B_Small = new TLInt(); Context.V = new TLInt(); Context.U = new TLInt(); Context.N = new TLInt();
			Context.K = new TLInt(); Context.G = new TLInt(); Context.X = new TLInt(); Context.S = new TLInt();
			Context.Initialized = false;
		}

		static byte[] Pad(BigInteger V, int Len)
		{
			byte[] b = V.ToByteArray(true, true), r = new byte[System.Math.Max(Len, b.Length)];
			b.CopyTo(r, r.Length - b.Length);
			return r;
		}

		/// <summary>Server step from N, g and the verifier v: k = H(N | PAD(g)), a random b, B = k*v + g^b mod N.</summary>
		public static void SrpServerInit(ref TSRPContext Context)
		{
			BigInteger n = Context.N.ToBig(), g = Context.G.ToBig(), v = Context.V.ToBig();
			int len = n.ToByteArray(true, true).Length;
			byte[] ng = new byte[len * 2];
			Pad(n, len).CopyTo(ng, 0);
			Pad(g, len).CopyTo(ng, len);
			BigInteger k = Big(System.Security.Cryptography.SHA1.HashData(ng));
			byte[] rnd = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
			BigInteger b = Big(rnd) % n;
			Context.K.Set(k);
			Context.B_Small.Set(b);
			Context.B.Set((k * v + BigInteger.ModPow(g, b, n)) % n);
			Context.Initialized = true;
		}
	}
}
