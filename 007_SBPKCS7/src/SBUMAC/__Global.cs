/*
 * Computes a keyed message-authentication tag in stages: NH hashes message bytes in 32-byte blocks
 * against a derived key, Poly_Hash folds 64-bit NH results into accumulators modulo 2^64-59, and
 * IP_Short or IP_Long reduces 64-bit values by an inner product modulo 2^36-5 into 4-byte
 * big-endian words. KDF expands a key by AES-encrypting counter blocks and feeds both NH_Init and
 * PDF_Init. PDF_gen_XOR then XORs an AES-encrypted nonce into the tag buffer, reusing the last
 * encryption when the nonce repeats. An NH context is set up by NH_Init, fed by NH_Update and
 * closed by NH_Final, which also resets it. The number of parallel streams is UMAC_OutputLen / 4,
 * for output lengths 4, 8, 12 or 16.
 */
using System;
using System.Linq;
using SBAES;
using SBUtils;

namespace SBUMAC
{
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
	    /// <summary>
	    /// Sizes in bytes; HASH_BUF_BYTES is the NH buffer in TNHContext.Data and L1_PAD_BOUNDARY
	    /// is the multiple a final partial block is zero-padded to.
	    /// </summary>
	    public const int AES_BLOCK_LEN = 16;
		public const int UMAC_KEY_LEN = 16;
		public const int L1_KEY_LEN = 1024;
		public const int L1_KEY_SHIFT = 16;
		public const int L1_PAD_BOUNDARY = 32;
		public const int HASH_BUF_BYTES = 64;
		internal const int sizeof_UINT64 = 8;
		internal const int sizeof_UINT32 = 4;
		/// <summary>
		/// Modulus for IP_Reduce_P36; because 2^36 ≡ 5 mod p36, high bits can be folded down by
		/// multiplying them by 5.
		/// </summary>
		internal const ulong p36 = 0x0000000FFFFFFFFB; /* 2^36 -   5 */
		/// <summary>
		/// Mask of the low 36 bits (2^36 - 1), used to split a value for that fold.
		/// </summary>
		internal const ulong m36 = 0x0000000FFFFFFFFF; /* ((UINT64) p36) - 1    */
		/// <summary>
		/// Modulus for Poly64 and IP_Long; 2^64 ≡ 59 mod p64, which is why the constant 59 appears
		/// in the carry handling.
		/// </summary>
		internal const ulong p64 = 0xFFFFFFFFFFFFFFC5; /* 2^64 -  59 */
		/// <summary>
		/// Reads the little-endian 32-bit word at word index Idx, so byte offset is Idx * 4; bytes
		/// 01 02 03 04 give 0x04030201.
		/// </summary>
		internal static uint Get_UINT32(byte[] Buf, int Idx)
		{
			Idx *= 4;
			return (uint)(Buf[Idx + 0] | (Buf[Idx + 1] << 8) | (Buf[Idx + 2] << 16) | (Buf[Idx + 3] << 24));
		}

		/// <summary>
		/// Offset is a byte position and Idx a word count from it, letting NH read key and data at
		/// byte offsets that are not multiples of 4.
		/// </summary>
		internal static uint Get_UINT32(byte[] Buf, int Offset, int Idx)
		{
			Idx = Offset + (Idx * 4);
			return (uint)(Buf[Idx + 0] | (Buf[Idx + 1] << 8) | (Buf[Idx + 2] << 16) | (Buf[Idx + 3] << 24));
		}

		

		/// <summary>
		/// Writes V little-endian at word index Idx (byte Idx * 4); the inverse of Get_UINT32.
		/// </summary>
		internal static void Save_UINT32(ref byte[] Res, int Idx, uint V)
    {
		    Idx *= 4;
			Res[Idx + 0] = (byte)(V & 0xFF);
			Res[Idx + 1] = (byte)((V & 0xFF00) >> 8);
			Res[Idx + 2] = (byte)((V & 0xFF0000) >> 16);
			Res[Idx + 3] = (byte)((V & 0xFF000000) >> 24);
		}

		


		/// <summary>
		/// Writes the same little-endian layout as Save_UINT32; PDF_gen_XOR uses it to store nonce
		/// words into the context.
		/// </summary>
		internal static void SaveNonce_UINT32(ref byte[] Res, int Idx, uint V)
    {
		    Idx *= 4;
			Res[Idx] = (byte)(V & 0xFF);
			Res[Idx+1] = (byte)((V & 0xFF00) >> 8);
			Res[Idx+2] = (byte)((V & 0xFF0000) >> 16);
			Res[Idx+3] = (byte)((V & 0xFF000000) >> 24);
		}
		
		/// <summary>
		/// Little-endian 64-bit read at word index Idx, byte offset Idx * 8.
		/// </summary>
		internal static ulong Get_UINT64(byte[] Buf, int Idx)
		{
			Idx *= 8;
			return (ulong)( (ulong)Buf[Idx + 0] | ((ulong)Buf[Idx + 1] << 8) | ((ulong)Buf[Idx + 2] << 16) | ((ulong)Buf[Idx + 3] << 24) | ((ulong)Buf[Idx + 4] << 32) | ((ulong)Buf[Idx + 5] << 40) | ((ulong)Buf[Idx + 6] << 48) | ((ulong)Buf[Idx + 7] << 56) );
		}

		/// <summary>
		/// Little-endian 64-bit write at word index Idx; NH results and CRC input are laid out with
		/// it.
		/// </summary>
		internal static void Save_UINT64(ref byte[] Res, int Idx, ulong V)
    {
		    Idx *= 8;
			Res[Idx + 0] = (byte)(V & 0x00000000000000FF);
			Res[Idx + 1] = (byte)((V & 0x000000000000FF00) >> 8);
			Res[Idx + 2] = (byte)((V & 0x0000000000FF0000) >> 16);
			Res[Idx + 3] = (byte)((V & 0x00000000FF000000) >> 24);
			Res[Idx + 4] = (byte)((V & 0x000000FF00000000) >> 32);
			Res[Idx + 5] = (byte)((V & 0x0000FF0000000000) >> 40);
			Res[Idx + 6] = (byte)((V & 0x00FF000000000000) >> 48);
			Res[Idx + 7] = (byte)((V & 0xFF00000000000000) >> 56);
    }

