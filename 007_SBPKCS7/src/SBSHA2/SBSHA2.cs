/*
 * Computes SHA-224, SHA-256, SHA-384 and SHA-512 digests, either in one call or step by step
 * through a context struct. The step-by-step path is Initialize, then any number of Hash calls
 * that feed bytes, then Finalize. Each one-shot overload runs those three steps on a fresh
 * context. Hash keeps partial input in the context's buffer and hands each full block to
 * BlockSHA256 or BlockSHA512, which fold it into the eight chaining words. Finalize appends the
 * 0x80 marker, zero padding and the bit length, hashes the last one or two blocks, and returns the
 * state words byte-reversed. SHA-224 and SHA-384 reuse the 256 and 512 code and keep only the
 * leading words.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBSHA2
{
	#region Records

	/// <summary>
	/// State for a step-by-step SHA-224 or SHA-256 run, with a 64-byte block and 32-bit chaining
	/// words.
	/// </summary>
	public struct TSHA256Context
	{
		/// <summary>
		/// Total bytes passed to HashSHA256 since initialization; FinalizeSHA256 multiplies it by 8
		/// to get the encoded bit length.
		/// </summary>
		public long Size;
		/// <summary>
		/// Holds the tail of the input that has not yet filled a 64-byte block.
		/// </summary>
		public byte[] Buffer;
		/// <summary>
		/// Count of valid bytes at the front of Buffer; it stays between 0 and 63 between calls.
		/// </summary>
		public uint BufSize;
		/// <summary>
		/// Chaining words carried from block to block; the digest is read from them at the end.
		/// </summary>
		public uint A, B, C, D, E, F, G, H;

		/// <summary>
		/// Only allocates Buffer; InitializeSHA224 or InitializeSHA256 is still needed to set Size,
		/// BufSize and the starting words.
		/// </summary>
		public void Initialize()
		{
			Buffer = new byte[64];
		}
	}

	
	/// <summary>
	/// Same layout as the SHA-256 context but with 64-bit chaining words and a 128-byte block, so
	/// BufSize stays between 0 and 127 between calls.
	/// </summary>
	public struct TSHA512Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public ulong A, B, C, D, E, F, G, H;

		public void Initialize()
		{
			Buffer = new byte[128];
		}
	}

	#endregion

	/// <summary>
	/// Holds only static members, so all hashing state lives in the context structs the caller
	/// passes by ref.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/* SHA-224 implementation */
		public static void  InitializeSHA224(ref TSHA256Context Context)
		{
		 // Zeroes an existing 64-byte buffer and allocates a new one when Buffer is null or has
		 // another length, so a context can be reset and reused.
		 Context.Size = 0;
		 if (Context.Buffer == null || Context.Buffer.Length != 64)
		  Context.Buffer = new byte[64];
		 else
		  SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
		 
		 Context.BufSize = 0;
		 // SHA-224 starting words; apart from these and the truncation in FinalizeSHA224, the run
		 // is exactly the SHA-256 code.
		 Context.A = 0xc1059ed8;
		 Context.B = 0x367cd507;
		 Context.C = 0x3070dd17;
		 Context.D = 0xf70e5939;
		 Context.E = 0xffc00b31;
		 Context.F = 0x68581511;
		 Context.G = 0x64f98fa7;
		 Context.H = 0xbefa4fa4;
		}
		
		public static void  HashSHA224(ref TSHA256Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
		 // Updates are identical to SHA-256; only the starting state and the final truncation
		 // differ.
		 HashSHA256(ref Context, Chunk, StartIndex, Size);
		}
		
		public static TMessageDigest224  HashSHA224(byte[] Buffer, int StartIndex, uint Size)
		{
		 TMessageDigest224 result = new TMessageDigest224();
		 TSHA256Context Context = new TSHA256Context();
		 
		 // One-shot form: a fresh context, one update over Size bytes from StartIndex, then
		 // finalization.
		 InitializeSHA224(ref Context);
		 HashSHA224(ref Context, Buffer, StartIndex, Size);
		 result = FinalizeSHA224(ref Context);
		 return result;
		}

		public static TMessageDigest224  FinalizeSHA224(ref TSHA256Context Context)
		{
		 // Takes the full 256-bit result and keeps its first seven 32-bit words, 224 bits.
		 return SHADigest256To224(FinalizeSHA256(ref Context));
		}

		/* SHA-256 implementation */

		public static void  InitializeSHA256(ref TSHA256Context Context)
		{
		 Context.Size = 0;
		 // Zeroes an existing 64-byte buffer and allocates a new one when Buffer is null or has
		 // another length, so a context can be reset and reused.
		 if (Context.Buffer == null || Context.Buffer.Length != 64)
		  Context.Buffer = new byte[64];
		 else
		  SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
		 
		 Context.BufSize = 0;
		 // SHA-256 starting state.
		 Context.A = 0x6A09E667;
		 Context.B = 0xBB67AE85;
		 Context.C = 0x3C6EF372;
		 Context.D = 0xA54FF53A;
		 Context.E = 0x510E527F;
		 Context.F = 0x9B05688C;
		 Context.G = 0x1F83D9AB;
		 Context.H = 0x5BE0CD19;
		}
		
		public static void  HashSHA256(ref TSHA256Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
		 uint ToCopy;
		 // Allocated per call and shared by every block compressed in it; 16 words come from the
		 // block and 48 are expanded.
		 uint[] Schedule = new uint[64]; // message schedule variable
		 
		 // Empty input changes nothing, not even Size.
		 if (Size == 0)
		  return;
		 
		 // Counted before buffering, so Size also covers the bytes that stay in Buffer.
		 Context.Size += Size;
		 
		 // check if there's any data in the buffer
		 if (Context.BufSize > 0)
		 {
		  // amount of free space in the buffer
		  ToCopy = 64 - Context.BufSize;
		  // Example: BufSize 60 and Size 3 give ToCopy 4, which is greater than 3, so the three
		  // bytes are appended, BufSize becomes 63 and no block is hashed. When Size equals ToCopy
		  // the buffer fills exactly and is hashed in the else branch.
		  if (ToCopy > Size)
		  {
		   // move all given data to the buffer
		   SBUtils.__Global.Move(  (byte[])Chunk, StartIndex,  (byte[])Context.Buffer, (int)Context.BufSize, (int)Size);
		   Context.BufSize += Size;
		   return;
		  }
		  else
		  {
		   // move some data to the buffer
		   SBUtils.__Global.Move(  (byte[])Chunk, StartIndex,  (byte[])Context.Buffer, (int)Context.BufSize, (int)ToCopy);
		   // The buffer now holds a complete block and is compressed before any block read
		   // straight from Chunk, which keeps the input order.
		   BlockSHA256(Context.Buffer, 0, ref Context, ref Schedule);
		   Context.BufSize = 0;
		   // With BufSize 60 and Size 10, four bytes top up the buffer, StartIndex moves on by 4
		   // and Size 6 is left for the loop.
		   StartIndex = StartIndex + (int)ToCopy;
		   Size = Size - ToCopy;
		  }
		 }
		 
		 	// hash the data by blocks
		 while(true)
		 {
		  // Full blocks are hashed in place from Chunk without being copied into Buffer.
		  if (Size < 64)
		   break;
		  BlockSHA256(Chunk, StartIndex, ref Context, ref Schedule);
		  StartIndex = StartIndex + 64;
		  Size = Size - 64;
		 }
		 
		 // remember the rest
		 Context.BufSize = Size;
		 // Fewer than 64 bytes remain here; they wait in Buffer for the next update or for
		 // finalization.
		 SBUtils.__Global.Move(  (byte[])Chunk, StartIndex,  (byte[])Context.Buffer, 0, (int)Size);
		}
		
		public static TMessageDigest256  HashSHA256(byte[] Buffer, int StartIndex, uint Size)
		{
		 TMessageDigest256 result = new TMessageDigest256();
		 TSHA256Context Context = new TSHA256Context();
		 
		 // One-shot form: a fresh context, one update over Size bytes from StartIndex, then
		 // finalization.
		 InitializeSHA256(ref Context);
		 HashSHA256(ref Context, Buffer, StartIndex, Size);
		 result = FinalizeSHA256(ref Context);
		 return result;
		}

		public static TMessageDigest256  FinalizeSHA256(ref TSHA256Context Context)
		{
		 TMessageDigest256 result = new TMessageDigest256();
		 byte[] Length;
		 // Room for two blocks, because the 0x80 marker and the 8-byte length may not fit after
		 // the buffered bytes.
		 byte[] Chunk = new byte[128];
		 uint Padding;
		 uint TotalSize;
		 long FullLength;
		 uint uc;
		 uint[] Schedule = new uint[64]; // message schedule variable
		 
		 SBUtils.__Global.ZeroMemory(Chunk, 0, Chunk.Length);
		 Length = new byte[4];
		 
		 // Size counts bytes, but the length field holds bits.
		 FullLength = (long)(Context.Size * 8);
		 // Padding brings BufSize + Padding to 56 or 120, so the 8 length bytes end the first or
		 // the second block. BufSize 10 gives Padding 46 and one block. BufSize 60 makes 56 - 60
		 // negative as an int, so Padding is 60 and two blocks are hashed. BufSize 56 gives 0,
		 // which also takes the two-block branch with Padding 64.
		 if ((int)(56 - Context.BufSize) <= 0)
		  Padding = 120 - Context.BufSize;
		 else
		  Padding = 56 - Context.BufSize;
		 
		 // Chunk was zeroed above, so every byte between the 0x80 marker and the length field
		 // stays zero.
		 if (Context.BufSize > 0)
		  SBUtils.__Global.Move(  (byte[])Context.Buffer, 0,  (byte[])Chunk, 0, (int)Context.BufSize);
		 
		 // Upper 32 bits of the bit length, written big-endian from Chunk[BufSize + Padding]; the
		 // loop puts Length[3], the top byte, first.
		 uc = (uint)(FullLength >> 32);
		 Length[3] = (byte)(uc >> 24);
		 Length[2] = (byte)((uc >> 16) & 0xFF);
		 Length[1] = (byte)((uc >> 8) & 0xFF);
		 Length[0] = (byte)(uc & 0xFF);
		 
		 for(int rol_counter = 3; rol_counter >= 0; rol_counter --)
		 {
		  Chunk[Padding + Context.BufSize + rol_counter] = Length[3 - rol_counter];
		 }
		 
		 // The lower 32 bits fill the next four bytes, which completes the 64-bit big-endian
		 // length field.
		 uc = (uint)(FullLength);
		 Length[3] = (byte)(uc >> 24);
		 Length[2] = (byte)((uc >> 16) & 0xFF);
		 Length[1] = (byte)((uc >> 8) & 0xFF);
		 Length[0] = (byte)(uc & 0xFF);
		 
		 for(int rol_counter = 3; rol_counter >= 0; rol_counter --)
		 {
		  Chunk[Padding + Context.BufSize + 4 + rol_counter] = Length[3 - rol_counter];
		 }
		 
		 // The marker goes right after the last message byte; Padding is at least 1, so it never
		 // lands on the length field.
		 Chunk[Context.BufSize] = 0x80;
		 
		 // Either 64 or 128, which decides whether the second half of Chunk is hashed.
		 TotalSize = Context.BufSize + Padding + 8;
		 
		 // These calls change the chaining words, so the context must be initialized again before
		 // it is reused.
		 BlockSHA256(Chunk, 0, ref Context, ref Schedule);
		 if (TotalSize > 64)
		  BlockSHA256(Chunk, 64, ref Context, ref Schedule);
		 
		 // Each state word is emitted with its bytes reversed, because Length[0] holds the low
		 // byte and is shifted to the top; 0x6A09E667 would become 0x67E6096A.
		 Length[3] = (byte)(Context.A >> 24);
		 Length[2] = (byte)((Context.A >> 16) & 0xFF);
		 Length[1] = (byte)((Context.A >> 8) & 0xFF);
		 Length[0] = (byte)(Context.A & 0xFF);
		 result.A1 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 Length[3] = (byte)(Context.B >> 24);
		 Length[2] = (byte)((Context.B >> 16) & 0xFF);
		 Length[1] = (byte)((Context.B >> 8) & 0xFF);
		 Length[0] = (byte)(Context.B & 0xFF);
		 result.B1 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 Length[3] = (byte)(Context.C >> 24);
		 Length[2] = (byte)((Context.C >> 16) & 0xFF);
		 Length[1] = (byte)((Context.C >> 8) & 0xFF);
		 Length[0] = (byte)(Context.C & 0xFF);
		 result.C1 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 Length[3] = (byte)(Context.D >> 24);
		 Length[2] = (byte)((Context.D >> 16) & 0xFF);
		 Length[1] = (byte)((Context.D >> 8) & 0xFF);
		 Length[0] = (byte)(Context.D & 0xFF);
		 result.D1 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 Length[3] = (byte)(Context.E >> 24);
		 Length[2] = (byte)((Context.E >> 16) & 0xFF);
		 Length[1] = (byte)((Context.E >> 8) & 0xFF);
		 Length[0] = (byte)(Context.E & 0xFF);
		 // Words E to H go into the second group of result fields, A2 to D2.
		 result.A2 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 Length[3] = (byte)(Context.F >> 24);
		 Length[2] = (byte)((Context.F >> 16) & 0xFF);
		 Length[1] = (byte)((Context.F >> 8) & 0xFF);
		 Length[0] = (byte)(Context.F & 0xFF);
		 result.B2 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 Length[3] = (byte)(Context.G >> 24);
		 Length[2] = (byte)((Context.G >> 16) & 0xFF);
		 Length[1] = (byte)((Context.G >> 8) & 0xFF);
		 Length[0] = (byte)(Context.G & 0xFF);
		 result.C2 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 Length[3] = (byte)(Context.H >> 24);
		 Length[2] = (byte)((Context.H >> 16) & 0xFF);
		 Length[1] = (byte)((Context.H >> 8) & 0xFF);
		 Length[0] = (byte)(Context.H & 0xFF);
		 result.D2 = (uint)(((uint)Length[0] << 24) | ((uint)Length[1] << 16) | ((uint)Length[2] << 8) | (uint)Length[3]);
		 
		 return result;
		}

		/* SHA-384 implementation */

		public static void  InitializeSHA384(ref TSHA512Context Context)
		{
		 Context.Size = 0;
		 // Zeroes an existing 128-byte buffer and allocates a new one when Buffer is null or has
		 // another length.
		 if (Context.Buffer == null || Context.Buffer.Length != 128)
		  Context.Buffer = new byte[128];
		 else
		  SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
		 
		 Context.BufSize = 0;
		 // SHA-384 starting state; updates and finalization run the SHA-512 code.
		 Context.A = 0xcbbb9d5dc1059ed8;
		 Context.B = 0x629a292a367cd507;
		 Context.C = 0x9159015a3070dd17;
		 Context.D = 0x152fecd8f70e5939;
		 Context.E = 0x67332667ffc00b31;
		 Context.F = 0x8eb44a8768581511;
		 Context.G = 0xdb0c2e0d64f98fa7;
		 Context.H = 0x47b5481dbefa4fa4;
		}
		
		public static void  HashSHA384(ref TSHA512Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
		 // Updates are identical to SHA-512; only the starting state and the final truncation
		 // differ.
		 HashSHA512(ref Context, Chunk, StartIndex, Size);
		}
		
		public static TMessageDigest384  HashSHA384(byte[] Buffer, int StartIndex, uint Size)
		{
		 TMessageDigest384 result = new TMessageDigest384();
		 TSHA512Context Context = new TSHA512Context();
		 
		 // One-shot form: a fresh context, one update, then finalization.
		 InitializeSHA384(ref Context);
		 HashSHA384(ref Context, Buffer, StartIndex, Size);
		 result = FinalizeSHA384(ref Context);
		 return result;
		}

		public static TMessageDigest384  FinalizeSHA384(ref TSHA512Context Context)
		{
		 TMessageDigest512 Tmp;
		 TMessageDigest384 Digest;
		 
		 // Keeps the first six of the eight 64-bit words, 384 bits; Tmp.C2 and Tmp.D2 are dropped.
		 Tmp = FinalizeSHA512(ref Context);
		 Digest.A = Tmp.A1;
		 Digest.B = Tmp.B1;
		 Digest.C = Tmp.C1;
		 Digest.D = Tmp.D1;
		 Digest.E = Tmp.A2;
		 Digest.F = Tmp.B2;

		 return Digest;
		}

		/* SHA-512 implementation */

		public static void  InitializeSHA512(ref TSHA512Context Context)
		{
		 Context.Size = 0;
		 // Zeroes an existing 128-byte buffer and allocates a new one when Buffer is null or has
		 // another length.
		 if (Context.Buffer == null || Context.Buffer.Length != 128)
		  Context.Buffer = new byte[128];
		 else
		  SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
		 
		 Context.BufSize = 0;
		 // SHA-512 starting state.
		 Context.A = 0x6a09e667f3bcc908;
		 Context.B = 0xbb67ae8584caa73b;
		 Context.C = 0x3c6ef372fe94f82b;
		 Context.D = 0xa54ff53a5f1d36f1;
		 Context.E = 0x510e527fade682d1;
		 Context.F = 0x9b05688c2b3e6c1f;
		 Context.G = 0x1f83d9abfb41bd6b;
		 Context.H = 0x5be0cd19137e2179;
		}
		
		public static void  HashSHA512(ref TSHA512Context Context, byte[] Chunk, int StartIndex, uint Size)
		{
		 uint ToCopy;
		 // 80 entries: 16 words from the 128-byte block plus 64 expanded ones.
		 ulong[] Schedule = new ulong[80]; // message schedule variable
		 
		 // Empty input changes nothing, not even Size.
		 if (Size == 0)
		  return;
		 
		 Context.Size += Size;
		 
		 // check if there's any data in the buffer
		 if (Context.BufSize > 0)
		 {
		  // amount of free space in the buffer
		  ToCopy = 128 - Context.BufSize;
		  // Same buffering as HashSHA256 with a 128-byte block. Example: BufSize 100 and Size 50
		  // give ToCopy 28, so the buffer is filled and hashed and 22 bytes go on to the loop.
		  if (ToCopy > Size)
		  {
		   // move all given data to the buffer
		   SBUtils.__Global.Move(  (byte[])Chunk, StartIndex,  (byte[])Context.Buffer, (int)Context.BufSize, (int)Size);
		   Context.BufSize += Size;
		   return;
		  }
		  else
		  {
		   // move some data to the buffer
		   SBUtils.__Global.Move(  (byte[])Chunk, StartIndex,  (byte[])Context.Buffer, (int)Context.BufSize, (int)ToCopy);
		   BlockSHA512(Context.Buffer, 0, ref Context, ref Schedule);
		   Context.BufSize = 0;
		   StartIndex = StartIndex + (int)ToCopy;
		   Size = Size - ToCopy;
		  }
		 }
		 
		 // hash the data by blocks
		 while(true)
		 {
		  // Full 128-byte blocks are hashed in place from Chunk.
		  if (Size < 128)
		   break;
		  BlockSHA512(Chunk, StartIndex, ref Context, ref Schedule);
		  StartIndex = StartIndex + 128;
		  Size = Size - 128;
		 }
		 
		 // remember the rest
		 Context.BufSize = Size;
		 // Fewer than 128 bytes remain; they wait in Buffer.
		 SBUtils.__Global.Move(  (byte[])Chunk, StartIndex,  (byte[])Context.Buffer, 0, (int)Size);
		}
		
		public static TMessageDigest512  HashSHA512(byte[] Buffer, int StartIndex, uint Size)
		{
		 TMessageDigest512 result = new TMessageDigest512();
		 TSHA512Context Context = new TSHA512Context();
		 
		 // One-shot form: a fresh context, one update, then finalization.
		 InitializeSHA512(ref Context);
		 HashSHA512(ref Context, Buffer, StartIndex, Size);
		 result = FinalizeSHA512(ref Context);
		 return result;
		}

		public static TMessageDigest512  FinalizeSHA512(ref TSHA512Context Context)
		{
		 TMessageDigest512 result = new TMessageDigest512();
		 byte[] Length;
		 // Two 128-byte blocks of room for the 0x80 marker and the 16-byte length field.
		 byte[] Chunk = new byte[256];
		 uint Padding;
		 uint TotalSize;
		 long Lo, Hi;
		 ulong[] Schedule = new ulong[80]; // message schedule variable
		 
		 SBUtils.__Global.ZeroMemory(Chunk, 0, Chunk.Length);
		 Length = new byte[16];
		 
		 // Low 64 bits of the bit length; the multiply shifts the top three bits of Size out, and
		 // Hi recovers them below.
		 Lo = Context.Size * 8;
		 // Padding brings BufSize + Padding to 112 or 240, so the 16 length bytes end a block.
		 // BufSize 100 gives Padding 12 and one block. BufSize 120 makes 112 - 120 negative, so
		 // Padding is 120 and TotalSize is 256, two blocks.
		 if ((int)(112 - Context.BufSize) <= 0)
		  Padding = 240 - Context.BufSize;
		 else
		  Padding = 112 - Context.BufSize;
		 
		 if (Context.BufSize > 0)
		  SBUtils.__Global.Move(  (byte[])Context.Buffer, 0,  (byte[])Chunk, 0, (int)Context.BufSize);
		 
		 // High 64 bits of the 128-bit bit length, the three bits of Size that Size * 8 loses; the
		 // ulong cast makes the shift logical.
		 Hi = (long)((ulong)Context.Size >> 61);
		 Length[7] = (byte)(Hi >> 56);
		 Length[6] = (byte)((Hi >> 48) & 0xFF);
		 Length[5] = (byte)((Hi >> 40) & 0xFF);
		 Length[4] = (byte)((Hi >> 32) & 0xFF);
		 Length[3] = (byte)((Hi >> 24) & 0xFF);
		 Length[2] = (byte)((Hi >> 16) & 0xFF);
		 Length[1] = (byte)((Hi >> 8) & 0xFF);
		 Length[0] = (byte)(Hi & 0xFF);
		 
		 // Written big-endian: the loop places Length[7], the top byte, at the lowest index.
		 for(int rol_counter = 7; rol_counter >= 0; rol_counter --)
		 {
		  Chunk[Padding + Context.BufSize + rol_counter] = Length[7 - rol_counter];
		 }
		 
		 
		 // The low 64 bits fill the next 8 bytes, which completes the 16-byte length field.
		 Hi = Lo;
		 Length[7] = (byte)(Hi >> 56);
		 Length[6] = (byte)((Hi >> 48) & 0xFF);
		 Length[5] = (byte)((Hi >> 40) & 0xFF);
		 Length[4] = (byte)((Hi >> 32) & 0xFF);
		 Length[3] = (byte)((Hi >> 24) & 0xFF);
		 Length[2] = (byte)((Hi >> 16) & 0xFF);
		 Length[1] = (byte)((Hi >> 8) & 0xFF);
		 Length[0] = (byte)(Hi & 0xFF);
		 
		 for(int rol_counter = 7; rol_counter >= 0; rol_counter --)
		 {
		  Chunk[Padding + Context.BufSize + 8 + rol_counter] = Length[7 - rol_counter];
		 }
		 
		 // Padding is at least 1 here as well, so the marker never overlaps the length field.
		 Chunk[Context.BufSize] = 0x80;
		 
		 // Either 128 or 256, which decides whether the second block is hashed.
		 TotalSize = Context.BufSize + Padding + 16;
		 
		 // These calls change the chaining words, so the context must be initialized again before
		 // it is reused.
		 BlockSHA512(Chunk, 0, ref Context, ref Schedule);
		 if (TotalSize > 128)
		  BlockSHA512(Chunk, 128, ref Context, ref Schedule);
		 
		 // Each word is emitted byte-reversed, as in FinalizeSHA256, into A1 to D1 and then A2 to
		 // D2, and cast to long.
		 Length[7] = (byte)(Context.A >> 56);
		 Length[6] = (byte)((Context.A >> 48) & 0xFF);
		 Length[5] = (byte)((Context.A >> 40) & 0xFF);
		 Length[4] = (byte)((Context.A >> 32) & 0xFF);
		 Length[3] = (byte)((Context.A >> 24) & 0xFF);
		 Length[2] = (byte)((Context.A >> 16) & 0xFF);
		 Length[1] = (byte)((Context.A >> 8) & 0xFF);
		 Length[0] = (byte)(Context.A & 0xFF);
		 result.A1 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 Length[7] = (byte)(Context.B >> 56);
		 Length[6] = (byte)((Context.B >> 48) & 0xFF);
		 Length[5] = (byte)((Context.B >> 40) & 0xFF);
		 Length[4] = (byte)((Context.B >> 32) & 0xFF);
		 Length[3] = (byte)((Context.B >> 24) & 0xFF);
		 Length[2] = (byte)((Context.B >> 16) & 0xFF);
		 Length[1] = (byte)((Context.B >> 8) & 0xFF);
		 Length[0] = (byte)(Context.B & 0xFF);
		 result.B1 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 Length[7] = (byte)(Context.C >> 56);
		 Length[6] = (byte)((Context.C >> 48) & 0xFF);
		 Length[5] = (byte)((Context.C >> 40) & 0xFF);
		 Length[4] = (byte)((Context.C >> 32) & 0xFF);
		 Length[3] = (byte)((Context.C >> 24) & 0xFF);
		 Length[2] = (byte)((Context.C >> 16) & 0xFF);
		 Length[1] = (byte)((Context.C >> 8) & 0xFF);
		 Length[0] = (byte)(Context.C & 0xFF);
		 result.C1 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 Length[7] = (byte)(Context.D >> 56);
		 Length[6] = (byte)((Context.D >> 48) & 0xFF);
		 Length[5] = (byte)((Context.D >> 40) & 0xFF);
		 Length[4] = (byte)((Context.D >> 32) & 0xFF);
		 Length[3] = (byte)((Context.D >> 24) & 0xFF);
		 Length[2] = (byte)((Context.D >> 16) & 0xFF);
		 Length[1] = (byte)((Context.D >> 8) & 0xFF);
		 Length[0] = (byte)(Context.D & 0xFF);
		 result.D1 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 Length[7] = (byte)(Context.E >> 56);
		 Length[6] = (byte)((Context.E >> 48) & 0xFF);
		 Length[5] = (byte)((Context.E >> 40) & 0xFF);
		 Length[4] = (byte)((Context.E >> 32) & 0xFF);
		 Length[3] = (byte)((Context.E >> 24) & 0xFF);
		 Length[2] = (byte)((Context.E >> 16) & 0xFF);
		 Length[1] = (byte)((Context.E >> 8) & 0xFF);
		 Length[0] = (byte)(Context.E & 0xFF);
		 result.A2 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 Length[7] = (byte)(Context.F >> 56);
		 Length[6] = (byte)((Context.F >> 48) & 0xFF);
		 Length[5] = (byte)((Context.F >> 40) & 0xFF);
		 Length[4] = (byte)((Context.F >> 32) & 0xFF);
		 Length[3] = (byte)((Context.F >> 24) & 0xFF);
		 Length[2] = (byte)((Context.F >> 16) & 0xFF);
		 Length[1] = (byte)((Context.F >> 8) & 0xFF);
		 Length[0] = (byte)(Context.F & 0xFF);
		 result.B2 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 Length[7] = (byte)(Context.G >> 56);
		 Length[6] = (byte)((Context.G >> 48) & 0xFF);
		 Length[5] = (byte)((Context.G >> 40) & 0xFF);
		 Length[4] = (byte)((Context.G >> 32) & 0xFF);
		 Length[3] = (byte)((Context.G >> 24) & 0xFF);
		 Length[2] = (byte)((Context.G >> 16) & 0xFF);
		 Length[1] = (byte)((Context.G >> 8) & 0xFF);
		 Length[0] = (byte)(Context.G & 0xFF);
		 result.C2 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 Length[7] = (byte)(Context.H >> 56);
		 Length[6] = (byte)((Context.H >> 48) & 0xFF);
		 Length[5] = (byte)((Context.H >> 40) & 0xFF);
		 Length[4] = (byte)((Context.H >> 32) & 0xFF);
		 Length[3] = (byte)((Context.H >> 24) & 0xFF);
		 Length[2] = (byte)((Context.H >> 16) & 0xFF);
		 Length[1] = (byte)((Context.H >> 8) & 0xFF);
		 Length[0] = (byte)(Context.H & 0xFF);
		 result.D2 = (long)(((ulong)Length[0] << 56) | ((ulong)Length[1] << 48) | ((ulong)Length[2] << 40) | ((ulong)Length[3] << 32) | ((ulong)Length[4] << 24) | ((ulong)Length[5] << 16) | ((ulong)Length[6] << 8) | (ulong)Length[7]);
		 
		 
		 return result;
		}

		 #region Constants

  /// <summary>
  /// Round constants, one added per round of BlockSHA256 by index, so the table needs exactly 64
  /// entries.
  /// </summary>
  internal static readonly uint[] SHA256K = new uint[] {0x428A2F98, 0x71374491, 0xB5C0FBCF, 0xE9B5DBA5, 0x3956C25B, 0x59F111F1, 0x923F82A4, 0xAB1C5ED5,
										0xD807AA98, 0x12835B01, 0x243185BE, 0x550C7DC3, 0x72BE5D74, 0x80DEB1FE, 0x9BDC06A7, 0xC19BF174,
										0xE49B69C1, 0xEFBE4786, 0x0FC19DC6, 0x240CA1CC, 0x2DE92C6F, 0x4A7484AA, 0x5CB0A9DC, 0x76F988DA,
										0x983E5152, 0xA831C66D, 0xB00327C8, 0xBF597FC7, 0xC6E00BF3, 0xD5A79147, 0x06CA6351, 0x14292967,
										0x27B70A85, 0x2E1B2138, 0x4D2C6DFC, 0x53380D13, 0x650A7354, 0x766A0ABB, 0x81C2C92E, 0x92722C85,
										0xA2BFE8A1, 0xA81A664B, 0xC24B8B70, 0xC76C51A3, 0xD192E819, 0xD6990624, 0xF40E3585, 0x106AA070,
										0x19A4C116, 0x1E376C08, 0x2748774C, 0x34B0BCB5, 0x391C0CB3, 0x4ED8AA4A, 0x5B9CCA4F, 0x682E6FF3,
										0x748F82EE, 0x78A5636F, 0x84C87814, 0x8CC70208, 0x90BEFFFA, 0xA4506CEB, 0xBEF9A3F7, 0xC67178F2
									};

  /// <summary>
  /// Round constants for BlockSHA512, one per round, so the table needs exactly 80 entries.
  /// </summary>
  internal static readonly ulong[] SHA512K = new ulong[] {
  							0x428A2F98D728AE22, 0x7137449123EF65CD, 0xB5C0FBCFEC4D3B2F, 0xE9B5DBA58189DBBC,
  							0x3956C25BF348B538, 0x59F111F1B605D019, 0x923F82A4AF194F9B, 0xAB1C5ED5DA6D8118,
							0xD807AA98A3030242, 0x12835B0145706FBE, 0x243185BE4EE4B28C, 0x550C7DC3D5FFB4E2,
							0x72BE5D74F27B896F, 0x80DEB1FE3B1696B1, 0x9BDC06A725C71235, 0xC19BF174CF692694,
							0xE49B69C19EF14AD2, 0xEFBE4786384F25E3, 0x0FC19DC68B8CD5B5, 0x240CA1CC77AC9C65,
							0x2DE92C6F592B0275, 0x4A7484AA6EA6E483, 0x5CB0A9DCBD41FBD4, 0x76F988DA831153B5,
							0x983E5152EE66DFAB, 0xA831C66D2DB43210, 0xB00327C898FB213F, 0xBF597FC7BEEF0EE4,
							0xC6E00BF33DA88FC2, 0xD5A79147930AA725, 0x06CA6351E003826F, 0x142929670A0E6E70,
							0x27B70A8546D22FFC, 0x2E1B21385C26C926, 0x4D2C6DFC5AC42AED, 0x53380D139D95B3DF,
							0x650A73548BAF63DE, 0x766A0ABB3C77B2A8, 0x81C2C92E47EDAEE6, 0x92722C851482353B,
							0xA2BFE8A14CF10364, 0xA81A664BBC423001, 0xC24B8B70D0F89791, 0xC76C51A30654BE30,
							0xD192E819D6EF5218, 0xD69906245565A910, 0xF40E35855771202A, 0x106AA07032BBD1B8,
							0x19A4C116B8D2D0C8, 0x1E376C085141AB53, 0x2748774CDF8EEB99, 0x34B0BCB5E19B48A8,
							0x391C0CB3C5C95A63, 0x4ED8AA4AE3418ACB, 0x5B9CCA4F7763E373, 0x682E6FF3D6B2B8A3,
							0x748F82EE5DEFB2FC, 0x78A5636F43172F60, 0x84C87814A1F0AB72, 0x8CC702081A6439EC,
							0x90BEFFFA23631E28, 0xA4506CEBDE82BDE9, 0xBEF9A3F7B2C67915, 0xC67178F2E372532B,
							0xCA273ECEEA26619C, 0xD186B8C721C0C207, 0xEADA7DD6CDE0EB1E, 0xF57D4F7FEE6ED178,
							0x06F067AA72176FBA, 0x0A637DC5A2C898A6, 0x113F9804BEF90DAE, 0x1B710B35131C471B,
							0x28DB77F523047D84, 0x32CAAB7B40C72493, 0x3C9EBE0A15C9BEBC, 0x431D67C49C100D4C,
							0x4CC5D4BECB3E42B6, 0x597F299CFC657E2A, 0x5FCB6FAB3AD6FAEC, 0x6C44198C4A475817
							};

		#endregion

		#region Routines

		/// <summary>
		/// Copies the first seven words field by field; D2, the eighth, is not carried over.
		/// </summary>
		internal static TMessageDigest224  SHADigest256To224(TMessageDigest256 Digest)
		{
		 TMessageDigest224 result = new TMessageDigest224();
		 TMessageDigest256 temp;

		 temp = Digest; result.A1 = temp.A1;
		 temp = Digest; result.B1 = temp.B1;
		 temp = Digest; result.C1 = temp.C1;
		 temp = Digest; result.D1 = temp.D1;
		 temp = Digest; result.A2 = temp.A2;
		 temp = Digest; result.B2 = temp.B2;
		 temp = Digest; result.C2 = temp.C2;
		 return result;
		}

		/// <summary>
		/// Compresses the 64 bytes at Buf[StartIndex] into the chaining words of Context. Schedule
		/// is scratch space from the caller and needs at least 64 entries.
		/// </summary>
		internal static void  BlockSHA256(byte[] Buf, int StartIndex, ref TSHA256Context Context, ref uint[] Schedule)
		{
		 int i;
		 uint A, B, C, D, E, F, G, H, T1, T2;
		 
		 // 64-byte schedule
		 for(i = 0; i <= 15; i ++)
		  Schedule[i] = SBUtils.__Global.SwapUInt32(Buf, StartIndex + i * 4);
		 
		 // Each later word mixes four earlier ones: rotations and a shift of word i-2, word i-7,
		 // rotations and a shift of word i-15, and word i-16, all added modulo 2^32. Pairs such as
		 // >> 17 | << 15 form 32-bit right rotations.
		 for(i = 16; i <= 63; i ++)
		 {
		  Schedule[i] = (uint)(
		  					(((Schedule[i - 2] >> 17) | (Schedule[i - 2] << 15)) ^ ((Schedule[i - 2] >> 19) | (Schedule[i - 2] << 13)) ^ (Schedule[i - 2] >> 10)) +
		  					Schedule[i - 7] +
		  					(((Schedule[i - 15] >> 7) | (Schedule[i - 15] << 25)) ^ ((Schedule[i - 15] >> 18) | (Schedule[i - 15] << 14)) ^ (Schedule[i - 15] >> 3)) +
		  					Schedule[i - 16]
		  				   );
		 }
		 
		 // Working copies; the context changes only after all 64 rounds are done.
		 A = Context.A;
		 B = Context.B;
		 C = Context.C;
		 D = Context.D;
		 E = Context.E;
		 F = Context.F;
		 G = Context.G;
		 H = Context.H;
		 
		 for(i = 0; i <= 63; i ++)
		 {
		  T1 = H;
		  // Rotations of E by 6, 11 and 25, then a choose step that takes bits of F where E is 1
		  // and bits of G where E is 0.
		  T1 += (((E >> 6) | (E << 26)) ^ ((E >> 11) | (E << 21)) ^ ((E >> 25) | (E << 7)));
		  T1 += (E & F) ^ ((~E) & G);
		  T1 += SHA256K[i];
		  T1 += Schedule[i];
		  
		  // Rotations of A by 2, 13 and 22, plus the bitwise majority of A, B and C.
		  T2 = (uint)(((A >> 2) | (A << 30)) ^ ((A >> 13) | (A << 19)) ^ ((A >> 22) | (A << 10)));
		  T2 += (A & B) ^ (A & C) ^ (B & C);
		  
		  // Every word moves down one place; only E and A take newly computed values.
		  H = G;
		  G = F;
		  F = E;
		  E = D + T1;
		  D = C;
		  C = B;
		  B = A;
		  A = T1 + T2;
		 }
		 
		 // Adding the block result to the previous state, wrapping modulo 2^32, chains the blocks
		 // together.
		 Context.A = Context.A + A;
		 Context.B = Context.B + B;
		 Context.C = Context.C + C;
		 Context.D = Context.D + D;
		 Context.E = Context.E + E;
		 Context.F = Context.F + F;
		 Context.G = Context.G + G;
		 Context.H = Context.H + H;
		}
		
		/// <summary>
		/// Compresses the 128 bytes at Buffer[StartIndex] into Context; Schedule needs at least 80
		/// entries.
		/// </summary>
		internal static void  BlockSHA512(byte[] Buffer, int StartIndex, ref TSHA512Context Context, ref ulong[] Schedule)
		{
		 int i;
		 ulong A, B, C, D, E, F, G, H, T1, T2;
		 
		 // 128-byte schedule
		 for(i = 0; i <= 15; i ++)
		  Schedule[i] = (ulong)SBUtils.__Global.SwapInt64(Buffer, StartIndex + i * 8);
		 
		 // Same expansion as SHA-256 with 64-bit words: rotations by 19 and 61 and a shift by 6 of
		 // word i-2, and rotations by 1 and 8 and a shift by 7 of word i-15.
		 for(i = 16; i <= 79; i ++)
		 {
		  Schedule[i] = (ulong)(
		  					(((Schedule[i - 2] >> 19) | (Schedule[i - 2] << 45)) ^ ((Schedule[i - 2] >> 61) | (Schedule[i - 2] << 3)) ^ (Schedule[i - 2] >> 6)) +
		  					Schedule[i - 7] +
		  					(((Schedule[i - 15] >> 1) | (Schedule[i - 15] << 63)) ^ ((Schedule[i - 15] >> 8) | (Schedule[i - 15] << 56)) ^ (Schedule[i - 15] >> 7)) +
		  					Schedule[i - 16]
		  				   );
		 }

		 // Working copies; the context changes only after all 80 rounds are done.
		 A = Context.A;
		 B = Context.B;
		 C = Context.C;
		 D = Context.D;
		 E = Context.E;
		 F = Context.F;
		 G = Context.G;
		 H = Context.H;

		 for(i = 0; i <= 79; i ++)
		 {
		  T1 = H;
		  // Rotations of E by 14, 18 and 41, then the choose step on E, F and G.
		  T1 += (((E >> 14) | (E << 50)) ^ ((E >> 18) | (E << 46)) ^ ((E >> 41) | (E << 23)));
		  T1 += (E & F) ^ ((~E) & G);
		  T1 += SHA512K[i];
		  T1 += Schedule[i];
		  
		  // Rotations of A by 28, 34 and 39, plus the majority of A, B and C.
		  T2 = (ulong)(((A >> 28) | (A << 36)) ^ ((A >> 34) | (A << 30)) ^ ((A >> 39) | (A << 25)));
		  T2 += (A & B) ^ (A & C) ^ (B & C);
		  
		  H = G;
		  G = F;
		  F = E;
		  E = D + T1;
		  D = C;
		  C = B;
		  B = A;
		  A = T1 + T2;
		 }
		 
		 // Adding the result to the previous state, wrapping modulo 2^64, chains the blocks
		 // together.
		 Context.A = Context.A + A;
		 Context.B = Context.B + B;
		 Context.C = Context.C + C;
		 Context.D = Context.D + D;
		 Context.E = Context.E + E;
		 Context.F = Context.F + F;
		 Context.G = Context.G + G;
		 Context.H = Context.H + H;
		}

		#endregion
	}
	/// <summary>
	/// Empty subclass, so every static member can also be reached through Unit.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	// SBSHA2 - SHA-2 implementation
	public class Unit : __Global
	{
	}
}
