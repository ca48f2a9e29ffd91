/*
 * Implements the stream-level driver of a bzip2-style block compressor and decompressor: setup and
 * teardown, the run/flush/finish control loop, one-shot buffer helpers, the run-length coding of
 * input bytes and the reverse step that turns a decoded block back into output bytes. On
 * compression, BZ2_bzCompress drives handle_compress, which alternates between feeding input
 * through ADD_CHAR_TO_BLOCK into the block and copying compressed bytes from zbits to the caller,
 * calling BZ2_compressBlock when a block is full or a flush or finish is due. On decompression,
 * BZ2_bzDecompress alternates between BZ2_decompress for states 10 and up and the unRLE routines
 * for state 2, checking each block CRC and the combined CRC. The stream calls find their state
 * through the bz_stream and reject it unless its strm field points back to that stream. Negative
 * results are error codes whose magnitude indexes bzerrorstrings.
 */
using System;
using System.Runtime.InteropServices;

namespace SBBzlib {
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class __Global {

internal static void AssertH( Boolean Condition, int Err_Code ) {
          if( !Condition ) {
  }
}

internal static void AssertD( Boolean Condition, string Err_Text ) {
          if( !Condition ) {
  }
}

/// <summary>
/// Binary search for the largest index nb with cftab[nb] &lt;= indx, assuming the table is
/// non-decreasing and cftab[0] &lt;= indx; nb is a known lower bound, na an exclusive upper bound,
/// and the loop stops when they are adjacent. Index 256 is never read, since mid is at most 255.
/// Example: if cftab holds 0 up to index 97 and 3 from index 98 on, indx 0, 1 or 2 gives 97.
/// </summary>
internal static int BZ2_indexIntoF( int indx, ref int[] cftab ) {
      int nb = 0;
      int na = 256;
      do {
        int mid = (nb + na) >> 1;
        if ((indx >= cftab[mid]))
          nb = mid;
        else
          na = mid;
      }
      while (( na - nb != 1 ));
      return nb;
}

/// <summary>
/// Allocates an EState, links it to strm and returns 0, or -9, -2 or -3 on failure. blockSize100k
/// (1..9) sets the block capacity in units of 100000 bytes; workFactor must be 0..250, and 0 is
/// replaced by 30. BZ2_bzCompress can only run after this has linked the state.
/// </summary>
internal static int BZ2_bzCompressInit( SBBzip2Types.bz_stream strm, int blockSize100k, int verbosity, int workFactor ) {
          int n;
      SBBzip2Types.EState s;
      if (!bz_config_ok()) {
        return -9;
      }
      if (strm == null ||
          blockSize100k < 1 || blockSize100k > 9 ||
          workFactor < 0 || workFactor > 250) {
        return -2;
      }
      if (workFactor == 0) workFactor = 30;
      s = new SBBzip2Types.EState();
      if (s == null)
        return -3;
      s.strm = strm;
      s.arr1 = null;
      s.arr2 = null;
      s.ftab = null;
      s.zbits = null;
      // n is the block capacity in bytes, e.g. 900000 for blockSize100k 9.
      n = 100000 * blockSize100k;
      // arr2 gets 34 entries beyond n; both zbits here and block below are built over this same
      // arr2.
      s.arr2 = new SBBzip2Utils.TSBUInt32Array( n + 34);
      s.arr1 = new SBBzip2Utils.TSBUInt32Array( n );
      s.ftab = new SBBzip2Utils.TSBUInt32Array( 65537 );
      s.zbits = new SBBzip2Utils.TSBByteonUInt32Array(s.arr2, "s.arr2");
      if ((s.arr1 == null) || (s.arr2 == null) || (s.ftab == null) || (s.zbits == null) ) {
        return -3;
      }
{ int _i = 0 /* [0] */, _t = 6;
  // This if/do-while pattern is an inclusive loop from _i to _t that is skipped when _i exceeds
  // _t; here it walks table indices 0 through 6.
  if (_i <= _t) do {
    s.len[_i] = null;
    s.code[_i] = null;
    s.rfreq[_i] = null;
  } while (++(_i) != _t+1); }
{ int _i = 0 /* [0] */, _t = 6;
  if (_i <= _t) do {
    // Each of the seven tables holds 258 entries; if any fails to allocate the call returns -3
    // before strm is linked to s.
    s.len[_i] = new SBBzip2Utils.TSBByteArray( 258);
    s.code[_i] = new SBBzip2Utils.TSBInt32Array( 258);
    s.rfreq[_i] = new SBBzip2Utils.TSBInt32Array( 258);
    if ((s.len[_i] == null) || (s.code[_i] == null) || (s.rfreq[_i] == null) ) {
      return -3;
    }
  } while (++(_i) != _t+1); }
      s.blockNo = 0;
      // State 2 means the block is accepting input and mode 2 means normal running;
      // handle_compress and BZ2_bzCompress branch on these values.
      s.state = 2;
      s.mode = 2;
      s.combinedCRC = 0;
      s.blockSize100k = blockSize100k;
      // The block counts as full 19 bytes short of capacity, e.g. 899981 for blockSize100k 9.
      // copy_input_until_stop checks this before adding a byte, and one add_pair_to_block call can
      // write up to five bytes, so the margin keeps writes below n.
      s.nblockMAX = 100000 * blockSize100k - 19;
      s.verbosity = verbosity;
      s.workFactor = workFactor;
      s.block = new SBBzip2Utils.TSBByteonUInt32Array(s.arr2, "s.arr2");
      s.mtfv = new SBBzip2Utils.TSBUInt16onUInt32Array(s.arr1, "s.arr1");
      s.ptr = new SBBzip2Utils.TSBUInt32ArrayPointer(s.arr1, "s.arr1");
      // Every later stream call checks that strm.state_e.strm points back to strm, which this link
      // and the assignment above establish.
      strm.state_e = s;
      strm.total_in_lo32 = 0;
      strm.total_in_hi32 = 0;
      strm.total_out_lo32 = 0;
      strm.total_out_hi32 = 0;
      // Starts with no pending run and an empty first block; prepare_new_block raises blockNo from
      // 0 to 1.
      init_RL(s);
      prepare_new_block(s);
      return 0;
}

/// <summary>
/// Drives compression with action 0 (run), 1 (flush) or 2 (finish), using s.mode as a state
/// machine: 2 running, 3 flushing, 4 finishing, 1 finished. A flush or finish records avail_in in
/// avail_in_expect; the caller must then repeat the same action with avail_in untouched until the
/// call returns 1 (flush done) or 4 (finish done) instead of 2 or 3. A changed action or avail_in
/// gives -1.
/// </summary>
internal static int BZ2_bzCompress( SBBzip2Types.bz_stream strm, int action ) {
          Boolean progress;
      SBBzip2Types.EState s;
      if (strm == null) return -2;
      s = strm.state_e;
      if (s == null) return -2;
      // A state created for another stream, or one already ended, gives -2.
      if (s.strm != strm) return -2;
      while (true) {
        switch (s.mode) {
          // While input, a pending run or unsent compressed bytes remain, the caller gets 2 and
          // must call again with more output space.
          case 3: 
                if (action != 1 || s.avail_in_expect != s.strm.avail_in) {
                  return -1;
                }
                handle_compress(strm);
                if (s.avail_in_expect > 0 || !isempty_RL(s) || s.state_out_pos < s.numZ ) {
                  return 2;
                }
                s.mode = 2;
                return 1;
            // Finishing: a call that moves no bytes returns -1; on completion mode becomes 1,
            // after which every call returns -1.
            case 4: 
                if (action != 2 || s.avail_in_expect != s.strm.avail_in) {
                  return -1;
                }
                progress = handle_compress(strm);
                if (!progress) {
                  return -1;
                }
                if (s.avail_in_expect > 0 || !isempty_RL(s) || s.state_out_pos < s.numZ ) {
                  return 3;
                }
                s.mode = 1;
                return 4;
            case 1: 
                return -1;
            case 2: 
                // Returns 1 if any byte moved in or out, otherwise -2.
                if (action == 0) {
                                progress = handle_compress(strm);
                                return SBBzip2Utils.__Global.IfThenInt( progress, 1, -2 );
                }
                if (action == 1) {
                  // copy_input_until_stop lowers avail_in and avail_in_expect together, so they
                  // stay equal unless the caller changes avail_in, which modes 3 and 4 reject.
                  s.avail_in_expect = (uint)strm.avail_in;
                  s.mode = 3;
                } else if (action == 2) {
                  s.avail_in_expect = (uint)strm.avail_in;
                  s.mode = 4;
                } else {
                  return -2;
                }
            // Breaking out of the switch loops back so the new flush or finish mode is processed
            // within this same call.
            break;
          default: return 0;
        }
      }
}

/// <summary>
/// Detaches the compression state after the same ownership check as BZ2_bzCompress; stream calls
/// then return -2 until it is initialised again.
/// </summary>
internal static int BZ2_bzCompressEnd( SBBzip2Types.bz_stream strm ) {
          SBBzip2Types.EState s;
      if (strm == null) return -2;
      s = strm.state_e;
      if (s == null) return -2;
      if (s.strm != strm) return -2;
      strm.state_e = null;
      return 0;
}

/// <summary>
/// Creates a DState linked to strm, resets totals and CRC, and allocates seven sets of 258-entry
/// decoding tables; verbosity must be 0..4. small selects the decoder that reads ll16, ll4 and
/// cftab instead of tt; those arrays are left null here.
/// </summary>
internal static int BZ2_bzDecompressInit( SBBzip2Types.bz_stream strm, int verbosity, Boolean small ) {
          SBBzip2Types.DState s;
      if (!bz_config_ok()) return -9;
      if (strm == null || verbosity < 0 || verbosity > 4) return -2;
      s = new SBBzip2Types.DState();
      if (s == null) {
        return -3;
      }
      s.strm = strm;
      strm.state_d = s;
      // State 10 lies in the range that BZ2_bzDecompress hands to BZ2_decompress.
      s.state = 10;
      s.bsLive = 0;
      s.bsBuff = 0;
      s.calculatedCombinedCRC = 0;
      strm.total_in_lo32 = 0;
      strm.total_in_hi32 = 0;
      strm.total_out_lo32 = 0;
      strm.total_out_hi32 = 0;
      s.smallDecompress = small;
      s.ll4 = null;
      s.ll16 = null;
      s.tt = null;
      s.currBlockNo = 0;
      s.verbosity = verbosity;
{ int _i = 0 /* [0] */, _t = 6;
  if (_i <= _t) do {
    s.len[_i] = null;
    s.limit[_i] = null;
    s.@base[_i] = null;
    s.perm[_i] = null;
  } while (++(_i) != _t+1); }
{ int _i = 0 /* [0] */, _t = 6;
  if (_i <= _t) do {
    s.len[_i] = new SBBzip2Utils.TSBByteArray( 258);
    s.limit[_i] = new SBBzip2Utils.TSBInt32Array( 258);
    s.@base[_i] = new SBBzip2Utils.TSBInt32Array( 258);
    s.perm[_i] = new SBBzip2Utils.TSBInt32Array( 258);
    if ((s.len[_i] == null) || (s.limit[_i] == null) || (s.@base[_i] == null) || (s.perm[_i] == null) ) {
      return -3;
    }
  } while (++(_i) != _t+1); }
      return 0;
}

/// <summary>
/// Advances decompression until output space runs out, the stream ends or the data proves corrupt.
/// State 2 emits the current block through the small or fast un-run-length routine; states 10 and
/// above go to BZ2_decompress, and the loop returns to output whenever that leaves state 2 set.
/// Returns 0 when output fills mid-block, 4 at stream end once the combined CRC matches, -4 on
/// corruption, -1 in state 1, or BZ2_decompress's result when it stops elsewhere.
/// </summary>
internal static int BZ2_bzDecompress( SBBzip2Types.bz_stream strm ) {
          Boolean isimpl;
      int ts;
      SBBzip2Types.DState s;
      if (strm == null) return -2;
      s = strm.state_d;
      if (s == null) return -2;
      if (s.strm != strm) return -2;
      while (true) {
        if (s.state == 1) {
          return -1;
        }
        if (s.state == 2) {
          if (s.smallDecompress) {
            isimpl = unRLE_obuf_to_output_SMALL(s);
          } else {
            isimpl = unRLE_obuf_to_output_FAST(s);
          }
          // True means a position or counter went outside the block, so the data is treated as
          // corrupt.
          if (isimpl) {
            return -4;
          }
          // The block is done when every entry is consumed (nblock_used is save_nblock + 1) and no
          // run is pending; otherwise output filled up and the caller must supply more space.
          if (s.nblock_used == s.save_nblock + 1 && s.state_out_len == 0) {
            s.calculatedBlockCRC = ~s.calculatedBlockCRC;
            if (s.calculatedBlockCRC != s.storedBlockCRC) {
              return -4;
            }
            // The combined CRC is rotated left one bit and XORed with the block CRC; e.g.
            // 0x80000001 rotates to 0x00000003 before the XOR.
            s.calculatedCombinedCRC = (s.calculatedCombinedCRC << 1) | (s.calculatedCombinedCRC >> 31);
            s.calculatedCombinedCRC = s.calculatedCombinedCRC ^ s.calculatedBlockCRC;
            // State 14 sends the loop back into BZ2_decompress to continue past this block.
            s.state = 14;
          } else {
            return 0;
          }
        }
        if (s.state >= 10) {
          ts = SBBzip2Common.__Global.BZ2_decompress(s);
          // 4 marks the end of the stream; the combined CRC of all blocks is checked only here.
          if (ts == 4) {
            if (s.calculatedCombinedCRC != s.storedCombinedCRC) {
              return -4;
            }
            return ts;
          }
          if (s.state != 2) {
            return ts;
          }
        }
      }
}

internal static int BZ2_bzDecompressEnd( SBBzip2Types.bz_stream strm ) {
          SBBzip2Types.DState s;
      if (strm == null) return -2;
      s = strm.state_d;
      if (s == null) return -2;
      if (s.strm != strm) return -2;
      strm.state_d = null;
      return 0;
}

/// <summary>
/// One-shot compression of sourceLen bytes into dest, whose capacity comes in destLen and is
/// replaced by the compressed size on success. A single finish call is made, so dest must hold the
/// whole result; a result of 3 means it did not and becomes -8. The stream is ended on every path
/// after a successful init.
/// </summary>
internal static int BZ2_bzBuffToBuffCompress( SBBzip2Utils.TSBByteArray dest, ref uint destLen, SBBzip2Utils.TSBByteArray source, uint sourceLen, int blockSize100k, int verbosity, int workFactor ) {
          SBBzip2Types.bz_stream strm;
      int ret;
      if (dest == null || source == null || blockSize100k < 1 || blockSize100k > 9 || verbosity < 0 || verbosity > 4 || workFactor < 0 || workFactor > 250) {
        return -2;
      }
      if (workFactor == 0) workFactor = 30;
      strm = new SBBzip2Types.bz_stream();
      ret = BZ2_bzCompressInit(strm, blockSize100k, verbosity, workFactor);
      if (ret != 0) {
        return ret;
      }
      strm.next_in = new SBBzip2Utils.TSBByteArrayPointer(source, "source");
      strm.next_out = new SBBzip2Utils.TSBByteArrayPointer(dest, "dest");
      strm.avail_in = (int)(sourceLen);
      strm.avail_out = (int)(destLen);
      ret = BZ2_bzCompress(strm, 2);
      if (ret == 3) {
        BZ2_bzCompressEnd(strm);
        return -8;
      } else {
        if (ret != 4) {
          BZ2_bzCompressEnd(strm);
          return ret;
        }
        // avail_out counts down as bytes are written, so capacity minus what is left is the output
        // size, e.g. 1000 - 312 = 688.
        destLen = destLen - (uint)(strm.avail_out);
        BZ2_bzCompressEnd(strm);
        return 0;
      }
}

/// <summary>
/// One-shot decompression with the same destLen convention as the compressor; small chooses the
/// low-memory decoder.
/// </summary>
internal static int BZ2_bzBuffToBuffDecompress( SBBzip2Utils.TSBByteArray dest, ref uint destLen, SBBzip2Utils.TSBByteArray source, uint sourceLen,Boolean small, int verbosity ) {
          SBBzip2Types.bz_stream strm;
      int ret;
      if (dest == null || source == null || verbosity < 0 || verbosity > 4) {
        return -2;
      }
      strm = new SBBzip2Types.bz_stream();
      ret = BZ2_bzDecompressInit(strm, verbosity,small);
      if (ret != 0) {
        return ret;
      }
      strm.next_in = new SBBzip2Utils.TSBByteArrayPointer(source, "source");
      strm.next_out = new SBBzip2Utils.TSBByteArrayPointer(dest, "dest");
      strm.avail_in = (int)(sourceLen);
      strm.avail_out = (int)(destLen);
      ret = BZ2_bzDecompress(strm);
      // 0 means decoding stopped before the stream end: with output space still free the input ran
      // out (-7), otherwise dest was too small (-8). BZ2_bzDecompressEnd only clears strm.state_d,
      // so avail_out is still readable after it.
      if (ret == 0) {
        BZ2_bzDecompressEnd(strm);
        if (strm.avail_out > 0) return -7;
        return -8;
      } else {
        if (ret != 4) {
          BZ2_bzDecompressEnd(strm);
          return ret;
        }
        destLen = destLen - (uint)(strm.avail_out);
        BZ2_bzDecompressEnd(strm);
        return 0;
      }
}

/// <summary>
/// Error names indexed by the negated return code: -2 gives PARAM_ERROR and -8 OUTBUFF_FULL; index
/// 0 is success and 10..15 are fillers.
/// </summary>
internal static readonly string[] bzerrorstrings = { "OK", "SEQUENCE_ERROR", "PARAM_ERROR", "MEM_ERROR", "DATA_ERROR", "DATA_ERROR_MAGIC", "IO_ERROR", "UNEXPECTED_EOF", "OUTBUFF_FULL", "CONFIG_ERROR", "???", "???", "???", "???", "???", "???" };

internal static Boolean bz_config_ok() {
  return true;
}

/// <summary>
/// Table-driven CRC step, most significant byte first: the top byte of crcVar XOR the input byte
/// selects one of 256 entries, which is XORed into crcVar shifted left eight bits. Both operands
/// are at most eight bits wide, so the index stays within 0..255.
/// </summary>
internal static void BZ_UPDATE_CRC( ref uint crcVar, byte cha ) {
  crcVar = (uint)((crcVar << 8) ^ SBBzip2BaseTypes.__Global.BZ2_crc32Table[(crcVar >> 24) ^ cha]);
}

/// <summary>
/// Resets for a new block: byte count, compressed length and output position go to zero, the block
/// CRC starts as all ones, and all 256 inUse flags are cleared so only bytes of this block get
/// marked.
/// </summary>
internal static void prepare_new_block( SBBzip2Types.EState s ) {
      s.nblock = 0;
      s.numZ = 0;
      s.state_out_pos = 0;
      s.blockCRC = 0xffffffff;
{ int _i = 0 /* [0] */, _t = 255;
  if (_i <= _t) do {
        s.inUse[_i] = false;
  } while (++(_i) != _t+1); }
      s.blockNo = s.blockNo + 1;
}

internal static void init_RL( SBBzip2Types.EState s ) {
      // 256 lies outside the byte range and means no character is pending.
      s.state_in_ch = 256;
      s.state_in_len = 0;
}

/// <summary>
/// True when no run is waiting to be written; flush and finish cannot complete while one is.
/// </summary>
internal static Boolean isempty_RL( SBBzip2Types.EState s ) {
      return !(s.state_in_ch < 256 && s.state_in_len > 0);
}

/// <summary>
/// Writes the pending run of state_in_len copies of state_in_ch into the block. The CRC is updated
/// once per input byte, so it covers the uncompressed data. Runs of 1 to 3 are stored as they are;
/// longer runs become four copies plus a count byte of length minus 4, e.g. seven 'A's become AAAA
/// then 3. ADD_CHAR_TO_BLOCK caps runs at 255, so the count is at most 251.
/// </summary>
internal static void add_pair_to_block( SBBzip2Types.EState s ) {
      byte ch = (byte)(s.state_in_ch);
{ int _i = 0 /* [0] */, _t = s.state_in_len - 1;
  if (_i <= _t) do {
        BZ_UPDATE_CRC( ref s.blockCRC, ch );
  } while (++(_i) != _t+1); }
      s.inUse[s.state_in_ch] = true;
      switch (s.state_in_len) {
        case 1: 
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            break;
        case 2: 
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            break;
        case 3: 
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            break;
        default: 
            // The count byte is itself a symbol in the block, so its value is marked in inUse too.
            s.inUse[s.state_in_len - 4] = true;
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            s.block.SetData( ch, s.nblock );
            s.nblock = s.nblock + 1;
            s.block.SetData( (byte)(s.state_in_len - 4), s.nblock );
            s.nblock = s.nblock + 1;
            break;
      }
}

/// <summary>
/// Writes any pending run and resets to empty; handle_compress calls it before closing a block for
/// flush or finish.
/// </summary>
internal static void flush_RL( SBBzip2Types.EState s ) {
      if (s.state_in_ch < 256) add_pair_to_block( s );
      init_RL( s );
}

/// <summary>
/// Feeds one input byte into the run-length stage. When the new byte differs and the pending run
/// has length 1, that byte goes straight to the block and the new byte becomes pending with length
/// 1. Otherwise a different byte, or a run already at 255, writes the pending run and starts a new
/// one of 1; an equal byte lengthens it. Example: AAB writes nothing for the A's, then AA when B
/// arrives, leaving B pending.
/// </summary>
internal static void ADD_CHAR_TO_BLOCK( SBBzip2Types.EState zs, byte zchh0 ) {
          byte zchh = zchh0;
      if (((zchh != zs.state_in_ch) && (zs.state_in_len == 1)) ) {
        byte ch = (byte)(zs.state_in_ch);
        BZ_UPDATE_CRC( ref zs.blockCRC, ch );
        zs.inUse[zs.state_in_ch] = true;
        zs.block.SetData( ch, zs.nblock );
        zs.nblock = zs.nblock + 1;
        zs.state_in_ch = zchh;
      } else {
        if (((zchh != zs.state_in_ch) || (zs.state_in_len == 255)) ) {
          if (zs.state_in_ch < 256) add_pair_to_block( zs );
          zs.state_in_ch = zchh;
          zs.state_in_len = 1;
        } else {
          zs.state_in_len = zs.state_in_len + 1;
        }
      }
}

/// <summary>
/// Moves bytes from next_in into the block until nblockMAX or empty input. While flushing or
/// finishing it also stops when avail_in_expect reaches zero, so only input present when the flush
/// or finish began is taken. Returns whether any byte was consumed.
/// </summary>
internal static Boolean copy_input_until_stop( SBBzip2Types.EState s ) {
      Boolean progress_in;
      progress_in = false;
      if (s.mode == 2) {
        while (true) {
          if (s.nblock >= s.nblockMAX) {
            break;
          }
          if (s.strm.avail_in == 0) {
            break;
          }
          progress_in = true;
          ADD_CHAR_TO_BLOCK( s, s.strm.next_in.GetAtPtr() );
          s.strm.next_in.IncOffset(1);
          s.strm.avail_in = s.strm.avail_in - 1;
          // The input total is kept as two 32-bit halves; the high half grows each time the low
          // half wraps to zero.
          s.strm.total_in_lo32 = s.strm.total_in_lo32 + 1;
          if (s.strm.total_in_lo32 == 0) s.strm.total_in_hi32 = s.strm.total_in_hi32 + 1;;
        }
      } else {
        while (true) {
          if (s.nblock >= s.nblockMAX) {
            break;
          }
          if (s.strm.avail_in == 0) {
            break;
          }
          if (s.avail_in_expect == 0) {
            break;
          }
          progress_in = true;
          ADD_CHAR_TO_BLOCK( s, s.strm.next_in.GetAtPtr() );
          s.strm.next_in.IncOffset(1);
          s.strm.avail_in = s.strm.avail_in - 1;
          s.strm.total_in_lo32 = s.strm.total_in_lo32 + 1;
          if (s.strm.total_in_lo32 == 0) s.strm.total_in_hi32 = s.strm.total_in_hi32 + 1;;
          s.avail_in_expect = s.avail_in_expect - 1;
        }
      }
      return progress_in;
}

/// <summary>
/// Copies compressed bytes from zbits, starting at state_out_pos, until numZ or until avail_out is
/// zero, and returns whether any were copied. state_out_pos persists, so the next call resumes
/// where this one stopped.
/// </summary>
internal static Boolean copy_output_until_stop( SBBzip2Types.EState s ) {
      Boolean progress_out;
      progress_out = false;
      while (true) {
        if (s.strm.avail_out == 0) {
          break;
        }
        if (s.state_out_pos >= s.numZ) {
          break;
        }
        progress_out = true;
        s.strm.next_out.SetAtPtr( (char)(s.zbits.GetData(s.state_out_pos)) );
        s.state_out_pos = s.state_out_pos + 1;
        s.strm.avail_out = s.strm.avail_out - 1;
        s.strm.next_out.IncOffset(1);
        s.strm.total_out_lo32 = s.strm.total_out_lo32 + 1;
        if (s.strm.total_out_lo32 == 0) s.strm.total_out_hi32 = s.strm.total_out_hi32 + 1;;
      }
      return progress_out;
}

/// <summary>
/// Alternates between state 1, draining compressed output, and state 2, filling the block. It stops
/// when output is still pending, when input runs out while running, or when a flush or finish has
/// nothing left to do. Returns true if any input was consumed or output produced.
/// </summary>
internal static Boolean handle_compress( SBBzip2Types.bz_stream strm ) {
          Boolean progress_in;
      Boolean progress_out;
      progress_in = false;
      progress_out = false;
      SBBzip2Types.EState s = strm.state_e;
      while (true) {
        if (s.state == 1) {
          // The copy runs as an argument on every pass; progress_out only changes from false to
          // true.
          progress_out = SBBzip2Utils.__Global.IfThenBool(copy_output_until_stop(s), true, progress_out);
          if (s.state_out_pos < s.numZ) {
            break;
          }
          // A finished stream stays in state 1 without preparing an empty extra block.
          if (s.mode == 4 && s.avail_in_expect == 0 && isempty_RL( s )) {
            break;
          }
          prepare_new_block( s );
          s.state = 2;
          // After a flush the fresh empty block waits for later input, so the loop stops here.
          if (s.mode == 3 && s.avail_in_expect == 0 && isempty_RL( s )) {
            break;
          }
        }
        if (s.state == 2) {
          progress_in = SBBzip2Utils.__Global.IfThenBool(copy_input_until_stop(s), true, progress_in);
          // During a flush or finish, once the recorded input is all in, the pending run is
          // written and the block compressed; the last-block flag is passed only when finishing.
          if ((s.mode != 2) && (s.avail_in_expect == 0)) {
            flush_RL( s );
            SBBzip2Common.__Global.BZ2_compressBlock( s, s.mode == 4 );
            s.state = 1;
          } else {
            // A full block while running is compressed as non-final and the loop turns to draining
            // its output.
            if (s.nblock >= s.nblockMAX) {
              SBBzip2Common.__Global.BZ2_compressBlock(s, false);
              s.state = 1;
            } else {
              if (s.strm.avail_in == 0) {
                break;
              }
            }
          }
        }
      }
      return !(progress_in) ? progress_out : true;
}

/// <summary>
/// Reverses the run-length stage for the current block, writing to next_out until output fills or
/// the block ends. Each fetch follows tt from tPos; four equal bytes are followed by a count, and
/// the run is emitted as count + 4 copies, so AAAA then 3 yields seven A's. k0 holds the byte in
/// hand and state_out_ch with state_out_len the run being written, so a call can stop mid-run and
/// resume. Returns true only on an out-of-range position or counter.
/// </summary>
internal static Boolean unRLE_obuf_to_output_FAST( SBBzip2Types.DState s ) {
      byte k1 = 0;
      // Randomised blocks go byte by byte, flipping the low bit of each fetched value when
      // rand_update_mask_fast leaves rNToGo at 1.
      if (s.blockRandomised) {
        while (true) {
          if (s.strm.avail_out == 0) {
            return false;
          }
          if (s.state_out_len == 0) {
            // nblock_used reaches save_nblock + 1 once every entry is used; a larger value means
            // the block data is inconsistent.
            if (s.nblock_used == s.save_nblock + 1) {
              return false;
            }
            if (s.nblock_used > s.save_nblock + 1) {
              return true;
            }
            s.state_out_len = 1;
            s.state_out_ch = (byte)(s.k0);
            if (get_fast_byte( ref k1, s )) {
              return true;
            }
            rand_update_mask_fast( s );
            k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
            s.nblock_used = s.nblock_used + 1;
            // The block ended on this byte; the run built so far is written on the next pass, then
            // the routine returns.
            if (s.nblock_used == s.save_nblock + 1) {
              continue;
            }
            if (k1 != s.k0) {
              s.k0 = k1;
            } else {
              s.state_out_len = 2;
              if (get_fast_byte( ref k1, s )) {
                return true;
              }
              rand_update_mask_fast( s );
              k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
              s.nblock_used = s.nblock_used + 1;
              if (s.nblock_used == s.save_nblock + 1) {
                continue;
              }
              if (k1 != s.k0) {
                s.k0 = k1;
              } else {
                s.state_out_len = 3;
                if (get_fast_byte( ref k1, s )) {
                  return true;
                }
                rand_update_mask_fast( s );
                k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
                s.nblock_used = s.nblock_used + 1;
                if (s.nblock_used == s.save_nblock + 1) {
                  continue;
                }
                if (k1 != s.k0) {
                  s.k0 = k1;
                } else {
                  if (get_fast_byte( ref k1, s )) {
                    return true;
                  }
                  rand_update_mask_fast( s );
                  k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
                  s.nblock_used = s.nblock_used + 1;
                  // The fifth value is the number of extra copies, giving a run length of 4 to
                  // 259.
                  s.state_out_len = k1 + 4;
                  if (get_fast_int( ref s.k0, s )) {
                    return true;
                  }
                  rand_update_mask_fast( s );
                  s.k0 = s.k0 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0);
                  s.nblock_used = s.nblock_used + 1;
                }
              }
            }
            continue;
          }
          // Emits one copy of the run, adding the decoded byte to the block CRC and advancing the
          // output counters.
          s.strm.next_out.SetAtPtr( (char)(s.state_out_ch) );
          BZ_UPDATE_CRC( ref s.calculatedBlockCRC, s.state_out_ch );
          s.state_out_len = s.state_out_len - 1;
          s.strm.next_out.IncOffset(1);
          s.strm.avail_out = s.strm.avail_out - 1;
          s.strm.total_out_lo32 = s.strm.total_out_lo32 + 1;
          if (s.strm.total_out_lo32 == 0) s.strm.total_out_hi32 = s.strm.total_out_hi32 + 1;;
        }
      } else {
        // The plain path copies the working fields into locals and writes through a separate
        // output pointer; every local is written back below, and the two lists must stay in step.
        uint c_calculatedBlockCRC = s.calculatedBlockCRC;
        byte c_state_out_ch = s.state_out_ch;
        int c_state_out_len = s.state_out_len;
        int c_nblock_used = s.nblock_used;
        int c_k0 = s.k0;
        SBBzip2Utils.TSBUInt32ArrayPointer c_tt = new SBBzip2Utils.TSBUInt32ArrayPointer(s.tt, "s.tt");
        uint c_tPos = s.tPos;
        SBBzip2Utils.TSBByteArrayPointer c_cs_next_out;
        c_cs_next_out = new SBBzip2Utils.TSBByteArrayPointer(s.strm.next_out.Base_Array, "s.strm.next_out.Base_Array");
        c_cs_next_out.SetOffset(s.strm.next_out.Offset);
        uint c_cs_avail_out = (uint)(s.strm.avail_out);
        int c_blockSize100k = (int)(s.blockSize100k);
        uint c_s_strm_avail_out = c_cs_avail_out;
        int c_save_nblock_pp = s.save_nblock + 1;
        Boolean au_break1_1;
        au_break1_1 = false;
        while (!au_break1_1) {
            // Finishes any pending run first: copies are written while more than one remains, then
            // the last separately. If output fills, the outer loop ends with the remaining length
            // kept.
            if (c_state_out_len > 0) {
              Boolean au_break2_1;
              au_break2_1 = false;
              while (!au_break2_1) {
                  if (c_cs_avail_out == 0) {
                    au_break1_1 = true;
                    break;
                  }
                  if (c_state_out_len == 1) {
                    au_break2_1 = true;
                    break;
                  }
                  c_cs_next_out.SetAtPtr( (char)(c_state_out_ch) );
                  BZ_UPDATE_CRC( ref c_calculatedBlockCRC, c_state_out_ch );
                  c_state_out_len = c_state_out_len - 1;
                  c_cs_next_out.IncOffset(1);
                  c_cs_avail_out = c_cs_avail_out - 1;
              }
              if (au_break1_1) {
                break;
              }
              // No room for the final copy, so exactly one stays pending for the next call.
              if (c_cs_avail_out == 0) {
                c_state_out_len = 1;
                break;
              }
              c_cs_next_out.SetAtPtr( (char)(c_state_out_ch) );
              BZ_UPDATE_CRC( ref c_calculatedBlockCRC, c_state_out_ch );
              c_cs_next_out.IncOffset(1);
              c_cs_avail_out = c_cs_avail_out - 1;
            }
            if (c_nblock_used > c_save_nblock_pp) {
              return true;
            }
            if (c_nblock_used == c_save_nblock_pp) {
              c_state_out_len = 0;
              break;
            }
            c_state_out_ch = (byte)(c_k0);
            if (get_fast_c_byte(ref k1,s, ref c_tPos,c_tt)) {
              return true;
            }
            c_nblock_used = c_nblock_used + 1;
            Boolean break2_1;
            break2_1 = false;
            // While each fetched byte differs from the one before, the previous byte is written at
            // once as a run of one. An equal byte leaves this loop to count a longer run, unless
            // the block has just ended.
            while (!break2_1) {
                if (k1 == c_k0 && c_nblock_used != c_save_nblock_pp) {
                  break;
                }
                c_k0 = k1;
                if (c_cs_avail_out == 0) {
                  c_state_out_len = 1;
                  break2_1 = true;
                  break;
                }
                c_cs_next_out.SetAtPtr( (char)(c_state_out_ch) );
                BZ_UPDATE_CRC( ref c_calculatedBlockCRC, c_state_out_ch );
                c_cs_next_out.IncOffset(1);
                c_cs_avail_out = c_cs_avail_out - 1;
                if (c_nblock_used > c_save_nblock_pp) {
                  return true;
                }
                if (c_nblock_used == c_save_nblock_pp) {
                  c_state_out_len = 0;
                  break2_1 = true;
                  break;
                }
                c_state_out_ch = (byte)(c_k0);
                if (get_fast_c_byte(ref k1,s, ref c_tPos,c_tt)) {
                  return true;
                }
                c_nblock_used = c_nblock_used + 1;
            }
            if (break2_1) {
              break;
            }
            // Two equal bytes so far; this continues to three, four and the count byte as in the
            // randomised path, without bit flipping.
            c_state_out_len = 2;
            if (get_fast_c_byte(ref k1,s, ref c_tPos,c_tt)) {
              return true;
            }
            c_nblock_used = c_nblock_used + 1;
            if (c_nblock_used == c_save_nblock_pp) {
              continue;
            }
            if (k1 != c_k0) {
              c_k0 = k1;
              continue;
            }
            c_state_out_len = 3;
            if (get_fast_c_byte(ref k1,s, ref c_tPos,c_tt)) {
              return true;
            }
            c_nblock_used = c_nblock_used + 1;
            if (c_nblock_used == c_save_nblock_pp) {
              continue;
            }
            if (k1 != c_k0) {
              c_k0 = k1;
              continue;
            }
            if (get_fast_c_byte(ref k1,s, ref c_tPos,c_tt)) {
              return true;
            }
            c_nblock_used = c_nblock_used + 1;
            c_state_out_len = ((int)(k1)) + 4;
            if (get_fast_c_int(ref c_k0,s, ref c_tPos,c_tt)) {
              return true;
            }
            c_nblock_used = c_nblock_used + 1;
        }
        // The output total advances by the drop in avail_out, carrying into the high half when the
        // low half ends up below its old value.
        uint total_out_lo32_old = (uint)(s.strm.total_out_lo32);
        s.strm.total_out_lo32 = s.strm.total_out_lo32 + ((int)((ulong)(c_s_strm_avail_out - c_cs_avail_out)));;
        if (s.strm.total_out_lo32 < (int)total_out_lo32_old)
          s.strm.total_out_hi32 = s.strm.total_out_hi32 + 1;
        // Writing the locals back lets the next call, and the end-of-block check in
        // BZ2_bzDecompress, see the current run and position.
        s.calculatedBlockCRC = c_calculatedBlockCRC;
        s.state_out_ch = c_state_out_ch;
        s.state_out_len = c_state_out_len;
        s.nblock_used = c_nblock_used;
        s.k0 = c_k0;
        s.tPos = c_tPos;
        s.strm.next_out.SetOffset(c_cs_next_out.Offset);
        s.strm.avail_out = (int)(c_cs_avail_out);
        { Object _tmp_object;
          // The two pointer wrappers created at entry are passed to FreeAndNil after their
          // positions are copied back.
          if (c_tt != null) {
            _tmp_object = c_tt;
            SBUtils.__Global.FreeAndNil( ref _tmp_object);
            c_tt = _tmp_object as SBBzip2Utils.TSBUInt32ArrayPointer;
          }
          if (c_cs_next_out != null) {
            _tmp_object = c_cs_next_out;
            SBUtils.__Global.FreeAndNil( ref _tmp_object);
            c_cs_next_out = _tmp_object as SBBzip2Utils.TSBByteArrayPointer;
          }
        }
      }
      return false;
}

/// <summary>
/// Follows one step of the tt chain: tt[tPos] holds the byte in its low eight bits and the next
/// position above them. Returns true, leaving ccc0 unchanged, when tPos is at or beyond the block
/// capacity of 100000 × blockSize100k.
/// </summary>
private static Boolean get_fast_int(ref int ccc0, SBBzip2Types.DState s ) {
          int ccc = 0;
      Boolean isimpl = false;
      if ((s.tPos >= 100000 * s.blockSize100k) ) {
        isimpl = true;
        return isimpl;
      }
      s.tPos = s.tt.GetData((int)(s.tPos));
      ccc = (int)(s.tPos & 0xff);
      s.tPos = s.tPos >> 8;
      ccc0 = ccc;
      return isimpl;
}

/// <summary>
/// Byte-returning form of get_fast_int, used for symbols and run counts.
/// </summary>
private static Boolean get_fast_byte(ref byte ccc0, SBBzip2Types.DState s ) {
          byte ccc = 0;
      Boolean isimpl = false;
      if ((s.tPos >= 100000 * s.blockSize100k) ) {
        isimpl = true;
        return isimpl;
      }
      s.tPos = s.tt.GetData((int)(s.tPos));
      ccc = (byte)(s.tPos & 0xff);
      s.tPos = s.tPos >> 8;
      ccc0 = ccc;
      return isimpl;
}

/// <summary>
/// Reads through the fast loop's local tPos and tt pointer, so s.tPos changes only when that loop
/// writes its locals back.
/// </summary>
private static Boolean get_fast_c_int(ref int ccc0, SBBzip2Types.DState s, ref uint c_tPos, SBBzip2Utils.TSBUInt32ArrayPointer c_tt ) {
          int ccc = 0;
      Boolean isimpl = false;
      if ((c_tPos >= 100000 * s.blockSize100k) ) {
        isimpl = true;
        return isimpl;
      }
      c_tPos = c_tt.GetData((int)(c_tPos));
      ccc = (int)(c_tPos & 0xff);
      c_tPos = c_tPos >> 8;
      ccc0 = ccc;
      return isimpl;
}

private static Boolean get_fast_c_byte(ref byte ccc0, SBBzip2Types.DState s, ref uint c_tPos, SBBzip2Utils.TSBUInt32ArrayPointer c_tt ) {
          byte ccc = 0;
      Boolean isimpl = false;
      if ((c_tPos >= 100000 * s.blockSize100k) ) {
        isimpl = true;
        return isimpl;
      }
      c_tPos = c_tt.GetData((int)(c_tPos));
      ccc = (byte)(c_tPos & 0xff);
      c_tPos = c_tPos >> 8;
      ccc0 = ccc;
      return isimpl;
}

/// <summary>
/// Counts down to the next bit flip: at zero it reloads from BZ2_rNums, cycling rTPos through
/// 0..511, then decrements. Callers flip the low bit when the count is left at 1, so it must run
/// once per fetched value.
/// </summary>
private static void rand_update_mask_fast( SBBzip2Types.DState s ) {
      if (s.rNToGo == 0) {
        s.rNToGo = SBBzip2BaseTypes.__Global.BZ2_rNums[s.rTPos];
        s.rTPos = s.rTPos + 1;
        if (s.rTPos == 512) s.rTPos = 0;;
      }
      s.rNToGo = s.rNToGo - 1;
}

/// <summary>
/// Same run decoding as the fast routine, but bytes come from get_small_byte instead of tt. The
/// randomised loop only leaves by returning, so the loop after it handles only plain blocks.
/// Returns true on an out-of-range position or counter.
/// </summary>
internal static Boolean unRLE_obuf_to_output_SMALL( SBBzip2Types.DState s ) {
      byte k1 = 0;
      if (s.blockRandomised) {
        while (true) {
          if (s.strm.avail_out == 0) {
            return false;
          }
          if (s.state_out_len == 0) {
            if (s.nblock_used == s.save_nblock + 1) {
              return false;
            }
            if (s.nblock_used > s.save_nblock + 1) {
              return true;
            }
            s.state_out_ch = (byte)(s.k0);
            s.state_out_len = 1;
            if (get_small_byte( ref k1, s )) {
              return true;
            }
            rand_update_mask_small( s );
            k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
            s.nblock_used = s.nblock_used + 1;
            if (s.nblock_used == s.save_nblock + 1) {
              continue;
            }
            if (k1 != s.k0) {
              s.k0 = k1;
            } else {
              s.state_out_len = 2;
              if (get_small_byte( ref k1, s )) {
                return true;
              }
              rand_update_mask_small( s );
              k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
              s.nblock_used = s.nblock_used + 1;
              if (s.nblock_used == s.save_nblock + 1) {
                continue;
              }
              if (k1 != s.k0) {
                s.k0 = k1;
              } else {
                s.state_out_len = 3;
                if (get_small_byte( ref k1, s )) {
                  return true;
                }
                rand_update_mask_small( s );
                k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
                s.nblock_used = s.nblock_used + 1;
                if (s.nblock_used == s.save_nblock + 1) {
                  continue;
                }
                if (k1 != s.k0) {
                  s.k0 = k1;
                } else {
                  if (get_small_byte( ref k1, s )) {
                    return true;
                  }
                  rand_update_mask_small( s );
                  k1 = (byte)(k1 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0));
                  s.nblock_used = s.nblock_used + 1;
                  s.state_out_len = k1 + 4;
                  if (get_small_int( ref s.k0, s )) {
                    return true;
                  }
                  rand_update_mask_small( s );
                  s.k0 = s.k0 ^ SBBzip2Utils.__Global.IfThenInt(s.rNToGo == 1, 1, 0);
                  s.nblock_used = s.nblock_used + 1;
                }
              }
            }
            continue;
          }
          s.strm.next_out.SetAtPtr( (char)(s.state_out_ch) );
          BZ_UPDATE_CRC( ref s.calculatedBlockCRC, s.state_out_ch );
          s.state_out_len = s.state_out_len - 1;
          s.strm.next_out.IncOffset(1);
          s.strm.avail_out = s.strm.avail_out - 1;
          s.strm.total_out_lo32 = s.strm.total_out_lo32 + 1;
          if (s.strm.total_out_lo32 == 0) s.strm.total_out_hi32 = s.strm.total_out_hi32 + 1;;
        }
      }
      while (true) {
        if (s.strm.avail_out == 0) {
          return false;
        }
        if (s.state_out_len == 0) {
          if (s.nblock_used == s.save_nblock + 1) {
            return false;
          }
          if (s.nblock_used > s.save_nblock + 1) {
            return true;
          }
          s.state_out_ch = (byte)(s.k0);
          s.state_out_len = 1;
          if (get_small_byte( ref k1, s )) {
            return true;
          }
          s.nblock_used = s.nblock_used + 1;
          if (s.nblock_used == s.save_nblock + 1) {
            continue;
          }
          if (k1 != s.k0) {
            s.k0 = k1;
          } else {
            s.state_out_len = 2;
            if (get_small_byte( ref k1, s )) {
              return true;
            }
            s.nblock_used = s.nblock_used + 1;
            if (s.nblock_used == s.save_nblock + 1) {
              continue;
            }
            if (k1 != s.k0) {
              s.k0 = k1;
            } else {
              s.state_out_len = 3;
              if (get_small_byte( ref k1, s )) {
                return true;
              }
              s.nblock_used = s.nblock_used + 1;
              if (s.nblock_used == s.save_nblock + 1) {
                continue;
              }
              if (k1 != s.k0) {
                s.k0 = k1;
              } else {
                if (get_small_byte( ref k1, s )) {
                  return true;
                }
                s.nblock_used = s.nblock_used + 1;
                s.state_out_len = k1 + 4;
                if (get_small_int( ref s.k0, s )) {
                  return true;
                }
                s.nblock_used = s.nblock_used + 1;
              }
            }
          }
          continue;
        }
        s.strm.next_out.SetAtPtr( (char)(s.state_out_ch) );
        BZ_UPDATE_CRC( ref s.calculatedBlockCRC, s.state_out_ch );
        s.state_out_len = s.state_out_len - 1;
        s.strm.next_out.IncOffset(1);
        s.strm.avail_out = s.strm.avail_out - 1;
        s.strm.total_out_lo32 = s.strm.total_out_lo32 + 1;
        if (s.strm.total_out_lo32 == 0) s.strm.total_out_hi32 = s.strm.total_out_hi32 + 1;;
      }
}