    /// <summary>
    /// A null array yields a CRC over zero bytes.
    /// </summary>
    internal static uint CRC32(byte[] Arr)
    {
	    return SBCRC.__Global.CRC32(Arr, 0, Arr?.Length ?? 0);
    }

    /// <summary>
    /// Serialises each element as 8 little-endian bytes before the CRC, so the checksum depends on
    /// this byte order rather than memory layout.
    /// </summary>
    internal static uint CRC32(ulong[] Arr)
    {
			uint Result;
		byte[] Buf = null;
	    int Len;
			int RetVal;

	    Len = (Arr?.Length ?? 0) * 8;
			SBUtils.__Global.SetLength(ref Buf, Len);
			for (RetVal = 0; RetVal <= (Arr?.Length ?? 0) - 1; ++RetVal)
				Save_UINT64(ref Buf, RetVal, Arr[RetVal]);

			Result = SBCRC.__Global.CRC32(Buf, 0, Len);
			Buf = null;
			return Result;
    }

    /// <summary>
    /// Same as the ulong overload with 4 bytes per element.
    /// </summary>
    internal static uint CRC32(uint[] Arr)
    {
			uint Result;
		byte[] Buf = null;
	    int Len;
			int RetVal;

	    Len = (Arr?.Length ?? 0) * 4;
			SBUtils.__Global.SetLength(ref Buf, Len);
			for (RetVal = 0; RetVal <= (Arr?.Length ?? 0) - 1; ++RetVal)
				Save_UINT32(ref Buf, RetVal, Arr[RetVal]);

			Result = SBCRC.__Global.CRC32(Buf, 0, Len);
			Buf = null;
			return Result;
    }

    /// <summary>
    /// Writes V big-endian, and unlike Save_UINT32 StartIndex is a byte position, not a word index;
    /// the final tag words are stored this way.
    /// </summary>
    internal static void STORE_UINT32_REVERSED(ref byte[] Arr, int StartIndex, uint V)
    {
			Arr[StartIndex+3] = (byte)(V & 0xFF);
			Arr[StartIndex+2] = (byte)((V & 0xFF00) >> 8);
			Arr[StartIndex+1] = (byte)((V & 0xFF0000) >> 16);
			Arr[StartIndex] = (byte)((V & 0xFF000000) >> 24);
    }

    /// <summary>
    /// Unsigned three-way compare returning 1, 0 or -1; Poly64 uses a result below 0 to detect that
    /// an addition wrapped past 2^64.
    /// </summary>
    internal static int Cmp64(ulong V1, ulong V2)
    {
		if (V1 > V2)
			return (1);
		else if (V1 == V2)
			return (0);
		else
			return (-1);

    }

		/// <summary>
		/// Copies all of Src to the start of Dst; Dst must be at least as long, and a null Src
		/// copies nothing.
		/// </summary>
		internal static void Copy_Array(ref byte[] Dst, byte[] Src)
    {
			int RetVal;

			for (RetVal = 0; RetVal <= (Src?.Length ?? 0) - 1; ++RetVal)
				Dst[RetVal] = Src[RetVal];
    }

		/// <summary>
		/// Copies the first Qnt bytes of Src into Dst from StartIndex; Qnt of zero or less copies
		/// nothing.
		/// </summary>
		internal static void Copy_Array(ref byte[] Dst, int StartIndex, byte[] Src, int Qnt)
		{
			int RetVal;

			for (RetVal = 0; RetVal <= Qnt - 1; ++RetVal)
				Dst[StartIndex + RetVal] = Src[RetVal];
    }

		internal static void Copy_Array(ref byte[] Dst, int OffsetDst, byte[] Src, int OffsetSrc, int Qnt)
		{
			int RetVal;

			for (RetVal = 0; RetVal <= Qnt - 1; ++RetVal)
				Dst[OffsetDst + RetVal] = Src[OffsetSrc + RetVal];
		}

		internal static void Copy_Array(ref ulong[] Dst, ulong[] Src)
    {
			int RetVal;

			for (RetVal = 0; RetVal <= (Src?.Length ?? 0) - 1; ++RetVal)
				Dst[RetVal] = Src[RetVal];
    }

		/// <summary>
		/// Zeroes nBytes bytes from OffsetDst; NH_Final uses it to pad a partial block.
		/// </summary>
		internal static void Clear_Array(ref byte[] Dst, int OffsetDst, int nBytes)
    {
			int RetVal;

			for (RetVal = 0; RetVal <= nBytes - 1; ++RetVal)
				Dst[RetVal + OffsetDst] = 0;
		}

		internal static void Clear_Array(ref byte[] Dst)
    {
			int RetVal;

			for (RetVal = 0; RetVal <= (Dst?.Length ?? 0) - 1; ++RetVal)
				Dst[RetVal] = 0;
		}

		/// <summary>
		/// Returns A mod B by binary long division; B must be non-zero, and A = 100, B = 7 ends
		/// with Result 2.
		/// </summary>
		internal static ulong Calc_MOD(ulong A, ulong B)
    {
			ulong Current;
			int Count;
			int C1 = HASH_BUF_BYTES;
			ulong Result = 0ul;

			Current = A;
			var stop = C1;
			for (Count = 1; Count <= stop; ++Count)
			{
				// Long-division remainder: 64 steps, one per bit of A, each shifting in the next
				// bit from the top. The subtraction runs when Result is at least B, so the
				// remainder always stays below B.
				Result = (Result << 1) | ((Current >> 63) & 1);
				if (Result >= B)
					Result = (Result - B);
				Current <<= 1;
			}
			return Result;
    }

		/// <summary>
		/// Both operands are widened before multiplying, so the full product fits: (2^32-1)^2 is
		/// below 2^64.
		/// </summary>
		internal static ulong Mult64(uint V1, uint V2)
    {
			return (ulong)(V1) * (ulong)(V2);
    }

