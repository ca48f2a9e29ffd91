/*
 * Computes SHA-1 digests of byte data that can arrive in pieces. A TSHA1Context holds five
 * chaining words, a 64-byte buffer of bytes not yet processed, and the total byte count.
 * InitializeSHA1 resets the context. The HashSHA1 update overloads pass each full 64-byte block to
 * ProcessBlockSHA1, and FinalizeSHA1 pads the remainder, processes one or two last blocks and
 * returns the words byte-swapped. Calls go initialize, then any number of updates, then finalize;
 * the one-shot HashSHA1 overloads run that whole sequence. InternalSHA1 runs the same rounds on an
 * 80-word schedule the caller has already expanded.
 */
namespace SBSerpent {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class Unit : __Global {};
}

namespace SBSHA {
using System;
using System.Runtime.InteropServices;

using SBUtils;


 
	// SHA-1(Secure Hash Algorithm) is a cryptographic hash algorithm published by the United States Government.
	// It is used to verify message integrity & digital signatures. SHA-1 produces a 160-bit message digest and is
	// considered to be stronger than MD5.


public struct TSHA1Context {
	/// <summary>
	/// Total bytes fed so far; FinalizeSHA1 multiplies it by 8 to get the bit length it appends.
	/// </summary>
	public long Size;
	/// <summary>
	/// Buffer holds pending bytes of a block not yet complete, and BufSize counts them (0 to 63
	/// between calls); LChunk is scratch space for the 80-word schedule.
	/// </summary>
	public byte[] Buffer;
	public uint[] LChunk;
	public uint BufSize;
	public uint A, B, C, D, E;

