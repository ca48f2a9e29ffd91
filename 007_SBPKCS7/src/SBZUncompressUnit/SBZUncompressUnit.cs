namespace SBZUncompressUnit {

using SBUtils;
public class Unit : __Global {
}


/// <summary>
/// One decoding-table entry. Lookups take a run of input bits as an index and read the op, bit
/// count and value from the matching entry.
/// </summary>
public struct code {
  public byte op; /* operation, extra bits, table bits */
  public byte bits; /* bits in this part of the code */
  public uint val; /* offset in table or code value */
  
  public code(byte aOP, byte aBits, uint aVal)  {
    op = aOP;
    bits = aBits;
    val = aVal;
  }

}

/// <summary>
/// Per-stream decompressor state. It carries everything a decode needs to resume across calls, so
/// the fields must stay consistent with one another between calls.
/// </summary>
public class inflate_state_s
{
  internal inflate_mode mode; /* current inflate mode */
  internal int last; /* true if processing last block */
  /// <summary>
  /// Tested as a bit set. Both bits may be examined, so keep the encoding when adding header kinds.
  /// </summary>
  internal int wrap; /* bit 0 true for zlib, bit 1 true for gzip */
  internal int havedict; /* true if dictionary provided */
  internal int flags; /* gzip header method and flags (0 if zlib) */
  internal uint dmax; /* zlib header max distance (INFLATE_STRICT) */
  internal uint check; /* protected copy of check value */
  internal uint total; /* protected copy of output count */
    /* sliding window */
  internal uint wbits; /* log base 2 of requested window size */
  /// <summary>
  /// Zero means no window has been set up yet. Treat window as absent in that case.
  /// </summary>
  internal uint wsize; /* window size or zero if not using window */
  internal uint whave; /* valid bytes in the window */
  /// <summary>
  /// Next position to write in window. It wraps at wsize, and whave caps at wsize once the window
  /// has filled.
  /// </summary>
  internal uint Write; /* window write index */
  internal byte[] window; /* allocated sliding window, if needed */
    /* bit accumulator */
  internal uint hold; /* input bit accumulator */
  /// <summary>
  /// Count of valid bits held in hold, which is 32 bits wide. Keep the count no larger than that
  /// width.
  /// </summary>
  internal uint bits; /* number of bits in "in" */
    /* for string and stored block copying */
  internal uint Length; /* literal or length of data to copy */
  internal uint offset; /* distance back to copy string from */
  internal uint extra; /* extra bits needed */
    /* for table and code decoding */
  internal code[] lencode; /* starting table for length/literal codes */
  internal code[] distcode; /* starting table for distance codes */ 
  /// <summary>
  /// Added to indexes into distcode, so distcode lookups are relative to this base rather than to
  /// zero.
  /// </summary>
  internal uint distcodeoffset; // performance hack added to soften distcode out bounds //
  internal uint lenbits; /* index bits for lencode */
  internal uint distbits; /* index bits for distcode */
  internal uint ncode; /* number of code length code lengths */
  internal uint nlen; /* number of length code lengths */
  internal uint ndist; /* number of distance code lengths */
  internal uint have; /* number of code lengths in lens[] */
  /// <summary>
  /// Index of the first free entry in codes. Tables built later are placed from here, and lencode
  /// and distcode may refer into codes.
  /// </summary>
  internal int next; /* next available space in codes[] */
  internal uint[] lens; /* temporary storage for code lengths */
  internal uint[] work; /* work area for code table building */
  internal code[] codes; /* space for code tables */
}

} /* namespace SBZUncompressUnit */
