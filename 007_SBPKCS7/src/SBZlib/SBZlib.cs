/*
 * Wraps the deflate and inflate routines of SBZCompressUnit and SBZUncompressUnit in
 * buffer-oriented calls that share one TZStreamRec held in a TZlibContext. A caller first runs an
 * Initialize method, then calls Compress, CompressEx, Decompress or DecompressEx once per input
 * block, and ends with FinalizeCompressionEx or FinalizeDecompressionEx. Each data call points the
 * stream's input at the whole block and drains output through a fixed scratch array. That output
 * is copied into the caller's buffer or handed to a callback. Failing status codes from deflate or
 * inflate surface as exceptions carrying the code.
 */
using System;
using System.Runtime.InteropServices;
using SBZCommonUnit;
using SBPlatform;

namespace SBZlib
{
	using TConfigurationTable = SBZCompressUnit.config_s[];

	using TCLongArray = SBUtils.TCLongArray;

	using TCIntArray = SBUtils.TCIntArray;

	using TIntegerSet = SBUtils.TIntegerSet;


	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{

		//
		// Compression API back compatibility
		//
		public static void InitializeCompression(ref TZlibContext Context, int CompressionLevel)
		{
			// An existing stream record is reused; only a missing one is created.
			if (Context.strm == null) Context.strm = new SBZCommonUnit.TZStreamRec();

			// Levels outside 1..9 fall back to 6, so both 0 and 12 become 6.
			if (CompressionLevel < 1 || CompressionLevel > 9) CompressionLevel = 6;

			SBZCompressUnit.__Global.deflateInit_(ref Context.strm, CompressionLevel, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		public static void InitializeDecompression(ref TZlibContext Context)
		{
			if (Context.strm == null) Context.strm = new SBZCommonUnit.TZStreamRec();

			// Offsets are cleared before inflateInit_ so a reused stream record carries no
			// positions from earlier use.
			Context.strm.next_in_index = 0;
			Context.strm.next_out_index = 0;
			Context.strm.deflate64 = false;

			SBZUncompressUnit.__Global.inflateInit_(ref Context.strm, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		public static void InitializeDecompression64(ref TZlibContext Context)
		{
			// InitializeDecompression clears deflate64, so the flag is set afterwards and
			// inflateReset then runs with it in place.
			InitializeDecompression(ref Context);
			Context.strm.deflate64 = true;

			SBZUncompressUnit.__Global.inflateReset(ref Context.strm);
		}

		//
		// Extended API
		//

		public static void InitializeCompressionEx(ref TZlibContext Context, [Optional, DefaultParameterValue(9)] int Level)
		{
			if (Context.strm == null) Context.strm = new SBZCommonUnit.TZStreamRec();

			// Arguments follow zlib's deflateInit2 order: level, method 8, window bits, memory
			// level 8, strategy 0. In zlib a negative window-bits value selects raw deflate with
			// no header or checksum, here with a 12-bit window.
			SBZCompressUnit.__Global.deflateInit2_(ref Context.strm, Level, 8, -12, 8, 0, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		//
		// This is the same as InitializeCompressionEx but takes WindowBits as
		// a standard non-negative parameter instead of ZLib's negative
		// convention.
		//
		public static void InitializeCompressionEx(ref TZlibContext Context, int Level, int WindowBits)
		{
			if (Context.strm == null) Context.strm = new SBZCommonUnit.TZStreamRec();

			// WindowBits is negated, so 15 becomes -15: raw deflate with a 15-bit window.
			SBZCompressUnit.__Global.deflateInit2_(ref Context.strm, Level, 8, -WindowBits, 8, 0, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		public static void InitializeDecompressionEx(ref TZlibContext Context, [Optional, DefaultParameterValue(false)] bool UseZLib)
		{
			if (Context.strm == null) Context.strm = new SBZCommonUnit.TZStreamRec();

			Context.strm.next_in_index = 0;
			Context.strm.next_out_index = 0;
			Context.strm.deflate64 = false;

			// UseZLib only picks the sign of the window-bits value; by zlib's convention the
			// negative form reads a headerless stream.
			if (UseZLib) SBZUncompressUnit.__Global.inflateInit2_(ref Context.strm, 16, SBZCommonUnit.__Global.ZLIB_VERSION); else SBZUncompressUnit.__Global.inflateInit2_(ref Context.strm, -16, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		public static void InitializeDecompressionEx64(ref TZlibContext Context, [Optional, DefaultParameterValue(false)] bool UseZLib)
		{
			InitializeDecompressionEx(ref Context, UseZLib);
			Context.strm.deflate64 = true;

			SBZUncompressUnit.__Global.inflateReset(ref Context.strm);
		}

		public static void FinalizeCompressionEx(ref TZlibContext Context, ref byte[] OutBuffer, ref uint OutSize)
		{
			int Status = 0;
			int Total = 0;
			// Output from Z_FINISH is drained 4 KB at a time into OutBuffer from index 0, so
			// OutBuffer must already have room; its length is not checked.
			byte[] tmp = new byte[4 * 1024];

			if (Context.strm.@internal == null) Context.strm.@internal = new SBZCompressUnit.internal_state_s();

			// No new input is given, so deflate only emits what it already holds.
			Context.strm.next_in_index = 0;
			Context.strm.next_in = null;
			Context.strm.avail_in = default(int);
			do
			{
				Context.strm.next_out = tmp;
				Context.strm.next_out_index = 0;
				Context.strm.avail_out = (tmp != null ? (int)((byte[])(tmp)).Length : 0);
				Status = SBZCompressUnit.__Global.deflate(ref Context.strm, SBZCommonUnit.__Global.Z_FINISH);
				// Only Z_STREAM_END is accepted here; every other status throws.
				if (Status == SBZCommonUnit.__Global.Z_STREAM_END)
					SBUtils.__Global.Move(tmp, 0, OutBuffer, Total, (int)(tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out);
				else
					throw new Exception(string.Format("Compression failed, deflate returned {0}", Status.ToString()));
				// The loop repeats while a call fills tmp completely, since a full buffer may mean
				// more output is pending; a partial fill ends it.
				Total += (tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out;
			} while (!(Context.strm.avail_out != 0));

			OutSize = (uint)Total;
			SBZCompressUnit.__Global.deflateEnd(ref Context.strm);
		}

		public static void FinalizeDecompressionEx(ref TZlibContext Context)
		{
			SBZUncompressUnit.__Global.inflateEnd(ref Context.strm);
		}

		/// <summary>
		/// Feeds the whole block to deflate with Z_PARTIAL_FLUSH and appends the output to
		/// OutBuffer from index 0. OutSize is only written, never read as a capacity.
		/// </summary>
		public static void Compress(ref TZlibContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
		{
			int Status = 0;
			int Total = 0;
			byte[] tmp = new byte[65536];

			if (Context.strm.@internal == null) Context.strm.@internal = new SBZCompressUnit.internal_state_s();

			Context.strm.next_in_index = 0;
			Context.strm.next_in = InBuffer;
			Context.strm.avail_in = (int)InSize;

			do
			{
				Context.strm.next_out = tmp;
				Context.strm.next_out_index = 0;
				Context.strm.avail_out = (tmp != null ? (int)((byte[])(tmp)).Length : 0);
				Status = SBZCompressUnit.__Global.deflate(ref Context.strm, SBZCommonUnit.__Global.Z_PARTIAL_FLUSH);
				if (Status == SBZCommonUnit.__Global.Z_OK)
					SBUtils.__Global.Move(tmp, 0, OutBuffer, Total, (int)(tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out);
				else
					throw new Exception(string.Format("Compression failed, deflate returned {0}", Status.ToString()));
				// Example: 150000 output bytes arrive as 65536, 65536 and 18928; the third call
				// leaves avail_out nonzero, ending the loop with Total 150000.
				Total += (tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out;
			} while (!(Context.strm.avail_out != 0));

			OutSize = (uint)Total;
		}

		/// <summary>
		/// OutSize is read as OutBuffer's capacity, then overwritten with the number of bytes
		/// produced.
		/// </summary>
		public static void Decompress(ref TZlibContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
		{
			int Status = 0;
			int Total = 0;
			byte[] tmp = new byte[65536];

			if (Context.strm.@internal == null) Context.strm.@internal = new SBZCompressUnit.internal_state_s();

			Context.strm.next_in = InBuffer;
			Context.strm.avail_in = (int)InSize;
			Context.strm.next_in_index = 0;

			// Runs only while input remains, so with InSize 0 nothing is inflated and OutSize
			// becomes 0.
			while (Context.strm.avail_in != 0)
			{
				Context.strm.next_out = tmp;
				Context.strm.next_out_index = 0;
				Context.strm.avail_out = (tmp != null ? (int)((byte[])(tmp)).Length : 0);

				// Z_OK and Z_STREAM_END deliver output. Z_BUF_ERROR, which zlib returns when no
				// progress is possible, ends the loop quietly, and other codes throw.
				Status = SBZUncompressUnit.__Global.inflate(ref Context.strm, SBZCommonUnit.__Global.Z_PARTIAL_FLUSH);
				if (
					Status == SBZCommonUnit.__Global.Z_OK
					||
					Status == SBZCommonUnit.__Global.Z_STREAM_END
				)
				{
					int Remain = (tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out;
					// Capacity is checked before copying, so an overflow throws without writing
					// past the caller's limit.
					if (Total + Remain > (int)OutSize)
						throw new Exception("Output buffer too small");

					SBUtils.__Global.Move(tmp, 0, OutBuffer, Total, Remain);
					Total += Remain;

					// End of stream stops the loop even if input bytes remain after it.
					if (Status == SBZCommonUnit.__Global.Z_STREAM_END)
						break;
				}
				else if (Status == SBZCommonUnit.__Global.Z_BUF_ERROR)
					break;
				else
					throw new Exception(string.Format("Decompression failed, inflate returned {0}", Status.ToString()));
			}

			OutSize = (uint)Total;
		}

		/// <summary>
		/// Same steps as Compress: a partial flush per block, output appended to OutBuffer with no
		/// length check, and OutSize set to the bytes produced.
		/// </summary>
		public static void CompressEx(ref TZlibContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
		{
			int Status = 0;
			int Total = 0;
			byte[] tmp = new byte[65536];

			if (Context.strm.@internal == null) Context.strm.@internal = new SBZCompressUnit.internal_state_s();

			Context.strm.next_in_index = 0;
			Context.strm.next_in = InBuffer;
			Context.strm.avail_in = (int)InSize;

			do
			{
				Context.strm.next_out = tmp;
				Context.strm.next_out_index = 0;
				Context.strm.avail_out = (tmp != null ? (int)((byte[])(tmp)).Length : 0);
				Status = SBZCompressUnit.__Global.deflate(ref Context.strm, SBZCommonUnit.__Global.Z_PARTIAL_FLUSH);
				if (Status == SBZCommonUnit.__Global.Z_OK)
					SBUtils.__Global.Move(tmp, 0, OutBuffer, Total, (int)(tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out);
				else
					throw new Exception(string.Format("Compression failed, deflate returned {0}", Status.ToString()));
				Total += (tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out;
			} while (!(Context.strm.avail_out != 0));

			OutSize = (uint)Total;
		}

		//
		// Passes each decompressed chunk to the caller through OutputFunc.
		//
		public static void DecompressEx(ref TZlibContext Context, byte[] InBuffer, uint InSize, TSBZLibOutputFunc OutputFunc, object Param)
		{
			// Output is handed over in chunks of up to 70000 bytes, and tmp is reused on each
			// pass, so OutputFunc must copy any data it keeps before returning.
			byte[] tmp = new byte[70000];
			int Status = 0;

			if (Context.strm.@internal == null) Context.strm.@internal = new SBZCompressUnit.internal_state_s();

			Context.strm.next_in = InBuffer;
			Context.strm.avail_in = (int)InSize;
			Context.strm.next_in_index = 0;

			// avail_out of 0 means the last call filled tmp and inflate may still hold output, so
			// looping continues even after all input is consumed.
			while (Context.strm.avail_in != 0 || Context.strm.avail_out == 0)
			{
				Context.strm.next_out = tmp;
				Context.strm.next_out_index = 0;
				Context.strm.avail_out = (tmp != null ? (int)((byte[])(tmp)).Length : 0);

				Status = SBZUncompressUnit.__Global.inflate(ref Context.strm, SBZCommonUnit.__Global.Z_FULL_FLUSH);

				if (
					Status == SBZCommonUnit.__Global.Z_OK
					||
					Status == SBZCommonUnit.__Global.Z_STREAM_END
				)
				{
					// The count is tmp's length minus the space left, so 70000 - 2500 gives 67500
					// bytes.
					OutputFunc((tmp), (tmp != null ? (int)((byte[])(tmp)).Length : 0) - Context.strm.avail_out, Param);
					if (Status == SBZCommonUnit.__Global.Z_STREAM_END)
						break;
				}
				else if (Status == SBZCommonUnit.__Global.Z_BUF_ERROR)
				{
					// inflate could make no progress; the method returns and leaves the stream
					// state for a later call.
					break;
				}
				else
					throw new Exception(string.Format("Decompression failed, inflate returned {0}", Status.ToString()));
			}
		}
	}

	/// <summary>
	/// Because this is a struct, every method takes it by ref so that a stream record created
	/// inside an Initialize method reaches the caller's variable.
	/// </summary>
	public struct TZlibContext
	{
		public SBZCommonUnit.TZStreamRec strm;
	}
}
