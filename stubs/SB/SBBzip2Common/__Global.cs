// Stands in for the block coder of the library's bzip2 port (SBBzip2Common, not shipped): each block's Burrows-Wheeler,
// move-to-front and Huffman stages are handed on to SharpZipLib, whose block bits are spliced into (or cut out of) the
// bzip2 stream that SBBzlib drives.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;
using SBBzip2Types;

namespace SBBzip2Common
{
	public class __Global
	{
		private const ulong BlockMagic = 0x314159265359, EndMagic = 0x177245385090;

		private static ulong Bits(byte[] Buffer, long BitPos, int Count)
		{
			ulong v = 0;
			for (int i = 0; i < Count; i++, BitPos++)
				v = (v << 1) | (uint)((Buffer[BitPos >> 3] >> (7 - (int)(BitPos & 7))) & 1);
			return v;
		}

		/// <summary>The first bit position from From where a block or end-of-stream magic starts, or -1.</summary>
		private static long FindMagic(byte[] Buffer, long From, long BitLength)
		{
			ulong window = 0;
			for (long p = From; p < BitLength; p++)
			{
				window = ((window << 1) | (uint)((Buffer[p >> 3] >> (7 - (int)(p & 7))) & 1)) & 0xFFFFFFFFFFFF;
				if (p - From >= 47 && (window == BlockMagic || window == EndMagic))
					return p - 47;
			}
			return -1;
		}

		private class BitWriter
		{
			internal MemoryStream Out = new MemoryStream();
			internal uint Buff;
			internal int Live;
			internal void Write(int Count, ulong Value)
			{
				for (int i = Count - 1; i >= 0; i--)
				{
					Buff = (Buff << 1) | (uint)((Value >> i) & 1);
					if (++Live == 8)
					{
						Out.WriteByte((byte)Buff);
						Buff = 0;
						Live = 0;
					}
				}
			}
			internal void CopyBits(byte[] Buffer, long From, long To)
			{
				for (long p = From; p < To; p++)
					Write(1, (uint)((Buffer[p >> 3] >> (7 - (int)(p & 7))) & 1));
			}
			internal byte[] Finish()
			{
				if (Live > 0)
					Write(8 - Live, 0);
				return Out.ToArray();
			}
		}

