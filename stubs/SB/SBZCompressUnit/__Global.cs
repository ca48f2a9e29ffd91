// Stands in for the library's deflate unit (SBZCompressUnit), not shipped: the zlib stream calls hand the work on to .NET's zlib.
using System;
using System.IO;
using System.IO.Compression;
using SBZCommonUnit;

namespace SBZCompressUnit
{
	/// <summary>
	/// The compressor state kept in TZStreamRec.internal: .NET's deflater writing into Output, and the
	/// bytes it made that the caller's buffer could not take yet.
	/// </summary>
	public class internal_state_s
	{
		internal MemoryStream Output;
		internal Stream Deflater;
		internal byte[] Pending = new byte[0];
		internal int PendingPos;
		internal bool Written, Finished;
		internal int WindowBits, Level;
	}

	public partial class __Global
	{
		public static int deflateInit_(ref TZStreamRec strm, int level, byte[] version)
		{
			return deflateInit2_(ref strm, level, SBZCommonUnit.__Global.Z_DEFLATED, 15, 8, 0, version);
		}

		/// <summary>
		/// Negative windowBits give raw deflate, positive ones the zlib wrapper; .NET always uses the 32 KB
		/// window, which any inflater reads.
		/// </summary>
		public static int deflateInit2_(ref TZStreamRec strm, int level, int method, int windowBits, int memLevel, int strategy, byte[] version)
		{
			if (strm == null || method != SBZCommonUnit.__Global.Z_DEFLATED || level < -1 || level > 9 || strategy < 0 || strategy > SBZCommonUnit.__Global.Z_FIXED)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			internal_state_s s = new internal_state_s();
			s.Level = level < 0 ? 6 : level;
			s.WindowBits = windowBits;
			s.Output = new MemoryStream();
			ZLibCompressionOptions opts = new ZLibCompressionOptions();
			// .NET's zlib codes every level 1 block with the fixed Huffman codes, which grows random data
			// by up to an eighth; level 2 stores such blocks, keeping zlib's bound of a few bytes a block.
			opts.CompressionLevel = s.Level == 1 ? 2 : s.Level;
			opts.CompressionStrategy = (ZLibCompressionStrategy)strategy;
			if (windowBits < 0)
				s.Deflater = new DeflateStream(s.Output, opts, true);
			else
				s.Deflater = new ZLibStream(s.Output, opts, true);
			strm.@internal = s;
			strm.total_in = 0;
			strm.total_out = 0;
			strm.msg = null;
			return SBZCommonUnit.__Global.Z_OK;
		}

		/// <summary>
		/// Takes all of avail_in, flushes as flush asks (Z_FINISH ends the stream) and gives out as much
		/// of the made bytes as avail_out holds; the rest waits for the next call, as in zlib.
		/// </summary>
		public static int deflate(ref TZStreamRec strm, int flush)
		{
			internal_state_s s = strm == null ? null : strm.@internal as internal_state_s;
			if (s == null || s.Output == null || strm.next_out == null && strm.avail_out != 0)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			bool progress = false;
			if (strm.avail_in > 0)
			{
				if (s.Finished)
					return SBZCommonUnit.__Global.Z_STREAM_ERROR;
				s.Deflater.Write(strm.next_in, (int)strm.next_in_index, strm.avail_in);
				strm.next_in_index += (uint)strm.avail_in;
				strm.total_in += strm.avail_in;
				strm.avail_in = 0;
				s.Written = true;
				progress = true;
			}
			if (flush == SBZCommonUnit.__Global.Z_FINISH && !s.Finished)
			{
				if (!s.Written)
					WriteEmptyStream(s);
				s.Deflater.Dispose();
				s.Finished = true;
				progress = true;
			}
			else if (flush != SBZCommonUnit.__Global.Z_NO_FLUSH && !s.Finished)
				s.Deflater.Flush();
			if (s.Output.Length > 0)
			{
				byte[] made = s.Output.ToArray();
				s.Output.SetLength(0);
				byte[] rest = new byte[s.Pending.Length - s.PendingPos + made.Length];
				Array.Copy(s.Pending, s.PendingPos, rest, 0, s.Pending.Length - s.PendingPos);
				Array.Copy(made, 0, rest, s.Pending.Length - s.PendingPos, made.Length);
				s.Pending = rest;
				s.PendingPos = 0;
			}
			int n = Math.Min(strm.avail_out, s.Pending.Length - s.PendingPos);
			if (n > 0)
			{
				Array.Copy(s.Pending, s.PendingPos, strm.next_out, (int)strm.next_out_index, n);
				s.PendingPos += n;
				strm.next_out_index += (uint)n;
				strm.avail_out -= n;
				strm.total_out += n;
				progress = true;
			}
			if (s.Finished && s.PendingPos == s.Pending.Length)
				return SBZCommonUnit.__Global.Z_STREAM_END;
			return progress ? SBZCommonUnit.__Global.Z_OK : SBZCommonUnit.__Global.Z_BUF_ERROR;
		}

		public static int deflateEnd(ref TZStreamRec strm)
		{
			internal_state_s s = strm == null ? null : strm.@internal as internal_state_s;
			if (s == null)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			if (!s.Finished)
				s.Deflater.Dispose();
			strm.@internal = null;
			return SBZCommonUnit.__Global.Z_OK;
		}

		/// <summary>
		/// .NET writes nothing for a stream that got no bytes, where zlib writes an empty stream: the zlib
		/// header (if any), one empty fixed block, and the check value of no data.
		/// </summary>
		private static void WriteEmptyStream(internal_state_s s)
		{
			byte[] body;
			if (s.WindowBits < 0)
				body = new byte[] { 0x03, 0x00 };
			else
				body = new byte[] { 0x78, (byte)(s.Level < 2 ? 0x01 : s.Level < 6 ? 0x5E : s.Level == 6 ? 0x9C : 0xDA), 0x03, 0x00, 0, 0, 0, 1 };
			s.Output.Write(body, 0, body.Length);
		}
	}
}
