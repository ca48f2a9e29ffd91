/*
 * Computes RFC 2104 keyed MACs over MD5, SHA-1, SHA-224, SHA-256, SHA-384 and SHA-512. Each can
 * run incrementally through a caller-held context, in the order Initialize, any number of Hash
 * updates, then Finalize; MD5 and SHA-1 can also run in one call over a byte array or a stream.
 * Every path builds a block-sized key: keys longer than the block are replaced by their digest,
 * shorter ones are zero-padded. It XORs that key with the pad bytes 54 and 92, hashes the inner
 * key block followed by the message, then hashes the outer key block followed by the inner digest.
 * For MD5 and SHA-1 the class does its own buffering, padding and length encoding around
 * InternalMD5 and InternalSHA1, keeping the chaining words in the context. For the SHA-2 family it
 * delegates to SBSHA2 contexts and keeps only the outer key.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using SBMath;
using SBConstants;
using SBUtils;
using SBSHA;
using SBMD;
using SBSHA2;


namespace SBHMAC
{
  public class __Global
  {

  // initialize md5-hmac context (rfc2104)
  public static void InitializeMACMD5(ref TMACMD5Context Context, byte [] Key)
   { 
    // Size counts only the message bytes passed to updates; the 64-byte inner key block is added
    // back when FinalizeMACMD5 computes the bit length.
    Context.Size = (uint)(0);
    // Arrays are reused when already the right length and reallocated otherwise: iKey is one
    // 64-byte block, and oKey is 80 bytes so the 16-byte inner digest can follow the 64 outer-pad
    // bytes.
    if (((Context.iKey != null) ? ((int)Context.iKey.Length) : ((int)0)) != (64)) {
      Context.iKey = new byte[64];
    }
    if (((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)) != (80)) {
      Context.oKey = new byte[80];
    }
    // Buffer holds the partial block between updates; it is zeroed when reused so no bytes from an
    // earlier MAC remain in it.
    if (((Context.Buffer != null) ? ((int)Context.Buffer.Length) : ((int)0)) != (64)) {
      Context.Buffer = new byte[64];
    }
    else {
      SBUtils.__Global.ZeroMemory((System.Array)(Context.Buffer), (int)(0), ((Context.Buffer != null) ? ((int)Context.Buffer.Length) : ((int)0)));
    }
    Context.BufSize = (uint)(0);
    // NKey must start all zero, because a short key or the 16-byte digest of a long key fills only
    // its front and the rest serves as HMAC's zero padding.
    if (((Context.NKey != null) ? ((int)Context.NKey.Length) : ((int)0)) != (64)) {
      Context.NKey = new byte[64];
    }
    else {
      SBUtils.__Global.ZeroMemory((System.Array)(Context.NKey), (int)(0), ((Context.NKey != null) ? ((int)Context.NKey.Length) : ((int)0)));
    }
    // Keys over one block are replaced by their MD5 digest, so a 100-byte key becomes 16 digest
    // bytes followed by 48 zeros.
    if (((int)((Key != null) ? ((int)Key.Length) : ((int)0))) > (64)) {
      {
        SBUtils.TMessageDigest128 KeyDigest;KeyDigest = SBMD.__Global.HashMD5(((byte [])(Key)), (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));byte[] Copy;Copy = SBUtils.__Global.DigestToByteArray128(KeyDigest);System.Array.Copy(Copy,0,Context.NKey,0,Copy.Length);
      }
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(Context.NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }
    // NKey is 64 bytes here, so LastIndex is 63 and the loop covers the whole block.
    uint LastIndex = ((uint)(uint)((Context.NKey != null) ? ((int)Context.NKey.Length) : ((int)0)) - ((uint)1));
    for (uint i = (uint)(0); i <= LastIndex; i++) {
      // 54 and 92 are the HMAC inner and outer pad bytes (0x36 and 0x5C), XORed into every key
      // byte.
      Context.iKey[i] = (byte)(Context.NKey[i] ^ 54);
      Context.oKey[i] = (byte)(Context.NKey[i] ^ 92);
    }
    // Standard MD5 initial chaining values; the inner hash starts from them.
    Context.A = (uint)1732584193;
    Context.B = (uint)4023233417;
    Context.C = (uint)2562383102;
    Context.D = (uint)271733878;

    // The inner key block is compressed right away, so later updates and FinalizeMACMD5 continue
    // an MD5 state that already covers the ipad block.
    uint[] TempBuf = new uint[16];
    SBUtils.__Global.Move((System.Array)(Context.iKey), (int)(0), (System.Array)(TempBuf), (int)(0), (int)(64));
    SBMD.__Global.InternalMD5((uint[])(TempBuf), ref Context.A, ref Context.B, ref Context.C, ref Context.D);
  }



  // md5-hmac digest (rfc2104)
  public static SBUtils.TMessageDigest128 FinalizeMACMD5(ref TMACMD5Context Context)
   {
    // Tail spans two blocks because the leftover bytes, the 0x80 marker and the 8-byte length need
    // a second block once 56 or more bytes are buffered.
    byte [] Tail = new byte[128];
    SBUtils.__Global.ZeroMemory((System.Array)(Tail), (int)(0), ((Tail != null) ? ((int)Tail.Length) : ((int)0)));
    // Bit length of the inner message, including the 64-byte key block; uint times int promotes to
    // long, so the multiplication itself does not wrap. Example: Size 100 gives (100 + 64) * 8 =
    // 1312.
    long BitSize = (uint)(Context.Size + ((Context.iKey != null) ? ((int)Context.iKey.Length) : ((int)0))) * 8;
    uint iVector;
    // iVector is the zero padding that puts the length field at offset 56 or 120. BufSize 10 gives
    // 46, with the length at 56 and one block; BufSize 60 gives 60, with the length at 120 and two
    // blocks.
    if ((((int)(56)) - ((int)(Context.BufSize))) <= 0) {
      iVector = (uint)(120) - Context.BufSize;
    }
    else {
      iVector = (uint)(56) - Context.BufSize;
    }
    if (Context.BufSize > (0)) {
      SBUtils.__Global.Move((System.Array)(Context.Buffer), (int)(0), (System.Array)(Tail), (int)(0), (int)(Context.BufSize));
    }
    // The 0x80 marker sits right after the buffered bytes; the rest of Tail is already zero.
    Tail[Context.BufSize] = (byte)(128);
    uint FinTail = Context.BufSize + (uint)(iVector);

    // BitConverter.GetBytes writes the 64-bit length in host byte order; MD5 reads its length
    // field little-endian, which is what the usual little-endian .NET hosts produce.
    byte[] bitConverterBytes = BitConverter.GetBytes(BitSize);
    SBUtils.__Global.Move((System.Array)(bitConverterBytes), (int)(0), (System.Array)(Tail), (int)(FinTail), (int)(8));
    FinTail = (uint)(FinTail + 8);

    uint[] Vec;
    Vec = new uint[16];
    // The first tail block is always compressed; the second only when FinTail reaches 128.
    SBUtils.__Global.Move((System.Array)(Tail), (int)(0), (System.Array)(Vec), (int)(0), (int)(64));
    SBMD.__Global.InternalMD5((uint[])(Vec), ref Context.A, ref Context.B, ref Context.C, ref Context.D);

    if (FinTail > (64)) {
      SBUtils.__Global.Move((System.Array)(Tail), (int)(64), (System.Array)(Vec), (int)(0), (int)(64));
      SBMD.__Global.InternalMD5((uint[])(Vec), ref Context.A, ref Context.B, ref Context.C, ref Context.D);
    }
    // The four chaining words become the 16-byte inner digest, written low byte first after the 64
    // outer-pad bytes, so oKey holds opad key followed by inner digest.
    Context.oKey[((64) + (0))] = (byte)((uint)(uint)((byte)(Context.A)) & (uint)(255));
    Context.oKey[((64) + (1))] = (byte)(((uint)(uint)((uint)(Context.A) & (uint)(65280)) >> (int)(8)));
    Context.oKey[((64) + (2))] = (byte)(((uint)(uint)((uint)(Context.A) & (uint)(16711680)) >> (int)(16)));
    Context.oKey[((64) + (3))] = (byte)(((uint)(uint)((uint)(Context.A) & (uint)(4278190080)) >> (int)(24)));
    Context.oKey[((64) + (4))] = (byte)((uint)(uint)((byte)(Context.B)) & (uint)(255));
    Context.oKey[((64) + (5))] = (byte)(((uint)(uint)((uint)(Context.B) & (uint)(65280)) >> (int)(8)));
    Context.oKey[((64) + (6))] = (byte)(((uint)(uint)((uint)(Context.B) & (uint)(16711680)) >> (int)(16)));
    Context.oKey[((64) + (7))] = (byte)(((uint)(uint)((uint)(Context.B) & (uint)(4278190080)) >> (int)(24)));
    Context.oKey[((64) + (8))] = (byte)((uint)(uint)((byte)(Context.C)) & (uint)(255));
    Context.oKey[((64) + (9))] = (byte)(((uint)(uint)((uint)(Context.C) & (uint)(65280)) >> (int)(8)));
    Context.oKey[((64) + (10))] = (byte)(((uint)(uint)((uint)(Context.C) & (uint)(16711680)) >> (int)(16)));
    Context.oKey[((64) + (11))] = (byte)(((uint)(uint)((uint)(Context.C) & (uint)(4278190080)) >> (int)(24)));
    Context.oKey[((64) + (12))] = (byte)((uint)(uint)((byte)(Context.D)) & (uint)(255));
    Context.oKey[((64) + (13))] = (byte)(((uint)(uint)((uint)(Context.D) & (uint)(65280)) >> (int)(8)));
    Context.oKey[((64) + (14))] = (byte)(((uint)(uint)((uint)(Context.D) & (uint)(16711680)) >> (int)(16)));
    Context.oKey[((64) + (15))] = (byte)(((uint)(uint)((uint)(Context.D) & (uint)(4278190080)) >> (int)(24)));

    // The outer hash is a plain MD5 of all 80 bytes. The chaining words are left advanced, so the
    // context must go through InitializeMACMD5 again before another MAC.
    return SBMD.__Global.HashMD5(Context.oKey, (uint)((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)));
  }



  // Update MAC-MD5
  public static void HashMACMD5(ref TMACMD5Context Context, byte [] Chunk)
   {
    uint FreeSpace;
    uint RIdx, WIdx;
    uint ChSize;

    // ChSize tracks the chunk bytes not yet consumed; WIdx becomes the chunk offset where
    // whole-block processing starts.
    ChSize = (uint)((Chunk != null) ? ((int)Chunk.Length) : ((int)0));
    WIdx = (uint)(0);
    // An empty or null chunk leaves the context unchanged.
    if (Int32.Parse(ChSize.ToString()) == 0) return;
    // Size is raised before buffering, so it always equals the total bytes passed in, however many
    // of them still sit in Buffer.
    Context.Size = (uint)(Context.Size + ChSize);

    uint[] Vec;
    Vec = new uint[16];

    // Buffered bytes are completed first, so block boundaries follow the concatenated message
    // rather than the chunk boundaries.
    if (Context.BufSize > (0)) {
      FreeSpace = (uint)((uint)(64) - Context.BufSize);
      // The test is strictly greater: a chunk that exactly fills the buffer takes the else branch,
      // so Buffer is compressed and BufSize never stays at 64.
      if (FreeSpace > ChSize) {
        SBUtils.__Global.Move((System.Array)(Chunk), (int)(0), (System.Array)(Context.Buffer), (int)(Context.BufSize), (int)(ChSize));
        Context.BufSize = (uint)(Context.BufSize + ChSize);
        return;

      }
      else {
        // Example: BufSize 50 and a 100-byte chunk copy 14 bytes, compress the full buffer, and
        // leave ChSize 86 starting at chunk offset 14.
        SBUtils.__Global.Move((System.Array)(Chunk), (int)(0), (System.Array)(Context.Buffer), (int)(Context.BufSize), (int)(FreeSpace));
        WIdx = (uint)(WIdx + FreeSpace);
        ChSize = (uint)(ChSize - FreeSpace);
        SBUtils.__Global.Move((System.Array)(Context.Buffer), (int)(0), (System.Array)(Vec), (int)(0), (int)(64));
        SBMD.__Global.InternalMD5((uint[])(Vec), ref Context.A, ref Context.B, ref Context.C, ref Context.D);
        Context.BufSize = (uint)(0);
      }
    }

    RIdx = (uint)(0);
    // Whole blocks are compressed straight from the chunk at RIdx + WIdx. Continuing the example,
    // one block from offset 14 leaves 22 bytes.
    while (ChSize >= (64))  {
      SBUtils.__Global.Move((System.Array)(Chunk), (int)(RIdx + WIdx), (System.Array)(Vec), (int)(0), (int)(64));
      SBMD.__Global.InternalMD5((uint[])(Vec), ref Context.A, ref Context.B, ref Context.C, ref Context.D);
      RIdx = (uint)(RIdx + 64);
      ChSize = (uint)(ChSize - 64);
    }

    // The remainder, always under 64 bytes, is kept for the next update or FinalizeMACMD5; in the
    // example, 22 bytes from offset 78.
    if (ChSize > (0)) {
      SBUtils.__Global.Move((System.Array)(Chunk), (int)(RIdx + WIdx), (System.Array)(Context.Buffer), (int)(0), (int)(ChSize));
      Context.BufSize = (uint)(ChSize);
    }
   }


  // Update MAC-MD5
  public static void HashMACMD5(ref TMACMD5Context Context, byte [] Chunk, int Offset, int Count)
   {
    // Copies Count bytes starting at Offset into a new array and feeds it to the array overload,
    // so Offset plus Count must lie within Chunk.
    byte [] TempChunk = new byte[0];
    SBUtils.__Global.SetLength(ref TempChunk, Count);
    SBUtils.__Global.Move((byte[])(Chunk), (int)(Offset), (byte[])(TempChunk), (int)(0), (int)(Count));
    HashMACMD5(ref Context, TempChunk);
   }


  // Calculates md5-hmac digest of a buffer
  public static SBUtils.TMessageDigest128 HashMACMD5(byte [] Buffer, uint Size, byte [] Key)
   {
    // One-shot equivalent of InitializeMACMD5, updates and FinalizeMACMD5. Only the first Size
    // bytes of Buffer are hashed, so Size must not exceed Buffer.Length.
    byte [] Tail = new byte[128];
    byte [] NKey = new byte[64];
    byte [] iKey = new byte[64];
    byte [] oKey = new byte[80];
    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));
    // Same key derivation as InitializeMACMD5: a key over 64 bytes is replaced by its MD5 digest,
    // otherwise it is copied into the zeroed NKey.
    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (64)) {
      {
        SBUtils.TMessageDigest128 KeyDigest;KeyDigest = SBMD.__Global.HashMD5(((byte [])(Key)), (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));byte[] Copy;Copy = SBUtils.__Global.DigestToByteArray128(KeyDigest);System.Array.Copy(Copy,0,NKey,0,Copy.Length);
      }
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }
    uint LastIndex = (uint)((NKey != null) ? ((int)NKey.Length) : ((int)0)) - 1;
    for (uint i = (uint)(0); i <= LastIndex; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      oKey[i] = (byte)(NKey[i] ^ 92);
    }
    uint A = 1732584193;
    uint B = 4023233417;
    uint C = 2562383102;
    uint D = 271733878;
    // Bit length of the iKey block plus the message; Size 100 gives 1312.
    long BitSize = (uint)(Size + ((iKey != null) ? ((int)iKey.Length) : ((int)0))) * 8;
    SBUtils.__Global.ZeroMemory((System.Array)(Tail), (int)(0), ((Tail != null) ? ((int)Tail.Length) : ((int)0)));
    uint FillIdx = 0;
    // ch is the number of message bytes in the final partial block; they are copied into Tail so
    // the padding can be built behind them.
    uint ch = (uint)((uint)(Size) % (uint)(64));
    uint iVector;
    // Same choice as in FinalizeMACMD5: ch + iVector is 56 or 120, the offset of the 8-byte
    // length.
    if ((((int)(56)) - ((int)(ch))) <= 0) {
      iVector = (uint)((uint)(120) - ch);
    }
    else {
      iVector = (uint)((uint)(56) - ch);
    }
    // Setting the marker before the copy is harmless, since the copy writes only Tail[0..ch).
    Tail[ch] = (byte)(128);
    SBUtils.__Global.Move((System.Array)(Buffer), (int)(Size - ch), (System.Array)(Tail), (int)(0), (int)(ch));
    SBUtils.__Global.Move((System.Array)(BitConverter.GetBytes(BitSize)), (int)(0), (System.Array)(Tail), (int)(iVector + ch), (int)(8));

    // FillIdx walks the virtual sequence iKey, Buffer, padding in 64-byte steps. 0 selects the
    // iKey block; a value up to Size selects Buffer[FillIdx-64..FillIdx); later values select the
    // first or second half of Tail.
    uint[] M32 = new uint[16];
    do {
      if (FillIdx == 0) {
        SBUtils.__Global.Move((System.Array)(iKey), (int)(0), (System.Array)(M32), (int)(0), (int)(64));
      }
      else if (FillIdx <= Size) {
        SBUtils.__Global.Move((System.Array)(Buffer), (int)(FillIdx - 64), (System.Array)(M32), (int)(0), (int)(64));
      }
      else {
        uint i;
        // Example: Size 60 gives ch 60 and iVector 60. FillIdx 64 and 128 both exceed Size, so the
        // loop takes Tail[0..64) and then Tail[64..128).
        if (FillIdx <= (uint)(Size + 64)) {
          i = (uint)(0);
        }
        else {
          i = (uint)(64);
        }
        SBUtils.__Global.Move((System.Array)(Tail), (int)(i), (System.Array)(M32), (int)(0), (int)(64));
      }
      SBMD.__Global.InternalMD5((uint[])(M32), ref A, ref B, ref C, ref D);
      // The loop ends at 64 + (Size - ch) + ch + iVector + 8 = Size + iVector + 72, always a
      // multiple of 64. Example: Size 100 gives ch 36, iVector 20 and end 192, for the blocks
      // iKey, Buffer[0..64) and Tail[0..64).
      FillIdx = (uint)(FillIdx + 64);
    }
    while(FillIdx != (Size + iVector + 72));

    // The inner digest is written low byte first after the opad block; one MD5 over all 80 bytes
    // then gives the MAC.
    oKey[((64) + (0))] = (byte)((uint)(uint)((byte)(A)) & (uint)(255));
    oKey[((64) + (1))] = (byte)(((uint)(uint)((uint)(A) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (2))] = (byte)(((uint)(uint)((uint)(A) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (3))] = (byte)(((uint)(uint)((uint)(A) & (uint)(4278190080)) >> (int)(24)));
    oKey[((64) + (4))] = (byte)((uint)(uint)((byte)(B)) & (uint)(255));
    oKey[((64) + (5))] = (byte)(((uint)(uint)((uint)(B) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (6))] = (byte)(((uint)(uint)((uint)(B) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (7))] = (byte)(((uint)(uint)((uint)(B) & (uint)(4278190080)) >> (int)(24)));
    oKey[((64) + (8))] = (byte)((uint)(uint)((byte)(C)) & (uint)(255));
    oKey[((64) + (9))] = (byte)(((uint)(uint)((uint)(C) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (10))] = (byte)(((uint)(uint)((uint)(C) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (11))] = (byte)(((uint)(uint)((uint)(C) & (uint)(4278190080)) >> (int)(24)));
    oKey[((64) + (12))] = (byte)((uint)(uint)((byte)(D)) & (uint)(255));
    oKey[((64) + (13))] = (byte)(((uint)(uint)((uint)(D) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (14))] = (byte)(((uint)(uint)((uint)(D) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (15))] = (byte)(((uint)(uint)((uint)(D) & (uint)(4278190080)) >> (int)(24)));
    return SBMD.__Global.HashMD5(((byte [])(oKey)), (uint)((oKey != null) ? ((int)oKey.Length) : ((int)0)));
   }


  // performs md5-hmac of lots of data
  public static SBUtils.TMessageDigest128 HashMACMD5(System.IO.Stream Stream, byte [] Key, uint Count)
   {
    // Buffer holds 4096 data bytes plus up to 64 padding bytes: a final pass of 4095 bytes pads to
    // 4152, and the length brings it to 4160.
    byte [] Buffer = new byte[4160];
    byte [] NKey = new byte[64];
    byte [] iKey = new byte[64];
    byte [] oKey = new byte[80];
    uint[] M32 = new uint[16];

    // Count 0 means the whole stream from the start. Otherwise reading starts at the current
    // position and is capped at the bytes remaining.
    if (Count == 0) {
      Stream.Position = 0;
      Count = (uint)Stream.Length;
    }
    else Count = SBUtils.__Global.Min((uint)(int)Stream.Length - (uint)(int)Stream.Position, Count);

    uint A = 0;
    uint B = 0;
    uint C = 0;
    uint D = 0;

    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));

    // Same key derivation as the other MD5 paths: digest for keys over 64 bytes, zero-padded copy
    // otherwise.
    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (64)) {
      {
        SBUtils.TMessageDigest128 KeyDigest;KeyDigest = SBMD.__Global.HashMD5(((byte [])(Key)), (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));byte[] Copy;Copy = SBUtils.__Global.DigestToByteArray128(KeyDigest);System.Array.Copy(Copy,0,NKey,0,Copy.Length);
      }
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }

    int LastIndex = ((NKey != null) ? ((int)NKey.Length) : ((int)0)) - 1;
    for (int i = (int)(0); i <= LastIndex; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      oKey[i] = (byte)(NKey[i] ^ 92);
    }

    // ChFilled marks that the iKey block has been placed in front of the first read; Finalized
    // ends the loop once the padded last chunk is compressed.
    bool ChFilled = false;
    bool Finalized = false;
    // Byte length of iKey plus message; it is multiplied by 8 only once, when the padding is
    // written.
    long BitSize = (uint)(Count + ((iKey != null) ? ((int)iKey.Length) : ((int)0)));

    A = (uint)1732584193;
    B = (uint)4023233417;
    C = (uint)2562383102;
    D = (uint)271733878;

    do
    {
      int PaddingSize;
      byte [] Padding;

      // The requested size, not Stream.Read's return value, is taken as the number of bytes read
      // and subtracted from Count.
      if (ChFilled)
      {
        PaddingSize = (int)SBUtils.__Global.Min(4096, Count);
        Stream.Read(Buffer, 0, PaddingSize);
        Count = (uint)((int)Count - PaddingSize);
      }
      else
      {
        // The first pass puts the 64-byte iKey in front and reads at most 4032 message bytes, so
        // the buffer still ends at 4096.
        SBUtils.__Global.Move((System.Array)(iKey), (int)(0), (System.Array)(Buffer), (int)(0), (int)((iKey != null) ? ((int)iKey.Length) : ((int)0)));
        PaddingSize = (int)SBUtils.__Global.Min((uint)(4096 - ((iKey != null) ? ((int)iKey.Length) : ((int)0))), Count);
        Stream.Read(Buffer, ((iKey != null) ? ((int)iKey.Length) : ((int)0)), PaddingSize);
        Count = (uint)((int)Count - PaddingSize);
        PaddingSize = PaddingSize + ((iKey != null) ? ((int)iKey.Length) : ((int)0));
        ChFilled = true;
      }

      // A pass of fewer than 4096 bytes is the last. Example: 64 + 100 = 164 bytes get 0x80 at
      // 164, zeros up to 184, and the length at 184..191, giving three blocks. A pass of exactly
      // 4096 bytes is followed by another, which may read nothing and hold only padding.
      if (PaddingSize < (4096))
      {
        Buffer[PaddingSize] = ((byte)(0x80));
        PaddingSize = PaddingSize + (1);
        while (!(PaddingSize % 64 == 56))
        {
          Buffer[PaddingSize] = ((byte)(0x0));
          PaddingSize = PaddingSize + (1);
        }
        BitSize = BitSize * 8;
        Padding = BitConverter.GetBytes(BitSize);
        SBUtils.__Global.Move((System.Array)(Padding), (int)(0), (System.Array)(Buffer), (int)(PaddingSize), (int)(8));
        PaddingSize = PaddingSize + (8);
        Finalized = true;
      }

      // Every block in Buffer up to PaddingSize, always a multiple of 64, is compressed into the
      // running A–D state.
      int i = 0;
      do
      {
        SBUtils.__Global.Move((System.Array)(Buffer), (int)(i), (System.Array)(M32), (int)(0), (int)(64));
        SBMD.__Global.InternalMD5((uint[])(M32), ref A, ref B, ref C, ref D);
        i = (int)(int)(i + 64);
      }
      while (i != PaddingSize);
    }
    while (!Finalized);

    // Output works as in the other MD5 paths: inner digest low byte first after the opad block,
    // then MD5 of all 80 bytes.
    oKey[((64) + (0))] = (byte)((uint)(uint)((byte)(A)) & (uint)(255));
    oKey[((64) + (1))] = (byte)(((uint)(uint)((uint)(A) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (2))] = (byte)(((uint)(uint)((uint)(A) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (3))] = (byte)(((uint)(uint)((uint)(A) & (uint)(4278190080)) >> (int)(24)));
    oKey[((64) + (4))] = (byte)((uint)(uint)((byte)(B)) & (uint)(255));
    oKey[((64) + (5))] = (byte)(((uint)(uint)((uint)(B) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (6))] = (byte)(((uint)(uint)((uint)(B) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (7))] = (byte)(((uint)(uint)((uint)(B) & (uint)(4278190080)) >> (int)(24)));
    oKey[((64) + (8))] = (byte)((uint)(uint)((byte)(C)) & (uint)(255));
    oKey[((64) + (9))] = (byte)(((uint)(uint)((uint)(C) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (10))] = (byte)(((uint)(uint)((uint)(C) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (11))] = (byte)(((uint)(uint)((uint)(C) & (uint)(4278190080)) >> (int)(24)));
    oKey[((64) + (12))] = (byte)((uint)(uint)((byte)(D)) & (uint)(255));
    oKey[((64) + (13))] = (byte)(((uint)(uint)((uint)(D) & (uint)(65280)) >> (int)(8)));
    oKey[((64) + (14))] = (byte)(((uint)(uint)((uint)(D) & (uint)(16711680)) >> (int)(16)));
    oKey[((64) + (15))] = (byte)(((uint)(uint)((uint)(D) & (uint)(4278190080)) >> (int)(24)));

    return SBMD.__Global.HashMD5(((byte [])(oKey)), (uint)((oKey != null) ? ((int)oKey.Length) : ((int)0)));
  }


  // initialize sha1-hmac context (rfc2104)
  public static void InitializeMACSHA1(ref TMACSHA1Context Context, byte [] Key)
  {
    // Same layout as the MD5 context, except that oKey is 84 bytes: 64 opad bytes plus the 20-byte
    // SHA-1 inner digest.
    Context.Size = (uint)(0);
    if (((Context.Buffer != null) ? ((int)Context.Buffer.Length) : ((int)0)) != (64)) {
      Context.Buffer = new byte[64];
    }
    else {
      SBUtils.__Global.ZeroMemory((System.Array)(Context.Buffer), (int)(0), ((Context.Buffer != null) ? ((int)Context.Buffer.Length) : ((int)0)));
    }
    if (((Context.NKey != null) ? ((int)Context.NKey.Length) : ((int)0)) != (64)) {
      Context.NKey = new byte[64];
    }
    else {
      SBUtils.__Global.ZeroMemory((System.Array)(Context.NKey), (int)(0), ((Context.NKey != null) ? ((int)Context.NKey.Length) : ((int)0)));
    }
    if (((Context.iKey != null) ? ((int)Context.iKey.Length) : ((int)0)) != (64)) {
      Context.iKey = new byte[64];
    }
    if (((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)) != (84)) {
      Context.oKey = new byte[84];
    }
    Context.BufSize = (uint)(0);
    // Keys over 64 bytes become their 20-byte SHA-1 digest followed by zeros.
    if (((int)((Key != null) ? ((int)Key.Length) : ((int)0))) > (64)) {
      {
        SBUtils.TMessageDigest160 KeyDigest;KeyDigest = SBSHA.__Global.HashSHA1(((byte [])(Key)), (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));byte[] Copy;Copy = SBUtils.__Global.DigestToByteArray160(KeyDigest);System.Array.Copy(Copy,0,Context.NKey,0,Copy.Length);
      }
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(Context.NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }
    uint LastIndex = ((uint)(uint)((Context.NKey != null) ? ((int)Context.NKey.Length) : ((int)0)) - ((uint)1));
    for (uint i = (uint)(0); i <= LastIndex; i++) {
      Context.iKey[i] = (byte)(Context.NKey[i] ^ 54);
      Context.oKey[i] = (byte)(Context.NKey[i] ^ 92);
    }
    // Standard SHA-1 initial values A to E; BlockMACSHA1 then absorbs the ipad block into them.
    Context.A = (uint)1732584193;
    Context.B = (uint)4023233417;
    Context.C = (uint)2562383102;
    Context.D = (uint)271733878;
    Context.E = (uint)3285377520;
    BlockMACSHA1((byte [])(Context.iKey), ref Context);
  }



  // sha1-hmac digest (rfc2104)
  public static SBUtils.TMessageDigest160 FinalizeMACSHA1(ref TMACSHA1Context Context)
  {
    byte [] Tail = new byte[128];
    SBUtils.__Global.ZeroMemory((System.Array)(Tail), (int)(0), ((Tail != null) ? ((int)Tail.Length) : ((int)0)));
    // Same bit length as the MD5 path: message bytes plus the 64-byte iKey block, times 8.
    long BitSize = (uint)(Context.Size + ((Context.iKey != null) ? ((int)Context.iKey.Length) : ((int)0))) * 8;

    uint iVector;
    // BufSize + iVector is 56 or 120, where the 8-byte length goes.
    if ((((int)(56)) - ((int)(Context.BufSize))) <= 0) {
      iVector = (uint)(120) - Context.BufSize;
    }
    else {
      iVector = (uint)(56) - Context.BufSize;
    }
    if (Context.BufSize > (0)) {
      SBUtils.__Global.Move((System.Array)(Context.Buffer), (int)(0), (System.Array)(Tail), (int)(0), (int)(Context.BufSize));
    }

    byte[] bitConverterBytes;
    // SHA-1 stores the length big-endian. The high 32 bits go first, and each word's BitConverter
    // bytes are reversed, which gives big-endian order on a little-endian host.
    uint HighBits = (uint)(BitSize >> 32);
    bitConverterBytes = BitConverter.GetBytes(HighBits);
    for (uint i = (uint)(0); i <= 3; i++) {
      Tail[iVector + Context.BufSize + i] = (byte)(bitConverterBytes[3 - i]);
    }

    bitConverterBytes = BitConverter.GetBytes((uint)(BitSize));
    for (uint i = (uint)(0); i <= 3; i++) {
      Tail[iVector + Context.BufSize + 4 + i] = (byte)(bitConverterBytes[3 - i]);
    }

    // The marker goes right after the buffered bytes and cannot overlap the length, which starts
    // at 56 or 120.
    Tail[Context.BufSize] = (byte)(128);
    // FinTail is 64 or 128; a second block is compressed only for 128.
    uint FinTail = Context.BufSize + (uint)(iVector) + 8;

    byte [] Vec = new byte[64];
    SBUtils.__Global.SetLength(ref Vec, 64);
    SBUtils.__Global.Move((System.Array)(Tail), (int)(0), (System.Array)(Vec), (int)(0), (int)(64));
    __Global.BlockMACSHA1((byte [])(Vec), ref Context);

    if (FinTail > (64)) {
      SBUtils.__Global.Move((System.Array)(Tail), (int)(64), (System.Array)(Vec), (int)(0), (int)(64));
      __Global.BlockMACSHA1((byte [])(Vec), ref Context);
    }

    // Each chaining word is written most significant byte first into oKey[64..83], and the outer
    // SHA-1 then runs over all 84 bytes. The context must be re-initialized before another MAC.
    bitConverterBytes = BitConverter.GetBytes(Context.A);
    Context.oKey[((0 + 64))] = (byte)(bitConverterBytes[3]);
    Context.oKey[((1 + 64))] = (byte)(bitConverterBytes[2]);
    Context.oKey[((2 + 64))] = (byte)(bitConverterBytes[1]);
    Context.oKey[((3 + 64))] = (byte)(bitConverterBytes[0]);

    bitConverterBytes = BitConverter.GetBytes(Context.B);
    Context.oKey[((4 + 64))] = (byte)(bitConverterBytes[3]);
    Context.oKey[((5 + 64))] = (byte)(bitConverterBytes[2]);
    Context.oKey[((6 + 64))] = (byte)(bitConverterBytes[1]);
    Context.oKey[((7 + 64))] = (byte)(bitConverterBytes[0]);
    bitConverterBytes = BitConverter.GetBytes(Context.C);
    Context.oKey[((8 + 64))] = (byte)(bitConverterBytes[3]);
    Context.oKey[((9 + 64))] = (byte)(bitConverterBytes[2]);
    Context.oKey[((10 + 64))] = (byte)(bitConverterBytes[1]);
    Context.oKey[((11 + 64))] = (byte)(bitConverterBytes[0]);

    bitConverterBytes = BitConverter.GetBytes(Context.D);
    Context.oKey[((12 + 64))] = (byte)(bitConverterBytes[3]);
    Context.oKey[((13 + 64))] = (byte)(bitConverterBytes[2]);
    Context.oKey[((14 + 64))] = (byte)(bitConverterBytes[1]);
    Context.oKey[((15 + 64))] = (byte)(bitConverterBytes[0]);

    bitConverterBytes = BitConverter.GetBytes(Context.E);
    Context.oKey[((16 + 64))] = (byte)(bitConverterBytes[3]);
    Context.oKey[((17 + 64))] = (byte)(bitConverterBytes[2]);
    Context.oKey[((18 + 64))] = (byte)(bitConverterBytes[1]);
    Context.oKey[((19 + 64))] = (byte)(bitConverterBytes[0]);

    return SBSHA.__Global.HashSHA1(Context.oKey, (uint)((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)));
  }



  // sha1-hmac update (rfc2104)
  public static void HashMACSHA1(ref TMACSHA1Context Context, byte [] Chunk, uint Size)
   {
    // Same buffering as the MD5 update with the index roles swapped: RIdx is the chunk offset
    // after topping up Buffer, and WIdx is the advance over whole blocks.
    uint FreeSpace;
    uint RIdx, WIdx;

    RIdx = (uint)(0);
    // Size is the number of bytes taken from the start of Chunk and must not exceed its length;
    // zero returns at once.
    if (Size == (0)) return;
    Context.Size = (uint)(Context.Size + Size);

    if (Context.BufSize > (0))
    {
      FreeSpace = (uint)((uint)(64) - Context.BufSize);
      // The test is strictly greater, so a chunk that exactly fills Buffer gets it compressed and
      // BufSize returns to 0.
      if (FreeSpace > Size)
      {
        SBUtils.__Global.Move((System.Array)(Chunk), (int)(0), (System.Array)(Context.Buffer), (int)(Context.BufSize), (int)(Size));
        Context.BufSize = (uint)(Context.BufSize + Size);
        return;

      }
      else
      {
        SBUtils.__Global.Move((System.Array)(Chunk), (int)(0), (System.Array)(Context.Buffer), (int)(Context.BufSize), (int)(FreeSpace));
        RIdx = (uint)(RIdx + FreeSpace);
        Size = (uint)(Size - FreeSpace);
        // Buffer is complete here and goes through BlockMACSHA1 directly.
        BlockMACSHA1((byte [])(Context.Buffer), ref Context);
        Context.BufSize = (uint)(0);
      }
    }

    WIdx = (uint)(0);

    // Each whole block is copied to a new 64-byte array before compression. Example: BufSize 50
    // and Size 100 top up 14 bytes, compress one block from offset 14, and leave 22 bytes from
    // offset 78.
    while (Size >= 64)
    {
      byte [] Vec = new byte[0];
      SBUtils.__Global.SetLength(ref Vec, 64);
      SBUtils.__Global.Move((System.Array)(Chunk), (int)(RIdx + WIdx), (System.Array)(Vec), (int)(0), (int)(64));
      __Global.BlockMACSHA1((byte [])(Vec), ref Context);
      WIdx = (uint)(WIdx + 64);
      Size = (uint)(Size - 64);
    }

    // A leftover of under 64 bytes is kept in Buffer for the next call or FinalizeMACSHA1.
    if (Size > (0))
    {
      SBUtils.__Global.Move((System.Array)(Chunk), (int)(RIdx + WIdx), (System.Array)(Context.Buffer), (int)(0), (int)(Size));
      Context.BufSize = Size;
    }
   }


  // performs sha1-hmac of lots of data
  public static SBUtils.TMessageDigest160 HashMACSHA1(System.IO.Stream Stream, byte [] Key, uint Count)
  {
    // Works like the MD5 stream form with a 4160-byte buffer, but compresses each block itself:
    // words are byte-swapped in Buffer and the 80-word schedule W is expanded before InternalSHA1.
    byte [] NKey = new byte[64];
    byte [] iKey = new byte[64];
    byte [] oKey = new byte[84];
    byte [] Buffer = new byte[4160];
    byte [] TempChunk = null;
    uint Temp;

    uint[] W = new uint[80];

    // Count 0 means the whole stream from position 0; otherwise it is capped at the bytes left
    // after the current position.
    if (Count == 0) {
      Stream.Position = 0;
      Count = (uint)Stream.Length;
    }
    else Count = SBUtils.__Global.Min(Count, (uint)(int)Stream.Length - (uint)(int)Stream.Position);

    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));

    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (64)) {
      {
        SBUtils.TMessageDigest160 KeyDigest;KeyDigest = SBSHA.__Global.HashSHA1(((byte [])(Key)), (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));byte[] Copy;Copy = SBUtils.__Global.DigestToByteArray160(KeyDigest);System.Array.Copy(Copy,0,NKey,0,Copy.Length);
      }
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }

    int LastIndex = ((NKey != null) ? ((int)NKey.Length) : ((int)0)) - 1;
    for (int i = (int)(0); i <= LastIndex; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      oKey[i] = (byte)(NKey[i] ^ 92);
    }

    bool ChFilled = false;
    bool Finalized = false;

    long BitSize = 0;

    uint A = (uint)1732584193;
    uint B = (uint)4023233417;
    uint C = (uint)2562383102;
    uint D = (uint)271733878;
    uint E = (uint)3285377520;

    do
    {
      int PaddingSize;

      // Later passes take the byte count from Stream.Read's return value, requesting at most 4096
      // bytes and at most what Count has left.
      if (ChFilled) PaddingSize = Stream.Read(Buffer, 0, (int)SBUtils.__Global.Min(4096, Count));
      else {
        // On the first pass iKey goes first, followed by up to 4032 message bytes. Count is raised
        // by 64 so that subtracting PaddingSize below stays consistent, and BitSize is set from
        // that total.
        SBUtils.__Global.Move((System.Array)(iKey), (int)(0), (System.Array)(Buffer), (int)(0), (int)((iKey != null) ? ((int)iKey.Length) : ((int)0)));
        PaddingSize = (int)SBUtils.__Global.Min((uint)(4096 - ((iKey != null) ? ((int)iKey.Length) : ((int)0))), Count);
        Stream.Read(Buffer, ((iKey != null) ? ((int)iKey.Length) : ((int)0)), PaddingSize);
        PaddingSize = PaddingSize + ((iKey != null) ? ((int)iKey.Length) : ((int)0));
        Count = (uint)(Count + ((iKey != null) ? ((int)iKey.Length) : ((int)0)));
        BitSize = Count;
        ChFilled = true;
      }
      Count = (uint)((int)Count - PaddingSize);

      // A pass of under 4096 bytes is final and gets the 0x80 marker and zeros up to 56 mod 64, as
      // in the MD5 stream form.
      if (PaddingSize < (4096))
      {
        Buffer[PaddingSize] = ((byte)(0x80));
        PaddingSize = PaddingSize + (1);

        while (!(PaddingSize % 64 == 56))
        {
          Buffer[PaddingSize] = ((byte)(0x0));
          PaddingSize = PaddingSize + (1);
        }
        // Each 4-byte group of data and padding is reversed in place, so loading it into W gives
        // big-endian words on a little-endian host.
        SBUtils.__Global.SetLength(ref TempChunk, 4);
        for (uint i = (uint)(0); i < PaddingSize; i = (uint)(i + 4))
        {
          SBUtils.__Global.Move((System.Array)(Buffer), (int)(i), (System.Array)(TempChunk), (int)(0), (int)(4));
          Buffer[i] = (byte)(TempChunk[3]);
          Buffer[i + 1] = (byte)(TempChunk[2]);
          Buffer[i + 2] = (byte)(TempChunk[1]);
          Buffer[i + 3] = (byte)(TempChunk[0]);
        }
        TempChunk = BitConverter.GetBytes(BitSize);
        SBUtils.__Global.Move((System.Array)(TempChunk), (int)(0), (System.Array)(Buffer), (int)(PaddingSize), (int)(8));
        PaddingSize = PaddingSize + (8);
        Finalized = true;
      }
      else {
        // A full 4096-byte pass is swapped the same way and is followed by another pass.
        SBUtils.__Global.SetLength(ref TempChunk, 4);
        for (uint i = (uint)(0); i < PaddingSize; i = (uint)(i + 4))
        {
          SBUtils.__Global.Move((System.Array)(Buffer), (int)(i), (System.Array)(TempChunk), (int)(0), (int)(4));
          Buffer[i] = (byte)(TempChunk[3]);
          Buffer[i + 1] = (byte)(TempChunk[2]);
          Buffer[i + 2] = (byte)(TempChunk[1]);
          Buffer[i + 3] = (byte)(TempChunk[0]);
        }
      }

      // For each 64-byte block the first 16 words of W are loaded, and words 16 to 79 are
      // expanded. Each is the XOR of words j-3, j-8, j-14 and j-16, rotated left by one: the SHA-1
      // message schedule that InternalSHA1 is given.
      int BlockIdx = 0;
      do
      {
        SBUtils.__Global.Move((System.Array)(Buffer), (int)(BlockIdx), (System.Array)(W), (int)(0), (int)(64));
        for (uint j = (uint)(16); j <= 79; j++)
        {
          Temp = (uint)(W[j  - 3] ^ W[j  - 8] ^ W[j  - 14] ^ W[j  - 16]);
          Temp = (uint)((Temp << 1) | (Temp >> 31));
          W[j] = Temp;
        }
        SBSHA.__Global.InternalSHA1((uint[])(W), ref A, ref B, ref C, ref D, ref E);
        BlockIdx += 64;
      }
      while (BlockIdx != PaddingSize);
    }
    while (!Finalized);

    // The chaining words are written low byte first into oKey[64..83], and SHA-1 of the 84 bytes
    // is returned.
    oKey[((0 + 64))] = (byte)((uint)((A)) & (uint)(255));
    oKey[((1 + 64))] = (byte)(((uint)((uint)(A) & (uint)(65280)) >> (int)(8)));
    oKey[((2 + 64))] = (byte)(((uint)((uint)(A) & (uint)(16711680)) >> (int)(16)));
    oKey[((3 + 64))] = (byte)(((uint)((uint)(A) & (uint)(4278190080)) >> (int)(24)));
    oKey[((4 + 64))] = (byte)((uint)((B)) & (uint)(255));
    oKey[((5 + 64))] = (byte)(((uint)((uint)(B) & (uint)(65280)) >> (int)(8)));
    oKey[((6 + 64))] = (byte)(((uint)((uint)(B) & (uint)(16711680)) >> (int)(16)));
    oKey[((7 + 64))] = (byte)(((uint)((uint)(B) & (uint)(4278190080)) >> (int)(24)));
    oKey[((8 + 64))] = (byte)((uint)((C)) & (uint)(255));
    oKey[((9 + 64))] = (byte)(((uint)((uint)(C) & (uint)(65280)) >> (int)(8)));
    oKey[((10 + 64))] = (byte)(((uint)((uint)(C) & (uint)(16711680)) >> (int)(16)));
    oKey[((11 + 64))] = (byte)(((uint)((uint)(C) & (uint)(4278190080)) >> (int)(24)));
    oKey[((12 + 64))] = (byte)((uint)((D)) & (uint)(255));
    oKey[((13 + 64))] = (byte)(((uint)((uint)(D) & (uint)(65280)) >> (int)(8)));
    oKey[((14 + 64))] = (byte)(((uint)((uint)(D) & (uint)(16711680)) >> (int)(16)));
    oKey[((15 + 64))] = (byte)(((uint)((uint)(D) & (uint)(4278190080)) >> (int)(24)));
    oKey[((16 + 64))] = (byte)((uint)((E)) & (uint)(255));
    oKey[((17 + 64))] = (byte)(((uint)((uint)(E) & (uint)(65280)) >> (int)(8)));
    oKey[((18 + 64))] = (byte)(((uint)((uint)(E) & (uint)(16711680)) >> (int)(16)));
    oKey[((19 + 64))] = (byte)(((uint)((uint)(E) & (uint)(4278190080)) >> (int)(24)));

    return SBSHA.__Global.HashSHA1(oKey, (uint)((oKey != null) ? ((int)oKey.Length) : ((int)0)));
  }


  // Update MAC-SHA1
  public static void HashMACSHA1(ref TMACSHA1Context Context, byte [] Chunk, int Offset, int Count)
   {
     // CloneBuffer copies Count bytes at Offset, and the copy's length is passed on as the size.
     byte [] TempChunk = SBUtils.__Global.CloneBuffer(Chunk, Offset, Count);
     HashMACSHA1(ref Context, TempChunk, (uint)(int)((TempChunk != null) ? ((int)TempChunk.Length) : ((int)0)));
   }


  // Calculates sha1-hmac digest of a buffer
  public static SBUtils.TMessageDigest160 HashMACSHA1(byte [] Buffer, byte [] Key)
  {
    // One-shot SHA-1 MAC over the whole Buffer, built like the one-shot MD5 form but with
    // big-endian words and length.
    byte [] Tail = new byte[128];

    uint[] W = new uint[80];
    byte [] NKey = new byte[64];
    byte [] iKey = new byte[64];
    byte [] oKey = new byte[84];
    uint Temp;

    // BufSize is the full array length; FillIdx below is its remainder mod 64.
    uint BufSize = (uint)((Buffer != null) ? ((int)Buffer.Length) : ((int)0));
    SBUtils.__Global.ZeroMemory((System.Array)(Tail), (int)(0), ((Tail != null) ? ((int)Tail.Length) : ((int)0)));
    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));

    // Keys over 64 bytes are replaced by their 20-byte SHA-1 digest; shorter keys are copied into
    // the zeroed NKey.
    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (64)) {
      {
        SBUtils.TMessageDigest160 KeyDigest;KeyDigest = SBSHA.__Global.HashSHA1(((byte [])(Key)), (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));byte[] Copy;Copy = SBUtils.__Global.DigestToByteArray160(KeyDigest);System.Array.Copy(Copy,0,NKey,0,Copy.Length);
      }
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }
    uint LastIndex = (uint)((NKey != null) ? ((int)NKey.Length) : ((int)0)) - 1;
    for (uint i = (uint)(0); i <= LastIndex; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      oKey[i] = (byte)(NKey[i] ^ 92);
    }

    uint A = (uint)1732584193;
    uint B = (uint)4023233417;
    uint C = (uint)2562383102;
    uint D = (uint)271733878;
    uint E = (uint)3285377520;

    // Bit length including the iKey block; a 100-byte buffer gives 1312, FillIdx 36 and
    // PaddingSize 20.
    long BitSize = (uint)(BufSize + ((iKey != null) ? ((int)iKey.Length) : ((int)0))) * 8;
    int FillIdx = (int)(BufSize) % (64);
    int PaddingSize;

    if ((56 - FillIdx) <= 0)
      PaddingSize = 120 - FillIdx;
    else
      PaddingSize = 56 - FillIdx;

    Tail[FillIdx] = ((byte)(0x80));
    SBUtils.__Global.Move((System.Array)(Buffer), (int)(BufSize - FillIdx), (System.Array)(Tail), (int)(0), (int)(FillIdx));

    byte[] bitConverterBytes;
    // The length is written big-endian at PaddingSize + FillIdx, which is 56 or 120, with the high
    // word first.
    uint HighBits = (uint)(BitSize >> 32);
    bitConverterBytes = BitConverter.GetBytes(HighBits);
    for (uint i = (uint)(0); i <= 3; i++) {
      Tail[PaddingSize + FillIdx + i] = (byte)(bitConverterBytes[3 - i]);
    }
    bitConverterBytes = BitConverter.GetBytes((uint)(BitSize));
    for (uint i = (uint)(0); i <= 3; i++) {
      Tail[PaddingSize + FillIdx + 4 + i] = (byte)(bitConverterBytes[3 - i]);
    }

    // ChunkIdx walks iKey, Buffer and Tail exactly as FillIdx does in the MD5 one-shot form. The
    // loop ends at BufSize + PaddingSize + 72, which is 192 for a 100-byte buffer.
    int ChunkIdx = 0;
    do
    {
      if (ChunkIdx == (0))
        SBUtils.__Global.Move((System.Array)(iKey), (int)(0), (System.Array)(W), (int)(0), (int)(64));
      else if (ChunkIdx <= (BufSize))
        SBUtils.__Global.Move((System.Array)(Buffer), (int)(ChunkIdx - 64), (System.Array)(W), (int)(0), (int)(64));
      else if (ChunkIdx <= (BufSize + 64))
        SBUtils.__Global.Move((System.Array)(Tail), (int)(0), (System.Array)(W), (int)(0), (int)(64));
      else
        SBUtils.__Global.Move((System.Array)(Tail), (int)(64), (System.Array)(W), (int)(0), (int)(64));

      // Each of the 16 loaded words has its bytes reversed, turning bytes read in host order into
      // big-endian words on a little-endian host; the schedule is then expanded to 80 words.
      for (uint i = (uint)(0); i <= 15; i++) {
        bitConverterBytes = BitConverter.GetBytes(W[i]);
        W[i] = (uint)(bitConverterBytes[0] << 24 | bitConverterBytes[1] << 16 | bitConverterBytes[2] << 8 | bitConverterBytes[3]);
      }
      for (uint i = (uint)(16); i <= 79; i++) {
        Temp = (uint)(uint)(W[i  - 3] ^ W[i  - 8] ^ W[i  - 14] ^ W[i  - 16]);
        W[i] = (uint)((uint)(Temp << (int)(1)) | (uint)(Temp >> (int)(31)));
      }
      SBSHA.__Global.InternalSHA1((uint[])(W), ref A, ref B, ref C, ref D, ref E);
      ChunkIdx += 64;
    }
    while(ChunkIdx != (BufSize + PaddingSize + 72));

    // The digest words go most significant byte first after the opad block, and the outer SHA-1
    // covers all 84 bytes.
    bitConverterBytes = BitConverter.GetBytes(A);
    oKey[((0 + 64))] = (byte)(bitConverterBytes[3]);
    oKey[((1 + 64))] = (byte)(bitConverterBytes[2]);
    oKey[((2 + 64))] = (byte)(bitConverterBytes[1]);
    oKey[((3 + 64))] = (byte)(bitConverterBytes[0]);
    bitConverterBytes = BitConverter.GetBytes(B);
    oKey[((4 + 64))] = (byte)(bitConverterBytes[3]);
    oKey[((5 + 64))] = (byte)(bitConverterBytes[2]);
    oKey[((6 + 64))] = (byte)(bitConverterBytes[1]);
    oKey[((7 + 64))] = (byte)(bitConverterBytes[0]);
    bitConverterBytes = BitConverter.GetBytes(C);
    oKey[((8 + 64))] = (byte)(bitConverterBytes[3]);
    oKey[((9 + 64))] = (byte)(bitConverterBytes[2]);
    oKey[((10 + 64))] = (byte)(bitConverterBytes[1]);
    oKey[((11 + 64))] = (byte)(bitConverterBytes[0]);
    bitConverterBytes = BitConverter.GetBytes(D);
    oKey[((12 + 64))] = (byte)(bitConverterBytes[3]);
    oKey[((13 + 64))] = (byte)(bitConverterBytes[2]);
    oKey[((14 + 64))] = (byte)(bitConverterBytes[1]);
    oKey[((15 + 64))] = (byte)(bitConverterBytes[0]);
    bitConverterBytes = BitConverter.GetBytes(E);
    oKey[((16 + 64))] = (byte)(bitConverterBytes[3]);
    oKey[((17 + 64))] = (byte)(bitConverterBytes[2]);
    oKey[((18 + 64))] = (byte)(bitConverterBytes[1]);
    oKey[((19 + 64))] = (byte)(bitConverterBytes[0]);

    return SBSHA.__Global.HashSHA1(oKey, (uint)((oKey != null) ? ((int)oKey.Length) : ((int)0)));
  }


  // internal routine
  internal static void BlockMACSHA1(byte [] Buf, ref TMACSHA1Context Context)
   {
    // Shared compression step for the SHA-1 context. It turns one 64-byte block into 16 words with
    // reversed bytes, expands them to the 80-word schedule, and folds the result into Context.A to
    // E. Buf must hold at least 64 bytes; Size and BufSize are not touched.
    byte [] bitConverterBytes;
    byte i;
    uint j;
    uint[] Vec;
    i = (byte)(0);

    Vec = new uint[80];
    SBUtils.__Global.Move((System.Array)(Buf), (int)(0), (System.Array)(Vec), (int)(0), (int)(64));
    // A byte index is enough because the highest index is 79.
    for (i = (byte)(0); i <= 15; i++) {
      bitConverterBytes = BitConverter.GetBytes(Vec[i]);
      Vec[i] = (uint)(bitConverterBytes[0] << 24 | bitConverterBytes[1] << 16 | bitConverterBytes[2] << 8 | bitConverterBytes[3]);
    }
    for (i = (byte)(16); i <= 79; i++) {
      j = (uint)(Vec[i  - 3] ^ Vec[i  - 8] ^ Vec[i  - 14] ^ Vec[i  - 16]);
      Vec[i] = (uint)((j << 1) | (j >> 31));
    }

    SBSHA.__Global.InternalSHA1((uint[])(Vec), ref Context.A, ref Context.B, ref Context.C, ref Context.D, ref Context.E);
   }



  // initialize sha-256-hmac context (rfc2104)
  public static void InitializeMACSHA256(ref TMACSHA256Context Context, byte [] Key)
   {
    byte i;

    // Unlike the MD5 and SHA-1 forms, buffering and padding are left to the SBSHA2 context; this
    // method keeps only the 64-byte outer key and feeds the inner key into Ctx.
    Context.Ctx.Initialize();

    if (((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)) != (64)) {
      Context.oKey = new byte[64];
    }

    byte[] NKey;
    NKey = new byte[64];
    byte[] iKey = new byte[64];
    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));

    byte[] tempBytes;
    // Keys over the 64-byte block become their 32-byte SHA-256 digest, and the rest of NKey stays
    // zero.
    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (64)) {
      SBUtils.TMessageDigest256 KeyDigest;KeyDigest = SBSHA2.__Global.HashSHA256((byte [])(Key), 0, (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));tempBytes = SBUtils.__Global.DigestToByteArray256(KeyDigest);System.Array.Copy(tempBytes,0,NKey,0,tempBytes.Length);
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }
    // iKey is local because once it is hashed into Ctx it is no longer needed; oKey is kept for
    // FinalizeMACSHA256.
    for (i = (byte)(0); i <= 63; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      Context.oKey[i] = (byte)(NKey[i] ^ 92);
    }

    // The SHA-256 state is restarted and then absorbs the full ipad block, so the order
    // Initialize, updates, Finalize must be kept.
    SBSHA2.__Global.InitializeSHA256(ref Context.Ctx);
    SBSHA2.__Global.HashSHA256(ref Context.Ctx, (byte[])(iKey), 0, (uint)((iKey != null) ? ((int)iKey.Length) : ((int)0)));
   }



  // sha-256-hmac digest (rfc2104)
  public static SBUtils.TMessageDigest256 FinalizeMACSHA256(ref TMACSHA256Context Context)
   {
    // Finishes the inner hash over the ipad block and the message; a new context then computes
    // SHA-256 over oKey followed by the 32-byte inner digest.
    SBUtils.TMessageDigest256 TempDigest = SBSHA2.__Global.FinalizeSHA256(ref Context.Ctx);

    TSHA256Context Ctx = new TSHA256Context();
    SBSHA2.__Global.InitializeSHA256(ref Ctx);
    SBSHA2.__Global.HashSHA256(ref Ctx, (byte[])(Context.oKey), 0, (uint)(((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0))));
    SBSHA2.__Global.HashSHA256(ref Ctx, (byte[])(SBUtils.__Global.DigestToByteArray256(TempDigest)), 0, (uint)(32));
    return SBSHA2.__Global.FinalizeSHA256(ref Ctx);
   }



  // updates sha-256-hmac context (rfc2104)
  public static void HashMACSHA256(ref TMACSHA256Context Context, byte [] Chunk, int StartIndex, int Size)
   {
     // Updates pass straight to the inner SHA-256 context; StartIndex and Size select the bytes of
     // Chunk.
     SBSHA2.__Global.HashSHA256(ref Context.Ctx, (byte [])(Chunk), StartIndex, (uint)(Size));
   }

  // initialize sha-512-hmac context (rfc2104)
  public static void InitializeMACSHA512(ref TMACSHA512Context Context, byte [] Key)
   {
    byte i;

    // Same scheme as SHA-256 but with 128-byte blocks: oKey, NKey and iKey are 128 bytes, and the
    // key is hashed only when longer than 128.
    Context.Ctx.Initialize();

    if (((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)) != (128)) {
      Context.oKey = new byte[128];
    }

    byte[] NKey = new byte[128];
    byte[] iKey = new byte[128];
    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));

    byte[] tempBytes;
    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (128)) {
      // A long key becomes its 64-byte SHA-512 digest followed by 64 zeros.
      SBUtils.TMessageDigest512 KeyDigest;KeyDigest = SBSHA2.__Global.HashSHA512((byte [])(Key), 0, (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));tempBytes = SBUtils.__Global.DigestToByteArray512(KeyDigest);System.Array.Copy(tempBytes,0,NKey,0,tempBytes.Length);
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }

    for (i = (byte)(0); i <= 127; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      Context.oKey[i] = (byte)(NKey[i] ^ 92);
    }

    SBSHA2.__Global.InitializeSHA512(ref Context.Ctx);
    SBSHA2.__Global.HashSHA512(ref Context.Ctx, (byte[])(iKey), 0, (uint)((iKey != null) ? ((int)iKey.Length) : ((int)0)));
   }



  // sha-512-hmac digest (rfc2104)
  public static SBUtils.TMessageDigest512 FinalizeMACSHA512(ref TMACSHA512Context Context)
   {
    // The outer hash is SHA-512 over the 128 opad bytes followed by the 64-byte inner digest.
    SBUtils.TMessageDigest512 TempDigest = SBSHA2.__Global.FinalizeSHA512(ref Context.Ctx);

    TSHA512Context Ctx = new TSHA512Context();
    SBSHA2.__Global.InitializeSHA512(ref Ctx);
    SBSHA2.__Global.HashSHA512(ref Ctx, (byte[])(Context.oKey), 0, (uint)(((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0))));
    SBSHA2.__Global.HashSHA512(ref Ctx, (byte[])(SBUtils.__Global.DigestToByteArray512(TempDigest)), 0, (uint)(64));
    return SBSHA2.__Global.FinalizeSHA512(ref Ctx);
   }



  // updates sha-512-hmac context (rfc2104)
  public static void HashMACSHA512(ref TMACSHA512Context Context, byte [] Chunk, int StartIndex, int Size)
   {
     // Updates pass straight to the inner SHA-512 context.
     SBSHA2.__Global.HashSHA512(ref Context.Ctx, (byte [])(Chunk), StartIndex, (uint)(Size));
   }

  // initialize sha-224-hmac context (rfc2104)
  public static void InitializeMACSHA224(ref TMACSHA256Context Context, byte [] Key)
   {
    byte i;

    // SHA-224 reuses the SHA-256 context type and 64-byte block; only the SBSHA2 calls and the
    // digest size differ from InitializeMACSHA256.
    Context.Ctx.Initialize();

    if (((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)) != (64)) {
      Context.oKey = new byte[64];
    }

    byte[] NKey;
    NKey = new byte[64];
    byte[] iKey = new byte[64];
    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));

    byte[] tempBytes;
    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (64)) {
      // A long key becomes its 28-byte SHA-224 digest, leaving 36 zero bytes in NKey.
      SBUtils.TMessageDigest224 KeyDigest;KeyDigest = SBSHA2.__Global.HashSHA224((byte [])(Key), 0, (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));tempBytes = SBUtils.__Global.DigestToByteArray224(KeyDigest);System.Array.Copy(tempBytes,0,NKey,0,tempBytes.Length);
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }
    for (i = (byte)(0); i <= 63; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      Context.oKey[i] = (byte)(NKey[i] ^ 92);
    }

    SBSHA2.__Global.InitializeSHA224(ref Context.Ctx);
    SBSHA2.__Global.HashSHA224(ref Context.Ctx, (byte[])(iKey), 0, (uint)((iKey != null) ? ((int)iKey.Length) : ((int)0)));
   }



  // sha-224-hmac digest (rfc2104)
  public static SBUtils.TMessageDigest224 FinalizeMACSHA224(ref TMACSHA256Context Context)
   {
    // The outer hash covers the 64 opad bytes and the 28-byte inner digest.
    SBUtils.TMessageDigest224 TempDigest = SBSHA2.__Global.FinalizeSHA224(ref Context.Ctx);

    TSHA256Context Ctx = new TSHA256Context();
    SBSHA2.__Global.InitializeSHA224(ref Ctx);
    SBSHA2.__Global.HashSHA224(ref Ctx, (byte[])(Context.oKey), 0, (uint)(((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0))));
    SBSHA2.__Global.HashSHA224(ref Ctx, (byte[])(SBUtils.__Global.DigestToByteArray224(TempDigest)), 0, (uint)(28));
    return SBSHA2.__Global.FinalizeSHA224(ref Ctx);
   }



  // update sha-224-hmac context (rfc2104)
  public static void HashMACSHA224(ref TMACSHA256Context Context, byte [] Chunk, int StartIndex, int Size)
   {
      // Updates pass straight to the inner SHA-224 context.
      SBSHA2.__Global.HashSHA224(ref Context.Ctx, (byte [])(Chunk), StartIndex, (uint)(Size));
   }

  // initialize sha-384-hmac context (rfc2104)
  public static void InitializeMACSHA384(ref TMACSHA512Context Context, byte [] Key)
   {
    byte i;

    // SHA-384 uses the SHA-512 context type with 128-byte blocks, mirroring InitializeMACSHA512.
    Context.Ctx.Initialize();

    if (((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0)) != (128)) {
      Context.oKey = new byte[128];
    }

    byte[] NKey = new byte[128];
    byte[] iKey = new byte[128];
    SBUtils.__Global.ZeroMemory((System.Array)(NKey), (int)(0), ((NKey != null) ? ((int)NKey.Length) : ((int)0)));

    byte[] tempBytes;
    if (((Key != null) ? ((int)Key.Length) : ((int)0)) > (128)) {
      // Long keys become a 48-byte SHA-384 digest followed by 80 zero bytes.
      SBUtils.TMessageDigest384 KeyDigest;KeyDigest = SBSHA2.__Global.HashSHA384((byte [])(Key), 0, (uint)(((Key != null) ? ((int)Key.Length) : ((int)0))));tempBytes = SBUtils.__Global.DigestToByteArray384(KeyDigest);System.Array.Copy(tempBytes,0,NKey,0,tempBytes.Length);
    }
    else {
      SBUtils.__Global.Move((System.Array)(Key), (int)(0), (System.Array)(NKey), (int)(0), (int)((Key != null) ? ((int)Key.Length) : ((int)0)));
    }

    for (i = (byte)(0); i <= 127; i++) {
      iKey[i] = (byte)(NKey[i] ^ 54);
      Context.oKey[i] = (byte)(NKey[i] ^ 92);
    }

    SBSHA2.__Global.InitializeSHA384(ref Context.Ctx);
    SBSHA2.__Global.HashSHA384(ref Context.Ctx, (byte[])(iKey), 0, (uint)((iKey != null) ? ((int)iKey.Length) : ((int)0)));
   }



  // sha-384-hmac digest (rfc2104)
  public static SBUtils.TMessageDigest384 FinalizeMACSHA384(ref TMACSHA512Context Context)
   {
    // The outer hash covers the 128 opad bytes and the 48-byte inner digest.
    SBUtils.TMessageDigest384 TempDigest = SBSHA2.__Global.FinalizeSHA384(ref Context.Ctx);

    TSHA512Context Ctx = new TSHA512Context();
    SBSHA2.__Global.InitializeSHA384(ref Ctx);
    SBSHA2.__Global.HashSHA384(ref Ctx, (byte[])(Context.oKey), 0, (uint)(((Context.oKey != null) ? ((int)Context.oKey.Length) : ((int)0))));
    SBSHA2.__Global.HashSHA384(ref Ctx, (byte[])(SBUtils.__Global.DigestToByteArray384(TempDigest)), 0, (uint)(48));
    return SBSHA2.__Global.FinalizeSHA384(ref Ctx);
   }



  // updates sha-384-hmac context (rfc2104)
  public static void HashMACSHA384(ref TMACSHA512Context Context, byte [] Chunk, int StartIndex, int Size)
   {
     // Updates pass straight to the inner SHA-384 context.
     SBSHA2.__Global.HashSHA384(ref Context.Ctx, (byte [])(Chunk), StartIndex, (uint)(Size));
   }
  }
}
