// Stands in for the library's inflate unit (SBZUncompressUnit), not shipped: the zlib stream calls hand the work on to .NET's zlib.
using System;
using System.IO;
using System.IO.Compression;
using SBZCommonUnit;

namespace SBZUncompressUnit
{
	public partial class __Global
	{
		/// <summary>
		/// The decompressor state kept in TZStreamRec.internal: .NET's inflater, reading the caller's
		/// input one byte at a time, so that what it has not taken stays in avail_in as in zlib.
		/// </summary>
		private class InflateState : Stream
		{
			internal TZStreamRec Strm;
			internal Stream Inflater;
			internal int WindowBits;
			internal int Reads;
			internal bool Finished;

			public override int Read(byte[] buffer, int offset, int count)
			{
				Reads++;
				if (count <= 0 || Strm.avail_in <= 0)
					return 0;
				buffer[offset] = Strm.next_in[Strm.next_in_index];
				Strm.next_in_index++;
				Strm.avail_in--;
				Strm.total_in++;
				return 1;
			}
			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}

		public static int inflateInit_(ref TZStreamRec strm, byte[] version)
		{
			return inflateInit2_(ref strm, 15, version);
		}

		/// <summary>
		/// Negative windowBits read raw deflate, positive ones the zlib wrapper (this library passes 16
		/// for a zlib stream).
		/// </summary>
		public static int inflateInit2_(ref TZStreamRec strm, int windowBits, byte[] version)
		{
			if (strm == null)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			InflateState s = new InflateState();
			s.WindowBits = windowBits;
			strm.@internal = s;
			return inflateReset(ref strm);
		}

		public static int inflateReset(ref TZStreamRec strm)
		{
			InflateState s = strm == null ? null : strm.@internal as InflateState;
			if (s == null)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			s.Strm = strm;
			s.Finished = false;
			s.Inflater = s.WindowBits < 0 ? (Stream)new DeflateStream(s, CompressionMode.Decompress, true) : new ZLibStream(s, CompressionMode.Decompress, true);
			strm.total_in = 0;
			strm.total_out = 0;
			strm.msg = null;
			return SBZCommonUnit.__Global.Z_OK;
		}

		/// <summary>
		/// Fills avail_out from the input given; Z_STREAM_END once the stream's end was read, Z_OK on
		/// progress, Z_BUF_ERROR when no progress was possible, Z_DATA_ERROR on bad data.
		/// </summary>
		public static int inflate(ref TZStreamRec strm, int flush)
		{
			InflateState s = strm == null ? null : strm.@internal as InflateState;
			if (s == null || strm.next_out == null && strm.avail_out != 0)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			if (strm.deflate64)
			{
				strm.msg = "deflate64 is not supported";
				return SBZCommonUnit.__Global.Z_DATA_ERROR;
			}
			if (s.Finished)
				return SBZCommonUnit.__Global.Z_STREAM_END;
			s.Strm = strm;
			int inBefore = strm.avail_in, outBefore = strm.avail_out;
			try
			{
				while (strm.avail_out > 0)
				{
					s.Reads = 0;
					int n = s.Inflater.Read(strm.next_out, (int)strm.next_out_index, strm.avail_out);
					if (n > 0)
					{
						strm.next_out_index += (uint)n;
						strm.avail_out -= n;
						strm.total_out += n;
						continue;
					}
					// The inflater asks for no more input once its stream has ended; when it ran out of
					// input exactly there, one more read tells the two apart.
					if (s.Reads > 0 && strm.avail_in == 0)
					{
						s.Reads = 0;
						s.Finished = s.Inflater.Read(new byte[1], 0, 1) == 0 && s.Reads == 0;
					}
					else
						s.Finished = true;
					break;
				}
			}
			catch (InvalidDataException e)
			{
				strm.msg = e.Message;
				return SBZCommonUnit.__Global.Z_DATA_ERROR;
			}
			if (s.Finished)
				return SBZCommonUnit.__Global.Z_STREAM_END;
			return (strm.avail_in != inBefore || strm.avail_out != outBefore) ? SBZCommonUnit.__Global.Z_OK : SBZCommonUnit.__Global.Z_BUF_ERROR;
		}

		public static int inflateEnd(ref TZStreamRec strm)
		{
			InflateState s = strm == null ? null : strm.@internal as InflateState;
			if (s == null)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			s.Inflater.Dispose();
			strm.@internal = null;
			return SBZCommonUnit.__Global.Z_OK;
		}
	}
}
