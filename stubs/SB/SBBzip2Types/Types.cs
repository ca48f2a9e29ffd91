// Stands in for the library's SBBzip2Types unit (not shipped): bzip2's stream record and its compressor and decompressor
// states, with the fields the bzip2 port (SBBzlib) and the block coder (SBBzip2Common) use.
using SBBzip2Utils;

namespace SBBzip2Types
{
	public class bz_stream
	{
		public TSBByteArrayPointer next_in;
		public int avail_in;
		public int total_in_lo32, total_in_hi32;
		public TSBByteArrayPointer next_out;
		public int avail_out;
		public int total_out_lo32, total_out_hi32;
		public EState state_e;
		public DState state_d;
	}

	public class EState
	{
		public bz_stream strm;
		public int mode, state;
		public uint avail_in_expect;
		public TSBUInt32Array arr1, arr2, ftab;
		public TSBByteonUInt32Array block, zbits;
		public TSBUInt16onUInt32Array mtfv;
		public TSBUInt32ArrayPointer ptr;
		public int nblock, nblockMAX, numZ, state_out_pos;
		public int state_in_ch, state_in_len;
		public bool[] inUse = new bool[256];
		public uint blockCRC, combinedCRC;
		public int verbosity, blockNo, blockSize100k, workFactor;
		public TSBByteArray[] len = new TSBByteArray[7];
		public TSBInt32Array[] code = new TSBInt32Array[7];
		public TSBInt32Array[] rfreq = new TSBInt32Array[7];
		/// <summary>The bits not yet making a whole output byte.</summary>
		public uint bsBuff;
		public int bsLive;
	}

	public class DState
	{
		public bz_stream strm;
		public int state;
		public byte state_out_ch;
		public int state_out_len;
		public bool blockRandomised;
		public int rNToGo, rTPos;
		public uint bsBuff;
		public int bsLive;
		public int blockSize100k;
		public bool smallDecompress;
		public int currBlockNo, verbosity;
		public uint tPos;
		public int k0;
		public int[] cftab = new int[257];
		public int nblock_used, save_nblock;
		public TSBUInt32Array tt;
		public TSBUInt16onUInt32Array ll16;
		public TSBByteArray ll4;
		public uint storedBlockCRC, storedCombinedCRC, calculatedBlockCRC, calculatedCombinedCRC;
		public TSBByteArray[] len = new TSBByteArray[7];
		public TSBInt32Array[] limit = new TSBInt32Array[7];
		public TSBInt32Array[] @base = new TSBInt32Array[7];
		public TSBInt32Array[] perm = new TSBInt32Array[7];
		/// <summary>The compressed bytes taken so far, and the bit position the next block starts at.</summary>
		public System.IO.MemoryStream Input = new System.IO.MemoryStream();
		public long BitPos;
	}
}