		/// <summary>
		/// Fills nBytes of OutBuf by AES-encrypting 16-byte counter blocks with Key: byte 7 holds
		/// Idx and byte 15 a counter starting at 1, all other bytes zero.
		/// </summary>
		internal static void KDF(ref byte[] OutBuf, uint[] Key, int Idx, int nBytes)
    {
			byte[] InBuf = new byte[16];
			byte[] GeneratedData = new byte[16];
			int Count;
	    int OutPos;

	    int I;

			for (Count = 0; Count <= (InBuf?.Length ?? 0) - 1; ++Count)
				InBuf[Count] = 0;
			Count = 1;
			OutPos = 0;
			I = 15;
			// Idx and Count are each cast to one byte, so Idx separates key uses (0 for PDF_Init,
			// 1 for NH_Init) and the counter wraps after 255 blocks.
			InBuf[7] = (byte)(Idx);
			InBuf[I] = (byte)(Count);
			// For nBytes = 40, counters 1 and 2 give 32 bytes and counter 3 supplies the final 8
			// bytes below.
			while (nBytes >= 16)
			{
				SBAES.__Global.Encrypt128(InBuf, Key, out GeneratedData);
				Copy_Array(ref OutBuf, OutPos, GeneratedData as byte[], 16);
				++Count;
				OutPos += 16;
				InBuf[I] = (byte)(Count);
				nBytes -= 16;
			}
			// A trailing partial block encrypts the current counter and copies only the needed
			// bytes; nBytes of 0 produces nothing.
			if (nBytes > 0)
			{
				SBAES.__Global.Encrypt128(InBuf, Key, out GeneratedData);
				Copy_Array(ref OutBuf, OutPos, GeneratedData as byte[], nBytes);
			}
    }

		// PDF (PseudoRandom Function) seeds

		internal static void PDF_Init(ref TPDFContext Ctx, uint[] PRF_Key)
    {
	    byte[] key = null;
			// Tmp is the 16-byte AES key taken from the first KDF output.
			byte[] Tmp = new byte[AES_BLOCK_LEN];

	    SBUtils.__Global.SetLength(ref key, Tmp?.Length ?? 0);
	    KDF(ref key, PRF_Key, 0, 16);
			Copy_Array(ref Tmp, key);
			// Ctx.PRF_Key holds the expanded encryption key that PDF_gen_XOR uses for every nonce.
			SBAES.__Global.ExpandKeyForEncryption128(Tmp, out Ctx.PRF_Key);
			// Clearing the nonce and encrypting it right after keeps Ctx.Cache matched to
			// Ctx.Nonce, which PDF_gen_XOR relies on when it decides whether to re-encrypt.
			Clear_Array(ref Ctx.Nonce);

			SBAES.__Global.Encrypt128(Ctx.Nonce, Ctx.PRF_Key, out Ctx.Cache);

			key = null;
    }

		/// <summary>
		/// XORs part of AES(PRF_Key, nonce) into the first UMAC_OutputLen bytes of Buf; only the
		/// first 8 nonce bytes count, shorter nonces are zero-padded, and other output lengths
		/// leave Buf unchanged.
		/// </summary>
		internal static void PDF_gen_XOR(ref TPDFContext Ctx, byte[] Nonce, ref byte[] Buf, int UMAC_OutputLen)
    {
	    byte FinalMask;
	    byte[] Tmp4 = null;
			byte[] Tmp8 = null;
	    int Index;

			SBUtils.__Global.SetLength(ref Tmp4, 4);
			SBUtils.__Global.SetLength(ref Tmp8, 8);
			Clear_Array(ref Tmp8);
			Copy_Array(ref Tmp8, 0, Nonce, (int)SBUtils.__Global.Min(Tmp8?.Length ?? 0, Nonce?.Length ?? 0));

			// FinalMask picks how many low bits of nonce byte 7 select a slice of the cached
			// block: two bits for 4-byte output (four 4-byte slices), one bit for 8-byte output
			// (two 8-byte slices), none for longer outputs.
			if (UMAC_OutputLen == 4)
				FinalMask = 0x03;
			else
				if (UMAC_OutputLen == 8)
					FinalMask = 0x01;
				else
					if (UMAC_OutputLen > 8)
						FinalMask = 0x00;
					else
						FinalMask = 0x00;

			// Example: output 4 and nonce byte 7 = 0x0E give Index 2, so cache bytes 8 to 11 are
			// used.
			if (FinalMask != 0)
				Index = Tmp8[7] & FinalMask;
			else
				Index = 0;

			// Tmp4 is nonce bytes 4 to 7, with the selector bits cleared in Tmp4[3], which is byte
			// 7; nonces differing only in those bits map to the same AES input.
			Save_UINT32(ref Tmp4, 0, Get_UINT32(Tmp8, 1));
			Tmp4[3] = (byte)(Tmp4[3] & ~FinalMask);

			// Re-encrypts only when the masked nonce differs from the cached one, so consecutive
			// nonces sharing a block cost one AES call; Ctx.Nonce bytes 8 to 15 stay zero from
			// PDF_Init.
			if ((Get_UINT32(Tmp4, 0) != Get_UINT32(Ctx.Nonce as byte[], 1)) || (Get_UINT32(Tmp8, 0) != Get_UINT32(Ctx.Nonce as byte[], 0)))
			{
				SaveNonce_UINT32(ref Ctx.Nonce, 0, Get_UINT32(Tmp8, 0));
				SaveNonce_UINT32(ref Ctx.Nonce, 1, Get_UINT32(Tmp4, 0));

				SBAES.__Global.Encrypt128(Ctx.Nonce, Ctx.PRF_Key, out Ctx.Cache);
			}

			// Index counts 4-byte words for output 4 and 8-byte words for output 8; longer outputs
			// always take the block from its start.
			if (UMAC_OutputLen == 4)
				Save_UINT32(ref Buf, 0, (uint)(Get_UINT32(Buf, 0) ^ Get_UINT32(Ctx.Cache as byte[], Index)));
			else
				if (UMAC_OutputLen == 8)
					Save_UINT64(ref Buf, 0, Get_UINT64(Buf, 0) ^ Get_UINT64(Ctx.Cache as byte[], Index));
				else
					if (UMAC_OutputLen == 12)
					{
						// Twelve bytes are XORed as one 64-bit word followed by 32-bit word 2,
						// which is bytes 8 to 11.
						Save_UINT64(ref Buf, 0, Get_UINT64(Buf, 0) ^ Get_UINT64(Ctx.Cache as byte[], 0));
						Save_UINT32(ref Buf, 2, (uint)(Get_UINT32(Buf, 2) ^ Get_UINT32(Ctx.Cache as byte[], 2)));
					}
					else
						if (UMAC_OutputLen == 16)
						{
							Save_UINT64(ref Buf, 0, Get_UINT64(Buf, 0) ^ Get_UINT64(Ctx.Cache as byte[], 0));
							Save_UINT64(ref Buf, 1, Get_UINT64(Buf, 1) ^ Get_UINT64(Ctx.Cache as byte[], 1));
						}

			Tmp4 = null;
			Tmp8 = null;
    }

