/*
 * Holds the one bzip2 stream shared by every SBBzip2 call.
 */
namespace SBBzip2 {
public struct TBzip2Context {
  public SBBzip2Types.bz_stream strm;
}; // record
}