	/// <summary>
	/// Arrays are reference types, so copies of this struct share these same arrays.
	/// </summary>
	public void Initialize() {
		Buffer = new byte[64];
		LChunk = new uint[80];
	}
}


[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class __Global {


 /// <summary>
 /// Reads the 64 bytes at Index as sixteen words, expands them to 80, runs four 20-round stages and
 /// adds the result into the context. Chunk must hold at least Index+64 bytes.
 /// </summary>
 internal static void ProcessBlockSHA1(byte[] Chunk, int Index, ref TSHA1Context Context){
	 uint temp;
	 uint A, B, C, D, E;
	 int t;
	 A = Context.A;
	 B = Context.B;
	 C = Context.C;
	 D = Context.D;
	 E = Context.E;
	 // InitializeSHA1 does not allocate LChunk, so this lets a context that never had Initialize()
	 // called still work.
	 if (Context.LChunk == null || Context.LChunk.Length != 80) Context.LChunk = new uint[80];


	 for (t = 0; t <= 15; t++) {
		 // Big-endian: bytes 01 02 03 04 give the word 0x01020304.
		 Context.LChunk[t] = (uint) ((uint)Chunk[Index + t * 4] << 24) ^ ((uint) Chunk[Index + t * 4 + 1] << 16) ^ (uint) (Chunk[Index + t * 4 + 2] << 8) ^ (uint) Chunk[Index + t * 4 + 3];
	 }


    for (t = 16; t <= 79; t++) {
		 temp = Context.LChunk[t - 3] ^ Context.LChunk[t - 8] ^ Context.LChunk[t - 14] ^ Context.LChunk[t - 16];
		 // A rotate left by one bit.
		 Context.LChunk[t] = (temp << 1) ^ (temp >> 31);
	 }

	 for (t = 0; t <= 19; t++) {
		 // Each round rotates A left by 5 and adds E, the schedule word, the stage function and
		 // the stage constant. The registers then shift down, with B rotated left by 30 going into
		 // C.
		 temp = ((A << 5) | (A >> 27)) + E + Context.LChunk[t];
		 temp = temp + ((B & C) | (~B & D)) + (uint)((uint)1518500249);
		 E = D;
		 D = C;
		 C = (B << 30) | (B >> 2);
		 B = A;
		 A = temp;
	 }

	 for (t = 20; t <= 39; t++) {
		 temp = ((A << 5) | (A >> 27)) + E + Context.LChunk[t];
		 temp = temp + (B ^ C ^ D) + (uint)((uint)1859775393);
		 E = D;
		 D = C;
		 C = (B << 30) | (B >> 2);
		 B = A;
		 A = temp;
	 }

	 for (t = 40; t <= 59; t++) {
		 temp = ((A << 5) | (A >> 27)) + E + Context.LChunk[t];
		 temp = temp + ((B & C) | (B & D) | (C & D)) + (uint)((uint)2400959708);
		 E = D;
		 D = C;
		 C = (B << 30) | (B >> 2);
		 B = A;
		 A = temp;
	 }

	 for (t = 60; t <= 79; t++) {
		 temp = ((A << 5) | (A >> 27)) + E + Context.LChunk[t];
		 temp = temp + (B ^ C ^ D) + (uint) ((uint)3395469782);
		 E = D;
		 D = C;
		 C = (B << 30) | (B >> 2);
		 B = A;
		 A = temp;
	 }

	 // Adding rather than assigning chains this block onto all earlier ones.
	 Context.A += A;
	 Context.B += B;
	 Context.C += C;
	 Context.D += D;
	 Context.E += E;
 }


 /// <summary>
 /// Same rounds as ProcessBlockSHA1, but with no expansion: Chunk must already hold all 80 words.
 /// The five chaining words are updated in place through ref.
 /// </summary>
 public static void InternalSHA1(uint[] Chunk, ref uint A, ref uint B, ref uint C, ref uint D, ref uint E)
 {
		uint A1, B1, C1, D1, E1;
		uint temp;
		int t;
		 A1 = A;
		 B1 = B;
		 C1 = C;
		 D1 = D;
		 E1 = E;


		 for (t = 0; t <= 19; t++) {
			 temp = ((A << 5) | (A >> 27)) + E + Chunk[t];
			 temp = temp + ((B & C) | (~B & D)) + (uint)((uint)1518500249);
			 E = D;
			 D = C;
			 C = (B << 30) | (B >> 2);
			 B = A;
			 A = temp;
		 }

		 for (t = 20; t <= 39; t++) {
			 temp = ((A << 5) | (A >> 27)) + E + Chunk[t];
			 temp = temp + (B ^ C ^ D) + (uint)((uint)1859775393);
			 E = D;
			 D = C;
			 C = (B << 30) | (B >> 2);
			 B = A;
			 A = temp;
		 }

		 for (t = 40; t <= 59; t++) {
			 temp = ((A << 5) | (A >> 27)) + E + Chunk[t];
			 temp = temp + ((B & C) | (B & D) | (C & D)) + (uint)((uint)2400959708);
			 E = D;
			 D = C;
			 C = (B << 30) | (B >> 2);
			 B = A;
			 A = temp;
		 }

		 for (t = 60; t <= 79; t++) {
			 temp = ((A << 5) | (A >> 27)) + E + Chunk[t];
			 temp = temp + (B ^ C ^ D) + (uint)((uint)3395469782);
			 E = D;
			 D = C;
			 C = (B << 30) | (B >> 2);
			 B = A;
			 A = temp;
		 }

		 A += A1;
		 B += B1;
		 C += C1;
		 D += D1;
		 E += E1;
 }


public static void InitializeSHA1(ref TSHA1Context Context)
{
		Context.Size = (long)(0L << 32 | 0L);
		// An existing 64-byte buffer is cleared and reused.
		if(Context.Buffer == null || Context.Buffer.Length != 64) Context.Buffer = new byte[64];
		else SBUtils.__Global.ZeroMemory(Context.Buffer, 0, Context.Buffer.Length);
		Context.BufSize = 0;

		Context.A = SBUtils.__Global.GetC1();
		Context.B = 0xEFCDAB89;
		Context.C = 0x98BADCFE;
		Context.D = 0x10325476;
		Context.E = SBUtils.__Global.GetC2();
}

public static void HashSHA1(ref TSHA1Context Context, byte[] Chunk, uint Index, uint Size)
{





	uint Len;
	uint I;

	if (Size == 0) return;

	// Counted before any buffering, so the final bit length covers every byte.
	Context.Size += Size;

	// Example: with 10 bytes pending and Size 100, Len is 54. Those bytes complete the buffer,
	// which is processed, and the remaining 46 bytes go through the loop below.
	if (Context.BufSize > 0) {
		 Len = 64 - Context.BufSize;
		 // Too few bytes to fill the buffer, so they are only appended. If Len equals Size, the
		 // buffer fills exactly and is processed.
		 if (Len > Size) {
			 SBUtils.__Global.Move(Chunk, (int)Index, Context.Buffer, (int)Context.BufSize, (int)Size);

			 Context.BufSize += Size;
			 return;
		 } else {
			 SBUtils.__Global.Move(Chunk, (int)Index, Context.Buffer, (int)Context.BufSize, (int)Len);

			 Index += Len;
			 Size -= Len;
			 ProcessBlockSHA1(Context.Buffer, 0, ref Context);
			 Context.BufSize = 0;
		 }
	}

	I = 0;
	while (true) {
		if (Size < 64) {
			break;
		}
		// Full blocks are hashed straight from the caller's array without copying.
		ProcessBlockSHA1(Chunk, (int) (Index + I), ref Context);
		I += 64;
		Size -= 64;
 }

	// Store the rest of the data in the buffer
	if (Size > 0) {
		 SBUtils.__Global.Move(Chunk, (int) (Index + I), Context.Buffer, 0, (int) Size);
		 Context.BufSize = Size;
	}
}

public static void HashSHA1(ref TSHA1Context Context, byte[] Chunk, uint Size) => HashSHA1(ref Context, Chunk, 0, Size);

/// <summary>
/// A null Chunk counts as empty, so the context is left unchanged.
/// </summary>
public static void HashSHA1(ref TSHA1Context Context, byte[] Chunk) => HashSHA1(ref Context, Chunk, (uint)(Chunk != null ? Chunk.Length : 0));

public static TMessageDigest160 HashSHA1(byte[] Buffer, uint Size)
{
	TSHA1Context Context = new TSHA1Context();

	InitializeSHA1(ref Context);
	HashSHA1(ref Context, Buffer, Size);
	return FinalizeSHA1(ref Context);
}

/// <summary>
/// A null Buffer gives the digest of empty input.
/// </summary>
public static TMessageDigest160 HashSHA1(byte[] Buffer) => HashSHA1(Buffer, (uint)(Buffer != null ? Buffer.Length : 0));


public static TMessageDigest160 FinalizeSHA1(ref TSHA1Context Context)
{
	// Two blocks of room for when the pending bytes leave no space for the 8-byte length.
	var buf1 = new byte[128];
	SBUtils.__Global.ZeroMemory(buf1, 0, buf1.Length);

	uint I, Len;
	long BitLen_2 = Context.Size * 8;
	// Len is the count of padding bytes before the length. BufSize 20 gives Len 36, with the
	// length at 56..63 and one block. BufSize 60 gives Len 60, with the length at 120..127 and two
	// blocks.
	if ((int)(56 - Context.BufSize) <= 0) Len = (uint)(120 - Context.BufSize); else Len = (uint)(56 - Context.BufSize);

	if (Context.BufSize > 0) SBUtils.__Global.Move(Context.Buffer, 0, buf1, 0, (int)Context.BufSize);
	// Append length in the last 8 bytes
	var tmpbig = (uint)(BitLen_2 >> 32);
	buf1[Len + Context.BufSize + 0] = (byte)(tmpbig >> 24);
	buf1[Len + Context.BufSize + 1] = (byte)(tmpbig >> 16);
	buf1[Len + Context.BufSize + 2] = (byte)(tmpbig >> 8);
	buf1[Len + Context.BufSize + 3] = (byte)(tmpbig);
	tmpbig = (uint)(BitLen_2);
	buf1[Len + Context.BufSize + 4] = (byte)(tmpbig >> 24);
	buf1[Len + Context.BufSize + 5] = (byte)(tmpbig >> 16);
	buf1[Len + Context.BufSize + 6] = (byte)(tmpbig >> 8);
	buf1[Len + Context.BufSize + 7] = (byte)(tmpbig);
	// The 0x80 marker follows the data directly; the zeroed array supplies the rest of the
	// padding.
	buf1[Context.BufSize] = 0x80;
	I = Context.BufSize + Len + 8;

	ProcessBlockSHA1(buf1, 0, ref Context);
	if (I > 64) {
		ProcessBlockSHA1(buf1, 64, ref Context);
	}

	// Do final shufling:
	TMessageDigest160 sha1 = new TMessageDigest160();


	// Reverses the byte order of each word, so 0x01234567 becomes 0x67452301.
	sha1.A = (((Context.A & 0xFF) << 24) | ((Context.A & 0xFF00) << 8) | ((Context.A & 0xFF0000) >> 8) | ((Context.A & 0xFF000000) >> 24));
	sha1.B = (((Context.B & 0xFF) << 24) | ((Context.B & 0xFF00) << 8) | ((Context.B & 0xFF0000) >> 8) | ((Context.B & 0xFF000000) >> 24));
	sha1.C = (((Context.C & 0xFF) << 24) | ((Context.C & 0xFF00) << 8) | ((Context.C & 0xFF0000) >> 8) | ((Context.C & 0xFF000000) >> 24));
	sha1.D = (((Context.D & 0xFF) << 24) | ((Context.D & 0xFF00) << 8) | ((Context.D & 0xFF0000) >> 8) | ((Context.D & 0xFF000000) >> 24));
	sha1.E = (((Context.E & 0xFF) << 24) | ((Context.E & 0xFF00) << 8) | ((Context.E & 0xFF0000) >> 8) | ((Context.E & 0xFF000000) >> 24));

	return sha1;
}
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class Unit : __Global {}
}