		// NH (Hash Function)

		internal static void NH_Reset(ref TNHContext Ctx)
    {
			int RetVal;

			// Next_Data_Empty is the count of buffered bytes in Data and Bytes_Hashed both the
			// length hashed so far and the key offset for the next block, so both must start at
			// zero together.
			Ctx.Bytes_Hashed = 0;
			Ctx.Next_Data_Empty = 0;
			Clear_Array(ref Ctx.Data);
			for (RetVal = 0; RetVal <= (Ctx.State?.Length ?? 0) - 1; ++RetVal)
				Ctx.State[RetVal] = 0;
    }

		/// <summary>
		/// Reverses the byte order of Num_Items 4-byte words starting at word Idx; the swap is done
		/// on every call.
		/// </summary>
		internal static void Endian_Convert_if_LE_4(ref byte[] Buf, int Idx, int Num_Items)
    {
			int RetVal;

	    var stop = Num_Items - 1;
			for (RetVal = 0; RetVal <= stop; ++RetVal)
				Save_UINT32(ref Buf, Idx + RetVal, SBUtils.__Global.SwapUInt32(Get_UINT32(Buf, Idx + RetVal)));
    }

		/// <summary>
		/// Byte-swaps each 32-bit half and exchanges the halves, reversing all 8 bytes.
		/// </summary>
		internal static ulong SwapUInt64(ulong V)
    {
			return SBUtils.__Global.SwapUInt32((uint)(V >> 32)) | ((ulong)SBUtils.__Global.SwapUInt32((uint)(V & 0xFFFFFFFF)) << 32);
    }

		internal static void Endian_Convert_if_LE_8(ref ulong[] Buf, int Idx, int Num_Items)
    {
			int RetVal;

	    var stop = Num_Items - 1;
			for (RetVal = 0; RetVal <= stop; ++RetVal)
				Buf[Idx + RetVal] = SwapUInt64(Buf[Idx + RetVal]);
    }

		/// <summary>
		/// Fills the whole NH_Key, which must already be allocated, from KDF with index 1, then
		/// swaps each word so Get_UINT32's little-endian reads yield the key bytes as big-endian
		/// words.
		/// </summary>
		internal static void NH_Init(ref TNHContext Ctx, uint[] PRF_Key)
    {
			KDF(ref Ctx.NH_Key, PRF_Key, 1, Ctx.NH_Key?.Length ?? 0);
			Endian_Convert_if_LE_4(ref Ctx.NH_Key, 0, (Ctx.NH_Key?.Length ?? 0) / 4);
			NH_Reset(ref Ctx);
    }

