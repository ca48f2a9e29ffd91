// Stands in for the crypto library's RIPEMD-160 unit (SBRIPEMD): the hash as its state record carries it.
using SBUtils;

namespace SBRIPEMD
{
	public class __Global
	{
		static readonly byte[] RL = {
			0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 7, 4, 13, 1, 10, 6, 15, 3, 12, 0, 9, 5, 2, 14, 11, 8,
			3, 10, 14, 4, 9, 15, 8, 1, 2, 7, 0, 6, 13, 11, 5, 12, 1, 9, 11, 10, 0, 8, 12, 4, 13, 3, 7, 15, 14, 5, 6, 2,
			4, 0, 5, 9, 7, 12, 2, 10, 14, 1, 3, 8, 11, 6, 15, 13 };
		static readonly byte[] RR = {
			5, 14, 7, 0, 9, 2, 11, 4, 13, 6, 15, 8, 1, 10, 3, 12, 6, 11, 3, 7, 0, 13, 5, 10, 14, 15, 8, 12, 4, 9, 1, 2,
			15, 5, 1, 3, 7, 14, 6, 9, 11, 8, 12, 2, 10, 0, 4, 13, 8, 6, 4, 1, 3, 11, 15, 0, 5, 12, 2, 13, 9, 7, 10, 14,
			12, 15, 10, 4, 1, 5, 8, 7, 6, 2, 13, 14, 0, 3, 9, 11 };
		static readonly byte[] SL = {
			11, 14, 15, 12, 5, 8, 7, 9, 11, 13, 14, 15, 6, 7, 9, 8, 7, 6, 8, 13, 11, 9, 7, 15, 7, 12, 15, 9, 11, 7, 13, 12,
			11, 13, 6, 7, 14, 9, 13, 15, 14, 8, 13, 6, 5, 12, 7, 5, 11, 12, 14, 15, 14, 15, 9, 8, 9, 14, 5, 6, 8, 6, 5, 12,
			9, 15, 5, 11, 6, 8, 13, 12, 5, 12, 13, 14, 11, 8, 5, 6 };
		static readonly byte[] SR = {
			8, 9, 9, 11, 13, 15, 15, 5, 7, 7, 8, 11, 14, 14, 12, 6, 9, 13, 15, 7, 12, 8, 9, 11, 7, 7, 12, 7, 6, 15, 13, 11,
			9, 7, 15, 11, 8, 6, 6, 14, 12, 13, 5, 14, 13, 13, 7, 5, 15, 5, 8, 11, 14, 14, 6, 14, 6, 9, 12, 9, 12, 5, 15, 8,
			8, 5, 12, 9, 12, 5, 14, 6, 8, 13, 6, 5, 15, 13, 11, 11 };
		static readonly uint[] KL = { 0, 0x5A827999, 0x6ED9EBA1, 0x8F1BBCDC, 0xA953FD4E };
		static readonly uint[] KR = { 0x50A28BE6, 0x5C4DD124, 0x6D703EF3, 0x7A6D76E9, 0 };

		static uint Rol(uint X, int N) { return (X << N) | (X >> (32 - N)); }

		static uint F(int J, uint X, uint Y, uint Z)
		{
			switch (J >> 4)
			{
				case 0: return X ^ Y ^ Z;
				case 1: return (X & Y) | (~X & Z);
				case 2: return (X | ~Y) ^ Z;
				case 3: return (X & Z) | (Y & ~Z);
				default: return X ^ (Y | ~Z);
			}
		}

		static void Compress(ref TRMD160Context Ctx, byte[] Block, int Off)
		{
			uint[] x = new uint[16];
			for (int i = 0; i < 16; i++)
				x[i] = (uint)(Block[Off + i * 4] | (Block[Off + i * 4 + 1] << 8) | (Block[Off + i * 4 + 2] << 16) | (Block[Off + i * 4 + 3] << 24));
			uint al = Ctx.h1, bl = Ctx.h2, cl = Ctx.h3, dl = Ctx.h4, el = Ctx.h5;
			uint ar = al, br = bl, cr = cl, dr = dl, er = el, t;
			for (int j = 0; j < 80; j++)
			{
				t = Rol(al + F(j, bl, cl, dl) + x[RL[j]] + KL[j >> 4], SL[j]) + el;
				al = el; el = dl; dl = Rol(cl, 10); cl = bl; bl = t;
				t = Rol(ar + F(79 - j, br, cr, dr) + x[RR[j]] + KR[j >> 4], SR[j]) + er;
				ar = er; er = dr; dr = Rol(cr, 10); cr = br; br = t;
			}
			t = Ctx.h2 + cl + dr;
			Ctx.h2 = Ctx.h3 + dl + er;
			Ctx.h3 = Ctx.h4 + el + ar;
			Ctx.h4 = Ctx.h5 + al + br;
			Ctx.h5 = Ctx.h1 + bl + cr;
			Ctx.h1 = t;
		}

		public static void InitializeRMD160(ref TRMD160Context Context)
		{
			Context.h1 = 0x67452301; Context.h2 = 0xEFCDAB89; Context.h3 = 0x98BADCFE; Context.h4 = 0x10325476; Context.h5 = 0xC3D2E1F0;
			Context.Buffer = new byte[64];
			Context.BufSize = 0;
			Context.MessageSizeLo = 0;
			Context.MessageSizeHi = 0;
		}

		public static void HashRMD160(ref TRMD160Context Context, byte[] Chunk, uint Size)
		{
			ulong total = ((ulong)Context.MessageSizeHi << 32 | Context.MessageSizeLo) + Size;
			Context.MessageSizeLo = (uint)total;
			Context.MessageSizeHi = (uint)(total >> 32);
			for (uint i = 0; i < Size; i++)
			{
				Context.Buffer[Context.BufSize++] = Chunk[i];
				if (Context.BufSize == 64)
				{
					Compress(ref Context, Context.Buffer, 0);
					Context.BufSize = 0;
				}
			}
		}

		public static TMessageDigest160 FinalizeRMD160(ref TRMD160Context Context)
		{
			ulong bits = ((ulong)Context.MessageSizeHi << 32 | Context.MessageSizeLo) * 8;
			uint pad = Context.BufSize < 56 ? 56 - Context.BufSize : 120 - Context.BufSize;
			byte[] tail = new byte[pad + 8];
			tail[0] = 0x80;
			for (int i = 0; i < 8; i++)
				tail[pad + i] = (byte)(bits >> (i * 8));
			HashRMD160(ref Context, tail, (uint)tail.Length);
			return new TMessageDigest160(Context.h1, Context.h2, Context.h3, Context.h4, Context.h5);
		}

		public static TMessageDigest160 HashRMD160(byte[] Buffer, uint Size)
		{
			TRMD160Context ctx = default(TRMD160Context);
			InitializeRMD160(ref ctx);
			HashRMD160(ref ctx, Buffer, Size);
			return FinalizeRMD160(ref ctx);
		}
	}
}
