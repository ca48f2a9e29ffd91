// Stands in for the MD5 part of the crypto library's SBMD unit (RFC 1321): the compression function and the streaming context.
using System;
using SBUtils;

namespace SBMD
{
	public struct TMD5Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A, B, C, D;
	}

	public partial class __Global
	{
		static readonly uint[] MD5T = new uint[64];
		static readonly int[] MD5R = {
			7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
			4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21 };

		static __Global()
		{
			for (int i = 0; i < 64; i++) MD5T[i] = (uint)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
		}

		/// <summary>Compresses one 64-byte block (16 little-endian words) into A..D.</summary>
		public static void InternalMD5(uint[] Chunk, ref uint A, ref uint B, ref uint C, ref uint D)
		{
			uint a = A, b = B, c = C, d = D;
			for (int i = 0; i < 64; i++)
			{
				uint f; int g;
				if (i < 16) { f = (b & c) | (~b & d); g = i; }
				else if (i < 32) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
				else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
				else { f = c ^ (b | ~d); g = (7 * i) % 16; }
				uint t = d; d = c; c = b;
				uint x = a + f + MD5T[i] + Chunk[g];
				b = b + ((x << MD5R[i]) | (x >> (32 - MD5R[i])));
				a = t;
			}
			A += a; B += b; C += c; D += d;
		}

		public static void InitializeMD5(ref TMD5Context Context)
		{
			Context.Size = 0;
			Context.Buffer = new byte[64];
			Context.BufSize = 0;
			Context.A = 0x67452301; Context.B = 0xEFCDAB89; Context.C = 0x98BADCFE; Context.D = 0x10325476;
		}

		static void MD5Block(ref TMD5Context Context, byte[] Block, int Index)
		{
			uint[] w = new uint[16];
			Buffer.BlockCopy(Block, Index, w, 0, 64);
			InternalMD5(w, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
		}

		public static void HashMD5(ref TMD5Context Context, byte[] Chunk, uint Index, uint Size)
		{
			Context.Size += Size;
			while (Size > 0)
			{
				uint n = Math.Min(64 - Context.BufSize, Size);
				Array.Copy(Chunk, (int)Index, Context.Buffer, (int)Context.BufSize, (int)n);
				Context.BufSize += n; Index += n; Size -= n;
				if (Context.BufSize == 64)
				{
					MD5Block(ref Context, Context.Buffer, 0);
					Context.BufSize = 0;
				}
			}
		}

		public static void HashMD5(ref TMD5Context Context, byte[] Chunk, uint Size) { HashMD5(ref Context, Chunk, 0, Size); }

		public static TMessageDigest128 FinalizeMD5(ref TMD5Context Context)
		{
			long bits = Context.Size * 8;
			byte[] pad = new byte[(Context.BufSize < 56 ? 56 : 120) - Context.BufSize + 8];
			pad[0] = 0x80;
			for (int i = 0; i < 8; i++) pad[pad.Length - 8 + i] = (byte)(bits >> (8 * i));
			HashMD5(ref Context, pad, (uint)pad.Length);
			return new TMessageDigest128(Context.A, Context.B, Context.C, Context.D);
		}

		public static TMessageDigest128 HashMD5(byte[] Buffer, uint StartIndex, uint Size)
		{
			TMD5Context ctx = new TMD5Context();
			InitializeMD5(ref ctx);
			HashMD5(ref ctx, Buffer, StartIndex, Size);
			return FinalizeMD5(ref ctx);
		}

		public static TMessageDigest128 HashMD5(byte[] Buffer, uint Size) { return HashMD5(Buffer, 0, Size); }

		public static TMessageDigest128 HashMD5(byte[] Buffer) { return HashMD5(Buffer, 0, (uint)(Buffer == null ? 0 : Buffer.Length)); }
	}
}