		/// <summary>
		/// One-stream NH: for each full 32-byte block it adds key words to data words mod 2^32 and
		/// accumulates the products of pairs i and i+4 into State[0] mod 2^64; bytes past the last
		/// full 32 are ignored.
		/// </summary>
		internal static void NH_Aux4(byte[] NH_Key, uint Key_Offset, byte[] Buf, uint BufOffset, ref ulong[] State, uint nBytes)
    {
			ulong sum;
			int Count;
			uint Key_Pos,
		    Buf_Pos;

		uint tempH0,
			tempH1,
			tempH2,
			tempH3,
			tempH4,
			tempH5,
			tempH6,
			tempH7;

		uint tempK0,
			tempK1,
			tempK2,
			tempK3,
			tempK4,
			tempK5,
			tempK6,
			tempK7;

			// Key_Offset is a byte offset into NH_Key while Key_Pos and Buf_Pos count 4-byte words
			// from their bases.
			Count = (int)(nBytes / 32);
			Key_Pos = 0;
			Buf_Pos = 0;

			sum = State[0];
			while (Count > 0)
			{
				tempH0 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 0));
				tempH1 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 1));
				tempH2 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 2));
				tempH3 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 3));
				tempH4 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 4));
				tempH5 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 5));
				tempH6 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 6));
				tempH7 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 7));

				tempK0 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 0));
				tempK1 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 1));
				tempK2 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 2));
				tempK3 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 3));
				tempK4 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 4));
				tempK5 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 5));
				tempK6 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 6));
				tempK7 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 7));

				sum += SBUMAC.__Global.Mult64(
					tempK0 + tempH0,
					tempK4 + tempH4);

				sum += SBUMAC.__Global.Mult64(
					tempK1 + tempH1,
					tempK5 + tempH5);

				sum += SBUMAC.__Global.Mult64(
					tempK2 + tempH2,
					tempK6 + tempH6);

				sum += SBUMAC.__Global.Mult64(
					tempK3 + tempH3,
					tempK7 + tempH7);

				Buf_Pos += 8; // 8 UINT32's
				Key_Pos += 8; // 8 UINT32's

				--Count;
			}
			State[0] = sum;
		}

		/// <summary>
		/// Two-stream NH: stream 1 uses the key shifted 4 words (16 bytes) past stream 0, so each
		/// block reads key words up to Key_Pos + 11.
		/// </summary>
		internal static void NH_Aux8(byte[] NH_Key, uint Key_Offset, byte[] Buf, uint BufOffset, ref ulong[] State, uint nBytes)
		{
			ulong sum0, sum1;
			int Count;
			uint Key_Pos, Buf_Pos;

			uint tempH0, tempH1, tempH2, tempH3, tempH4, tempH5, tempH6, tempH7;
			uint tempK0, tempK1, tempK2, tempK3, tempK4, tempK5, tempK6, tempK7;
			uint tempK8, tempK9, tempK10, tempK11;

			Count = (int)(nBytes / 32);
			Key_Pos = 0;
			Buf_Pos = 0;

			sum0 = State[0];
			sum1 = State[1];

			// Key words 0 to 3 are preloaded because each block's words 8 to 11 become the next
			// block's 0 to 3, halving key reads per block.
			tempK0 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 0));
			tempK1 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 1));
			tempK2 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 2));
			tempK3 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 3));
			while (Count > 0)
			{
				tempH0 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 0));
				tempH1 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 1));
				tempH2 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 2));
				tempH3 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 3));
				tempH4 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 4));
				tempH5 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 5));
				tempH6 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 6));
				tempH7 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 7));

				tempK4 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 4));
				tempK5 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 5));
				tempK6 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 6));
				tempK7 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 7));
				tempK8 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 8));
				tempK9 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 9));
				tempK10 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 10));
				tempK11 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 11));

				sum0 += SBUMAC.__Global.Mult64(
					tempK0 + tempH0,
					tempK4 + tempH4);

				sum1 += SBUMAC.__Global.Mult64(
					tempK4 + tempH0,
					tempK8 + tempH4);

				sum0 += SBUMAC.__Global.Mult64(
					tempK1 + tempH1,
					tempK5 + tempH5);

				sum1 += SBUMAC.__Global.Mult64(
					tempK5 + tempH1,
					tempK9 + tempH5);

				sum0 += SBUMAC.__Global.Mult64(
					tempK2 + tempH2,
					tempK6 + tempH6);

				sum1 += SBUMAC.__Global.Mult64(
					tempK6 + tempH2,
					tempK10 + tempH6);

				sum0 += SBUMAC.__Global.Mult64(
					tempK3 + tempH3,
					tempK7 + tempH7);

				sum1 += SBUMAC.__Global.Mult64(
					tempK7 + tempH3,
					tempK11 + tempH7);

				// Key_Pos moves 8 words per block, so this block's words 8 to 11 are the next
				// block's words 0 to 3.
				tempK0 = tempK8;
				tempK1 = tempK9;
				tempK2 = tempK10;
				tempK3 = tempK11;

				Buf_Pos += 8; /* 8 UINT32 */
				Key_Pos += 8; /* 8 UINT32 */
				--Count;
			}
			State[0] = sum0;
			State[1] = sum1;
		}

		/// <summary>
		/// Three-stream NH, each stream offset 4 key words from the previous one, reading key words
		/// up to Key_Pos + 15 per block.
		/// </summary>
		internal static void NH_Aux12(byte[] NH_Key, uint Key_Offset, byte[] Buf, uint BufOffset, ref ulong[] State, uint nBytes)
		{
			ulong sum0, sum1, sum2;
			int Count;
			uint Key_Pos, Buf_Pos;

			uint tempH0, tempH1, tempH2, tempH3, tempH4, tempH5, tempH6, tempH7;
			uint tempK0, tempK1, tempK2, tempK3, tempK4, tempK5, tempK6, tempK7;
			uint tempK8, tempK9, tempK10, tempK11, tempK12, tempK13, tempK14, tempK15;

			Count = (int)(nBytes / 32);
			Key_Pos = 0;
			Buf_Pos = 0;

			sum0 = State[0];
			sum1 = State[1];
			sum2 = State[2];

			tempK0 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 0));
			tempK1 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 1));
			tempK2 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 2));
			tempK3 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 3));
			tempK4 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 4));
			tempK5 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 5));
			tempK6 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 6));
			tempK7 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 7));

			while (Count > 0)
			{
				tempH0 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 0));
				tempH1 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 1));
				tempH2 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 2));
				tempH3 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 3));
				tempH4 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 4));
				tempH5 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 5));
				tempH6 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 6));
				tempH7 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 7));

				tempK8 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 8));
				tempK9 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 9));
				tempK10 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 10));
				tempK11 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 11));
				tempK12 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 12));
				tempK13 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 13));
				tempK14 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 14));
				tempK15 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 15));

				sum0 += SBUMAC.__Global.Mult64(
					tempK0 + tempH0,
					tempK4 + tempH4);
				sum1 += SBUMAC.__Global.Mult64(
					tempK4 + tempH0,
					tempK8 + tempH4);
				sum2 += SBUMAC.__Global.Mult64(
					tempK8 + tempH0,
					tempK12 + tempH4);

				sum0 += SBUMAC.__Global.Mult64(
					tempK1 + tempH1,
					tempK5 + tempH5);
				sum1 += SBUMAC.__Global.Mult64(
					tempK5 + tempH1,
					tempK9 + tempH5);
				sum2 += SBUMAC.__Global.Mult64(
					tempK9 + tempH1,
					tempK13 + tempH5);

				sum0 += SBUMAC.__Global.Mult64(
					tempK2 + tempH2,
					tempK6 + tempH6);
				sum1 += SBUMAC.__Global.Mult64(
					tempK6 + tempH2,
					tempK10 + tempH6);
				sum2 += SBUMAC.__Global.Mult64(
					tempK10 + tempH2,
					tempK14 + tempH6);

				sum0 += SBUMAC.__Global.Mult64(
					tempK3 + tempH3,
					tempK7 + tempH7);
				sum1 += SBUMAC.__Global.Mult64(
					tempK7 + tempH3,
					tempK11 + tempH7);
				sum2 += SBUMAC.__Global.Mult64(
					tempK11 + tempH3,
					tempK15 + tempH7);


				// Carrying words 8 to 15 down as 0 to 7 leaves only 8 fresh key reads per block.
				tempK0 = tempK8;
				tempK1 = tempK9;
				tempK2 = tempK10;
				tempK3 = tempK11;
				tempK4 = tempK12;
				tempK5 = tempK13;
				tempK6 = tempK14;
				tempK7 = tempK15;

				Buf_Pos += 8; // 8 UINT32's
				Key_Pos += 8; // 8 UINT32's
				--Count;
			}
			State[0] = sum0;
			State[1] = sum1;
			State[2] = sum2;
		}

		/// <summary>
		/// Four-stream NH with the same 4-word key shift per stream; each block reads key words up
		/// to Key_Pos + 19, so the key needs 48 bytes beyond the data span.
		/// </summary>
		internal static void NH_Aux16(byte[] NH_Key, uint Key_Offset, byte[] Buf, uint BufOffset, ref ulong[] State, uint nBytes)
		{
			ulong sum0, sum1, sum2, sum3;
			int Count;
			uint Key_Pos, Buf_Pos;

			uint tempH0, tempH1, tempH2, tempH3, tempH4, tempH5, tempH6, tempH7;
			uint tempK0, tempK1, tempK2, tempK3, tempK4, tempK5, tempK6, tempK7;
			uint tempK8, tempK9, tempK10, tempK11, tempK12, tempK13, tempK14, tempK15;
			uint tempK16, tempK17, tempK18, tempK19;

			Count = (int)(nBytes / 32);
			Key_Pos = 0;
			Buf_Pos = 0;

			sum0 = State[0];
			sum1 = State[1];
			sum2 = State[2];
			sum3 = State[3];

			tempK0 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 0));
			tempK1 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 1));
			tempK2 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 2));
			tempK3 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 3));
			tempK4 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 4));
			tempK5 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 5));
			tempK6 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 6));
			tempK7 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 7));
			tempK8 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 8));
			tempK9 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 9));
			tempK10 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 10));
			tempK11 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 11));


			while (Count > 0)
			{
				tempH0 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 0));
				tempH1 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 1));
				tempH2 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 2));
				tempH3 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 3));
				tempH4 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 4));
				tempH5 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 5));
				tempH6 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 6));
				tempH7 = Get_UINT32(Buf, (int)BufOffset, (int)(Buf_Pos + 7));

				tempK12 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 12));
				tempK13 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 13));
				tempK14 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 14));
				tempK15 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 15));
				tempK16 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 16));
				tempK17 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 17));
				tempK18 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 18));
				tempK19 = Get_UINT32(NH_Key, (int)Key_Offset, (int)(Key_Pos + 19));

				sum0 += SBUMAC.__Global.Mult64(
					tempK0 + tempH0,
					tempK4 + tempH4);
				sum1 += SBUMAC.__Global.Mult64(
					tempK4 + tempH0,
					tempK8 + tempH4);
				sum2 += SBUMAC.__Global.Mult64(
					tempK8 + tempH0,
					tempK12 + tempH4);
				sum3 += SBUMAC.__Global.Mult64(
					tempK12 + tempH0,
					tempK16 + tempH4);

				sum0 += SBUMAC.__Global.Mult64(
					tempK1 + tempH1,
					tempK5 + tempH5);
				sum1 += SBUMAC.__Global.Mult64(
					tempK5 + tempH1,
					tempK9 + tempH5);
				sum2 += SBUMAC.__Global.Mult64(
					tempK9 + tempH1,
					tempK13 + tempH5);
				sum3 += SBUMAC.__Global.Mult64(
					tempK13 + tempH1,
					tempK17 + tempH5);

				sum0 += SBUMAC.__Global.Mult64(
					tempK2 + tempH2,
					tempK6 + tempH6);
				sum1 += SBUMAC.__Global.Mult64(
					tempK6 + tempH2,
					tempK10 + tempH6);
				sum2 += SBUMAC.__Global.Mult64(
					tempK10 + tempH2,
					tempK14 + tempH6);
				sum3 += SBUMAC.__Global.Mult64(
					tempK14 + tempH2,
					tempK18 + tempH6);

				sum0 += SBUMAC.__Global.Mult64(
					tempK3 + tempH3,
					tempK7 + tempH7);
				sum1 += SBUMAC.__Global.Mult64(
					tempK7 + tempH3,
					tempK11 + tempH7);
				sum2 += SBUMAC.__Global.Mult64(
					tempK11 + tempH3,
					tempK15 + tempH7);
				sum3 += SBUMAC.__Global.Mult64(
					tempK15 + tempH3,
					tempK19 + tempH7);


				tempK0 = tempK8;
				tempK1 = tempK9;
				tempK2 = tempK10;
				tempK3 = tempK11;
				tempK4 = tempK12;
				tempK5 = tempK13;
				tempK6 = tempK14;
				tempK7 = tempK15;
				tempK8 = tempK16;
				tempK9 = tempK17;
				tempK10 = tempK18;
				tempK11 = tempK19;


				Buf_Pos += 8; // 8 UINT32's
				Key_Pos += 8; // 8 UINT32's
				--Count;
			}
			State[0] = sum0;
			State[1] = sum1;
			State[2] = sum2;
			State[3] = sum3;
		}

		/// <summary>
		/// Picks the routine by output length, which fixes how many State entries are updated; any
		/// other length leaves State unchanged.
		/// </summary>
		internal static void NH_Aux(byte[] NH_Key, uint Key_Offset, byte[] Buf, uint BufOffset, ref ulong[] State, uint nBytes, int UMAC_OutputLen)
		{
			if (UMAC_OutputLen == 4)
				NH_Aux4(NH_Key, Key_Offset, Buf, BufOffset, ref State, nBytes);
			else if (UMAC_OutputLen == 8)
				NH_Aux8(NH_Key, Key_Offset, Buf, BufOffset, ref State, nBytes);
			else if (UMAC_OutputLen == 12)
				NH_Aux12(NH_Key, Key_Offset, Buf, BufOffset, ref State, nBytes);
			else if (UMAC_OutputLen == 16)
				NH_Aux16(NH_Key, Key_Offset, Buf, BufOffset, ref State, nBytes);
		}



		/// <summary>
		/// Passing Bytes_Hashed as the key offset pairs each block with the key bytes at the same
		/// position in the message, so callers must advance Bytes_Hashed only after this call.
		/// </summary>
		internal static void NH_Transform(ref TNHContext HC, byte[] Buf, uint BufOffset, uint nBytes, uint UMAC_OutputLen)
		{
			NH_Aux(HC.NH_Key, (uint)HC.Bytes_Hashed, Buf, BufOffset, ref HC.State, nBytes, (int)UMAC_OutputLen);
		}

		/// <summary>
		/// Buffers input in 64-byte chunks: tops up any partial buffer, hashes it, hashes whole
		/// 64-byte multiples straight from Buf, and keeps the rest in Data.
		/// </summary>
		internal static void NH_Update(ref TNHContext HC, byte[] Buf, uint StartIndex, uint nBytes, uint UMAC_OutputLen)
		{
			uint UphillBytes;
			uint Allocated_Bytes;
			uint Buf_Offset;
			Buf_Offset = 0;
			Allocated_Bytes = (uint)HC.Next_Data_Empty;

			// Using >= means a buffer reaching exactly 64 bytes is hashed at once, so
			// Next_Data_Empty stays between 0 and 63 on return.
			if ((Allocated_Bytes + nBytes) >= HASH_BUF_BYTES)
			{
				if (Allocated_Bytes > 0)
				{
					UphillBytes = HASH_BUF_BYTES - Allocated_Bytes;
					Copy_Array(ref HC.Data, (int)Allocated_Bytes, Buf, (int)StartIndex, (int)UphillBytes);
					NH_Transform(ref HC, HC.Data, 0, HASH_BUF_BYTES, UMAC_OutputLen);
					nBytes -= UphillBytes;
					HC.Bytes_Hashed += HASH_BUF_BYTES;
					Buf_Offset += UphillBytes;
				}
				if (nBytes >= HASH_BUF_BYTES)
				{
					// Example: 40 buffered and 100 new bytes; 24 complete the buffer, 76 remain,
					// 64 are hashed here, and 12 are copied to Data with Next_Data_Empty = 12.
					UphillBytes = nBytes & ~0x3Fu;
					NH_Transform(ref HC, Buf, StartIndex + Buf_Offset, UphillBytes, UMAC_OutputLen);
					nBytes -= UphillBytes;
					HC.Bytes_Hashed += (int)UphillBytes;
					Buf_Offset += UphillBytes;
				}
				Allocated_Bytes = 0;
			}
			Copy_Array(ref HC.Data, (int)Allocated_Bytes, Buf, (int)(StartIndex + Buf_Offset), (int)nBytes);
			HC.Next_Data_Empty = (int)(Allocated_Bytes + nBytes);
		}

		/// <summary>
		/// Hashes any buffered tail padded with zeros to a 32-byte multiple, adds the bit length to
		/// every stream and writes each stream as 8 little-endian bytes into Res, which needs
		/// State.Length * 8 bytes.
		/// </summary>
		internal static void NH_Final(ref TNHContext HC, ref byte[] Res, int UMAC_OutputLen)
		{
			int Extra_Bytes;
			if (HC.Next_Data_Empty != 0)
			{
				// Rounds up to a multiple of 32: 40 buffered bytes give 64, so 24 zero bytes are
				// added, yet Bytes_Hashed grows by only the 40 real bytes.
				Extra_Bytes = ((HC.Next_Data_Empty + L1_PAD_BOUNDARY - 1) & ~(L1_PAD_BOUNDARY - 1));
				Clear_Array(ref HC.Data, HC.Next_Data_Empty, Extra_Bytes - HC.Next_Data_Empty);
				NH_Transform(ref HC, HC.Data, 0, (uint)Extra_Bytes, (uint)UMAC_OutputLen);
				HC.Bytes_Hashed += HC.Next_Data_Empty;
			}
			else
				if (HC.Bytes_Hashed == 0)
				{
					Extra_Bytes = L1_PAD_BOUNDARY;
					Clear_Array(ref HC.Data, 0, L1_PAD_BOUNDARY);
					NH_Transform(ref HC, HC.Data, 0, (uint)Extra_Bytes, (uint)UMAC_OutputLen);
				}

			// Message length in bits, added to each stream; NH_Reset afterwards leaves the context
			// ready for a new message.
			int B = HC.Bytes_Hashed << 3;
			int RetVal;

			var stop = (HC.State?.Length ?? 0)-1;
			for (RetVal = 0; RetVal <= stop; ++RetVal)
				Save_UINT64(ref Res, RetVal, HC.State[RetVal] + (uint)B);

			NH_Reset(ref HC);
		}

		/// <summary>
		/// One-shot NH over Padded_Len bytes of Buf from key offset 0, writing UMAC_OutputLen / 4
		/// streams of 8 bytes into Res; Padded_Len must be a multiple of 32 since a shorter tail is
		/// dropped.
		/// </summary>
		internal static void NH(ref TNHContext Ctx, byte[] Buf, uint BufOffset, uint Padded_Len, uint Unpadded_Len, ref byte[] Res, int UMAC_OutputLen)
		{
			ulong[] Nh_State_Temp = new ulong[UMAC_OutputLen / 4];
			uint Bit_Len;
			int RetVal;

			// Seeding every stream with the unpadded bit length folds in the length term that
			// NH_Final adds at the end.
			Bit_Len = Unpadded_Len << 3;
			for (RetVal = 0; RetVal <= (Nh_State_Temp?.Length ?? 0) - 1; ++RetVal)
				Nh_State_Temp[RetVal] = Bit_Len;

			SBUMAC.__Global.NH_Aux(Ctx.NH_Key, 0, Buf, BufOffset, ref Nh_State_Temp, Padded_Len, UMAC_OutputLen);

			for (RetVal = 0; RetVal <= (Nh_State_Temp?.Length ?? 0) - 1; ++RetVal)
				Save_UINT64(ref Res, RetVal, Nh_State_Temp[RetVal]);

			Nh_State_Temp = null;
		}

		// PolyHash

		internal static ulong Poly64(ulong Cur, ulong Key, ulong Data)
    {
			UInt32 KeyH, KeyL, CurH, CurL;

	    uint a, B1;
	    ulong B2, B3;
	    
			KeyH = (uint)(Key >> 32);
			KeyL = (uint)(Key);
			CurH = (uint)(Cur >> 32);
			CurL = (uint)(Cur);

			// Cross terms sit at weight 2^32: their low half a is shifted into place, while their
			// high half B1 reaches 2^64 and joins KeyH * CurH in the term scaled by 59.
			var M1 = Mult64(KeyH, CurL) + Mult64(CurH, KeyL);
			a = (uint)(M1);
			B1 = (uint)(M1 >> 32);
			B2 =  (Mult64(KeyH, CurH) + B1) * 59 + Mult64(KeyL, CurL);
			B3 =  (UInt64)a << 32;

			Cur =  B2 + B3;

			// If adding B3 wrapped past 2^64, the lost 2^64 is worth 59 modulo p64, so 59 is added
			// back.
			if (Cmp64(Cur, B3) < 0)
				Cur += 59;

			// Adding Data uses the same rule: a result smaller than Data means a wrap, paid back
			// with 59.
			Cur += Data;
			if (Cmp64(Cur, Data) < 0)
				Cur += 59;

			return Cur;
    }

		/// <summary>
		/// Folds the first Streams 8-byte words of Data_In into Ctx.Poly_Accum, one Poly64 step per
		/// stream with that stream's key.
		/// </summary>
		internal static void Poly_Hash(ref TUHASHContext Ctx, ref byte[] Data_In, int Streams)
    {
			int Count;

	    var stop = Streams - 1;
			for (Count = 0; Count <= stop; ++Count)
			{
				// A word whose top 32 bits are all ones is fed as two steps, first p64 - 1 and
				// then the word minus 59, instead of the word itself.
				if ((Get_UINT64(Data_In, Count) >> 32) == 0xFFFFFFFF)
				{
					Ctx.Poly_Accum[Count] = Poly64(Ctx.Poly_Accum[Count], Ctx.Poly_Key_8[Count], p64 - 1);
					Ctx.Poly_Accum[Count] =
						Poly64(
						Ctx.Poly_Accum[Count],
						Ctx.Poly_Key_8[Count],
						(Get_UINT64(Data_In, Count) - 59));
				}
				else
					Ctx.Poly_Accum[Count] =
					Poly64(
					Ctx.Poly_Accum[Count],
					Ctx.Poly_Key_8[Count],
					Get_UINT64(Data_In, Count));
			}
		}

		// Inner Product Hash

		internal static ulong IP_Aux(ulong t, ulong[] ipkp, int StartIndex, ulong data)
		{
			// Multiplies each 16-bit piece of data, high piece first, by four consecutive key
			// words and sums; t wraps mod 2^64 if the products are large.
			t = t + ipkp[StartIndex] * (ushort)(data >> 48);
			t = t + ipkp[StartIndex + 1] * (ushort)(data >> 32);
			t = t + ipkp[StartIndex + 2] * (ushort)(data >> 16);
			t = t + ipkp[StartIndex + 3] * (ushort)(data);
			return t;
		}

		internal static uint IP_Reduce_P36(ulong t)
		{
			// Folds bits above 36 down using 2^36 ≡ 5: t = 2^36 gives 0 + 5 = 5, and one
			// subtraction brings a result at or above p36 down.
			ulong retval = (t & m36) + 5 * (t >> 36);
			if (retval >= p36)
				retval -= p36;
			return (uint)retval;
		}

		/// <summary>
		/// For each of UMAC_OutputLen / 4 streams, takes the 8-byte NH result, applies the inner
		/// product with key words i*4 to i*4+3, reduces, XORs with IP_Trans word i and stores 4
		/// big-endian bytes at i*4.
		/// </summary>
		internal static void IP_Short(ref TUHASHContext Ctx, byte[] NH_Res, ref byte[] Res, int UMAC_OutputLen)
    {
			ulong t;
			uint i;

			uint IPLEN = (uint)(UMAC_OutputLen / 4 - 1);

			var stop = (int)IPLEN;
			for (i = 0; (int)i <= stop; ++i)
			{
				t = IP_Aux(0, Ctx.IP_Keys, (int)(i*4), Get_UINT64(NH_Res, (int)i));
				STORE_UINT32_REVERSED(ref Res, (int)(i*4), IP_Reduce_P36(t) ^ Get_UINT32(Ctx.IP_Trans, (int)i));
			}
		}

		/// <summary>
		/// Finishes each polynomial accumulator: one subtraction brings it below p64, since a
		/// 64-bit value is below 2 * p64, then applies the same inner product, reduction and XOR as
		/// IP_Short.
		/// </summary>
		internal static void IP_Long(ref TUHASHContext Ctx, ref byte[] Res, int Streams)
    {
			int Count;
			ulong t;

	    var stop = Streams - 1;
			for (Count = 0; Count <= stop; ++Count)
			{
				if (Cmp64(Ctx.Poly_Accum[Count], p64) >= 0)
					Ctx.Poly_Accum[Count] = Ctx.Poly_Accum[Count] - p64;

				t = IP_Aux(0, Ctx.IP_Keys, Count*4, Ctx.Poly_Accum[Count]);
				STORE_UINT32_REVERSED(ref Res, Count*4, (IP_Reduce_P36(t) ^ Get_UINT32(Ctx.IP_Trans, Count)));
			}
    }
	}
}