/// <summary>
/// Recovers a byte and the next position without tt: the byte is the one whose cftab range contains
/// tPos, found by BZ2_indexIntoF, and the next position joins 16 bits from ll16 with four bits from
/// ll4. Both read the old tPos, so the byte is found before tPos is overwritten.
/// </summary>
private static Boolean get_small_int(ref int cccc0, SBBzip2Types.DState s ) {
          int cccc = 0;
      Boolean isimpl = false;
      if ((s.tPos >= 100000 * s.blockSize100k) ) {
        isimpl = true;
        return isimpl;
      }
      cccc = BZ2_indexIntoF( (int)(s.tPos), ref s.cftab );
      // ll4 packs two nibbles per entry: even tPos takes the low nibble and odd tPos the high one,
      // since (tPos << 2) & 4 is 0 or 4; tPos 5 reads ll4[2] >> 4. The 20-bit result reaches
      // 1048575, above the 900000 largest block.
      s.tPos = (uint)((uint)(s.ll16.GetData((int)(s.tPos))) | ((uint)((s.ll4.GetData((int)(s.tPos >> 1)) >> ((int)(s.tPos << 2) & 4)) & 0x0F) << 16));
      cccc0 = cccc;
      return isimpl;
}

/// <summary>
/// Byte-returning form of get_small_int; BZ2_indexIntoF returns 0..255, so the cast keeps the full
/// value.
/// </summary>
private static Boolean get_small_byte(ref byte cccc0, SBBzip2Types.DState s ) {
          byte cccc = 0;
      Boolean isimpl = false;
      if ((s.tPos >= 100000 * s.blockSize100k) ) {
        isimpl = true;
        return isimpl;
      }
      cccc = (byte)(BZ2_indexIntoF( (int)(s.tPos), ref s.cftab ));
      s.tPos = (uint)((uint)(s.ll16.GetData((int)(s.tPos))) | ((uint)((s.ll4.GetData((int)(s.tPos >> 1)) >> ((int)(s.tPos << 2) & 4)) & 0x0F) << 16));
      cccc0 = cccc;
      return isimpl;
}

/// <summary>
/// Same countdown as rand_update_mask_fast, used by the small decoder.
/// </summary>
private static void rand_update_mask_small( SBBzip2Types.DState s ) {
      if (s.rNToGo == 0) {
        s.rNToGo = SBBzip2BaseTypes.__Global.BZ2_rNums[s.rTPos];
        s.rTPos = s.rTPos + 1;
        if (s.rTPos == 512) s.rTPos = 0;;
      }
      s.rNToGo = s.rNToGo - 1;
}
}}