		private static void bsW(EState s, int Count, ulong Value)
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				s.bsBuff = (s.bsBuff << 1) | (uint)((Value >> i) & 1);
				if (++s.bsLive == 8)
				{
					s.zbits.SetData((byte)s.bsBuff, s.numZ++);
					s.bsBuff = 0;
					s.bsLive = 0;
				}
			}
		}

		private static uint Rotate(uint Crc, int Times)
		{
			for (int i = 0; i < Times; i++)
				Crc = (Crc << 1) | (Crc >> 31);
			return Crc;
		}

		/// <summary>
		/// Writes the block held in s.block (s.nblock bytes, run-length coded as bzip2's first stage) to s.zbits,
		/// after the stream header for the first block and followed by the end-of-stream mark for the last.
		/// </summary>
		public static void BZ2_compressBlock(EState s, bool is_last_block)
		{
			// s.zbits lies over s.block, so the block is read before anything is written.
			MemoryStream raw = new MemoryStream();
			if (s.nblock > 0)
			{
				int run = 0, prev = -1;
				for (int i = 0; i < s.nblock; i++)
				{
					byte b = s.block.GetData(i);
					if (run == 4)
					{
						for (int k = 0; k < b; k++)
							raw.WriteByte((byte)prev);
						run = 0;
						prev = -1;
						continue;
					}
					raw.WriteByte(b);
					run = b == prev ? run + 1 : 1;
					prev = b;
				}
			}
			if (s.blockNo > 1)
				s.numZ = 0;
			if (s.blockNo == 1)
			{
				s.bsBuff = 0;
				s.bsLive = 0;
				s.combinedCRC = 0;
				bsW(s, 32, 0x425A6830 + (uint)s.blockSize100k);
			}
			if (s.nblock > 0)
			{
				MemoryStream packed = new MemoryStream();
				using (BZip2OutputStream bz = new BZip2OutputStream(packed, 9))
				{
					bz.IsStreamOwner = false;
					raw.Position = 0;
					raw.CopyTo(bz);
				}
				byte[] p = packed.ToArray();
				long total = (long)p.Length * 8, end = -1;
				for (int pad = 0; pad < 8 && end < 0; pad++)
					if (Bits(p, total - pad - 80, 48) == EndMagic && Bits(p, total - pad, pad) == 0)
						end = total - pad - 80;
				if (end < 0)
					throw new InvalidDataException("bzip2 block not found");
				int blocks = 0;
				for (long m = FindMagic(p, 32, end + 48); m >= 0 && m < end; m = FindMagic(p, m + 48, end + 48))
					blocks++;
				s.combinedCRC = Rotate(s.combinedCRC, blocks) ^ (uint)Bits(p, end + 48, 32);
				for (long i = 32; i < end; i++)
					bsW(s, 1, (uint)((p[i >> 3] >> (7 - (int)(i & 7))) & 1));
			}
			if (is_last_block)
			{
				bsW(s, 48, EndMagic);
				bsW(s, 32, s.combinedCRC);
				if (s.bsLive > 0)
					bsW(s, 8 - s.bsLive, 0);
			}
		}

		/// <summary>
		/// Takes the input given and, once a whole block is in, decodes it and leaves its first-stage bytes for
		/// SBBzlib's output stage (state 2). Returns 0 when more input is needed, 4 at the end of the stream, a
		/// negative bzip2 error on bad data.
		/// </summary>
		public static int BZ2_decompress(DState s)
		{
			bz_stream strm = s.strm;
			while (strm.avail_in > 0)
			{
				s.Input.WriteByte(strm.next_in.GetAtPtr());
				strm.next_in.IncOffset(1);
				strm.avail_in--;
				if (++strm.total_in_lo32 == 0)
					strm.total_in_hi32++;
			}
			byte[] buf = s.Input.GetBuffer();
			long bits = s.Input.Length * 8;
			if (s.state == 10)
			{
				if (bits < 32)
					return 0;
				ulong head = Bits(buf, 0, 32);
				if ((head >> 8) != 0x425A68 || (head & 0xFF) < '1' || (head & 0xFF) > '9')
					return -5;
				s.blockSize100k = (int)(head & 0xFF) - '0';
				s.BitPos = 32;
				s.state = 11;
			}
			if (s.BitPos + 48 > bits)
				return 0;
			ulong magic = Bits(buf, s.BitPos, 48);
			if (magic == EndMagic)
			{
				if (s.BitPos + 80 > bits)
					return 0;
				s.storedCombinedCRC = (uint)Bits(buf, s.BitPos + 48, 32);
				s.state = 1;
				return 4;
			}
			if (magic != BlockMagic)
				return -4;
			long next = FindMagic(buf, s.BitPos + 48, bits);
			if (next < 0)
				return 0;
			s.storedBlockCRC = (uint)Bits(buf, s.BitPos + 48, 32);
			BitWriter w = new BitWriter();
			w.Write(32, 0x425A6839);
			w.CopyBits(buf, s.BitPos, next);
			w.Write(48, EndMagic);
			w.Write(32, s.storedBlockCRC);
			MemoryStream raw = new MemoryStream();
			try
			{
				using (BZip2InputStream bz = new BZip2InputStream(new MemoryStream(w.Finish())))
					bz.CopyTo(raw);
			}
			catch (Exception)
			{
				return -4;
			}
			s.BitPos = next;
			s.currBlockNo++;
			// The block's bytes run-length coded again (bzip2's first stage), chained through tt in order, as
			// SBBzlib's output stage reads them: each entry holds the next position and the byte.
			byte[] r = raw.ToArray();
			MemoryStream rle = new MemoryStream();
			for (int i = 0; i < r.Length; )
			{
				int n = 1;
				while (i + n < r.Length && r[i + n] == r[i] && n < 255)
					n++;
				for (int k = 0; k < Math.Min(n, 4); k++)
					rle.WriteByte(r[i]);
				if (n >= 4)
					rle.WriteByte((byte)(n - 4));
				i += n;
			}
			byte[] e = rle.ToArray();
			if (e.Length == 0)
				return -4;
			s.tt = new SBBzip2Utils.TSBUInt32Array(e.Length);
			for (int i = 0; i < e.Length; i++)
				s.tt.SetData((uint)((((i + 1) % e.Length) << 8) | e[i]), i);
			s.save_nblock = e.Length;
			s.k0 = e[0];
			s.tPos = (uint)(1 % e.Length);
			s.nblock_used = 1;
			s.state_out_len = 0;
			s.state_out_ch = 0;
			s.calculatedBlockCRC = 0xFFFFFFFF;
			s.blockRandomised = false;
			// The small (low memory) output stage reads other tables than tt; with tt built here the fast one runs.
			s.smallDecompress = false;
			s.state = 2;
			return 0;
		}
	}
}
