// Stand-in for the crypto library's SBMath unit (long integers): the digits live in a fixed array as the callers expect.
using System.Numerics;

namespace SBMath
{
	public partial class TLInt
	{
		public const int MAXDIGIT = 1024;
		public uint[] Digits = new uint[MAXDIGIT];
		public int Length = 1;
		public bool Sign;

		internal BigInteger ToBig()
		{
			byte[] b = new byte[Length * 4 + 1];
			for (int i = 0; i < Length; i++)
			{
				uint d = Digits[i];
				b[i * 4] = (byte)d; b[i * 4 + 1] = (byte)(d >> 8); b[i * 4 + 2] = (byte)(d >> 16); b[i * 4 + 3] = (byte)(d >> 24);
			}
			BigInteger v = new BigInteger(b);
			return Sign ? -v : v;
		}

		internal void Set(BigInteger v)
		{
			Sign = v.Sign < 0;
			byte[] b = BigInteger.Abs(v).ToByteArray();
			System.Array.Clear(Digits, 0, Digits.Length);
			for (int i = 0; i < b.Length && i / 4 < MAXDIGIT; i++)
				Digits[i / 4] |= (uint)b[i] << (8 * (i % 4));
			Length = System.Math.Max(1, (b.Length + 3) / 4);
			while (Length > 1 && Digits[Length - 1] == 0) Length--;
		}
	}

	public class EElMathException : SBUtils.EZalreNoError
	{
		public EElMathException(string Message) : base(Message) { }
	}
}
