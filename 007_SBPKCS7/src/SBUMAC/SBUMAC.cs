/*
 * Computes UMAC message authentication tags of 4, 8, 12 or 16 bytes, either incrementally through
 * Update and Final or in one pass through Calculate. The key is cut or padded to 16 bytes and
 * expanded once as an AES-128 key, which feeds both the pad generator in fPDF and the universal
 * hash in fHash, whose keys UHASH_Init derives. Input is processed in 1024-byte blocks: NH reduces
 * each block to one 64-bit value per 32-bit tag stream, and Poly_Hash folds those values into
 * per-stream accumulators. The inner-product step then yields the tag, and a pad derived from the
 * nonce is XORed over it. Messages of at most 1024 bytes skip the polynomial stage.
 */
using SBAES;

namespace SBUMAC {
using System.Runtime.InteropServices;
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
    {
    }

	/// <summary>
	/// NH-layer state: NH_Key holds the NH key bytes, Data is a 64-byte buffer and State holds one
	/// 64-bit value per stream; Init_Members sizes all three from fStreams and zeroes both
	/// counters.
	/// </summary>
	internal struct TNHContext { 
		internal byte[] NH_Key;
		internal byte[] Data;
		internal int Next_Data_Empty; 
		internal int Bytes_Hashed;
		internal ulong[] State;
	}

	/// <summary>
	/// Poly_Key_8 and Poly_Accum hold one entry per stream, IP_Keys four per stream and IP_Trans
	/// four bytes per stream; Msg_Len counts bytes fed since the last Reset and chooses between the
	/// short and long paths in Final.
	/// </summary>
	public struct TUHASHContext			
	{
		internal TNHContext Hash;
		internal ulong[] Poly_Key_8;
		internal ulong[] Poly_Accum;
		internal ulong[] IP_Keys;
		internal byte[] IP_Trans;
		internal uint Msg_Len;
	}

	public struct TPDFContext
	{
		internal byte[] Cache;
		internal byte[] Nonce;
		internal uint[] PRF_Key;

		public TPDFContext()
		{
			Cache = new byte[16];
			Nonce = new byte[16];
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElUMAC 
	{
protected internal TUHASHContext fHash;
protected internal TPDFContext fPDF;
/// <summary>
/// Tag length in bytes; fStreams is this divided by 4, so it ranges from 1 to 4.
/// </summary>
protected internal int fOutputLen;
protected internal int fStreams;
		protected internal void Initialize_UMAC(byte[] Key,int TagLen)
		{
			byte[] PRF_KEY = new byte[16];
			uint[] AES_Exp_Key;
			int i, len;

			// Each stream contributes 4 tag bytes, so TagLen 12 gives fStreams 3.
			if (!(TagLen == 4 || TagLen == 8 || TagLen == 12 || TagLen == 16))
				throw new SBUtils.EZalreNoError("Invalid UMAC tag size");
			fOutputLen = TagLen;
			fStreams = fOutputLen / 4;
			
			// Init_Members must run after fStreams is set, because every array size depends on it.
			this.Init_Members();

			len = PRF_KEY == null ? 0 : PRF_KEY.Length;
			int StopCount1 = len - 1;
			for (i = 0; i <= StopCount1; i++)
				PRF_KEY[i] = 0;
			
			// The key is truncated or zero-padded to 16 bytes; a 10-byte key leaves the last 6
			// bytes zero.
			len = Key == null ? 0 : Key.Length;
			if (len > PRF_KEY.Length)
				len = PRF_KEY.Length;
			int StopCount2 = len - 1;
			for (i = 0; i <= StopCount2; i++)
				PRF_KEY[i] = Key[i];

			// This expanded AES-128 schedule is shared by PDF_Init and UHASH_Init.
			SBAES.__Global.ExpandKeyForEncryption128(PRF_KEY, out AES_Exp_Key); 
			
			__Global.PDF_Init(ref fPDF, AES_Exp_Key);

			UHASH_Init(AES_Exp_Key);
		}
		
		protected internal void UHASH_Init(uint[] PRF_Key)
		{
			byte[] buf = null;
			// buf holds 8*fStreams+4 64-bit words; for fStreams 2 that is 20 words (160 bytes),
			// covering the highest word read below, 1*8+4+3 = 15.
			SBUtils.__Global.SetLength(ref buf, (8 * fStreams + 4) * 8);
			
			__Global.NH_Init(ref fHash.Hash, PRF_Key);

			// Key-derivation index 2 fills buf, and stream i takes its polynomial key from word
			// i*3.
			__Global.KDF(ref buf, PRF_Key, 2, buf == null ? 0 : buf.Length); 

			for (int i = 0; i <= fStreams - 1; i++) 
			{
				fHash.Poly_Key_8[i] = __Global.Get_UINT64(buf, i * 3);
				__Global.Endian_Convert_if_LE_8(ref fHash.Poly_Key_8, i, 1);
				// The mask clears the top seven bits of each 32-bit half; accumulators start at 1,
				// the same value Reset restores.
				fHash.Poly_Key_8[i] = fHash.Poly_Key_8[i] & 0x01FFFFFF01FFFFFFul;
				fHash.Poly_Accum[i] = 1;
			}
			
			// Index 3 refills buf; stream i copies the four words starting at i*8+4 into
			// IP_Keys[i*4] through IP_Keys[i*4+3].
			__Global.KDF(ref buf, PRF_Key, 3, buf == null ? 0 : buf.Length);
			
			for (int i = 0; i <= fStreams - 1; i++) 
			{
				int j = i * 4;
				int k = i * 8 + 4;

				for (int l = 0; l <= 3; l++)
					fHash.IP_Keys[j + l] = __Global.Get_UINT64(buf, k + l);
			}

			// All IP_Keys are put into host order first, then each is reduced modulo 0xFFFFFFFFB
			// so it ends up below that value.
			__Global.Endian_Convert_if_LE_8(ref fHash.IP_Keys, 0, fHash.IP_Keys == null ? 0 : fHash.IP_Keys.Length);
			for (int i = 0; i <= fStreams * 4 - 1; i++) 
				fHash.IP_Keys[i] = __Global.Calc_MOD(fHash.IP_Keys[i], 0xFFFFFFFFBul);

			// Index 4 yields four bytes per stream, which are converted as fStreams 32-bit words.
			__Global.KDF(ref fHash.IP_Trans, PRF_Key, 4, fStreams * 4);
			__Global.Endian_Convert_if_LE_4(ref fHash.IP_Trans, 0, fStreams);

			buf = null;
		}

		/// <summary>
		/// Replaces both contexts with fresh zeroed arrays sized from fStreams, which discards any
		/// derived keys; NH_Key gets 1024 bytes plus 16 per extra stream, e.g. 1072 for fStreams 4.
		/// </summary>
		protected internal void Init_Members()
		{
			fHash = new TUHASHContext();
			fPDF = new TPDFContext();

			fHash.Poly_Key_8 = new ulong[fStreams];
			fHash.Poly_Accum = new ulong[fStreams];
			fHash.IP_Keys = new ulong[fStreams * 4];
			fHash.IP_Trans = new byte[fStreams * 4];
			fHash.Hash.NH_Key = new byte[1024 + 16 * (fStreams - 1)];
			fHash.Hash.Data = new byte[64];
			fHash.Hash.State = new ulong[fStreams];
			fPDF.Cache = new byte[16];
			fPDF.Nonce = new byte[16];

			fHash.Msg_Len = 0;
			fHash.Hash.Next_Data_Empty = 0;
			fHash.Hash.Bytes_Hashed = 0;
		}

		/// <summary>
		/// Leaves every field unset; Clone fills in the instance it creates.
		/// </summary>
		protected internal TElUMAC() 
		{
		}

		public TElUMAC(byte[] Key, int TagLen) 
		{
			Initialize_UMAC(Key, TagLen);
		}

		/// <summary>
		/// Only the first 16 characters are used, and the byte cast keeps just the low 8 bits of
		/// each, so 'A' gives 0x41.
		/// </summary>
		public TElUMAC(string Key, int TagLen) 
		{
			int len = Key == null ? 0 : Key.Length;
			if (len > 16)
				len = 16;
			byte[] key = null;
			SBUtils.__Global.SetLength(ref key, len);

			__Global.Clear_Array(ref key);
			int StopCount = len - 1;
			for (int i = 0; i <= StopCount; i++)
				key[i] = (byte) Key[i];

			Initialize_UMAC(key, TagLen);
			key = null; 
		}
		
		/// <summary>
		/// Copies the tag length, stream count, the PDF cache, nonce and key, and every hash
		/// counter and array into a new instance, so that instance resumes from the same point in
		/// an Update sequence.
		/// </summary>
		public TElUMAC Clone()
		{
			TElUMAC result = new TElUMAC();

			result.Init_Members();

			result.fOutputLen = fOutputLen;
			result.fStreams = fStreams;
			int len = fPDF.Cache == null ? 0 : fPDF.Cache.Length;
			int StopCount1 = len - 1;
			for (int i = 0; i <= StopCount1; i++)
				result.fPDF.Cache[i] = fPDF.Cache[i];
			len = fPDF.Nonce == null ? 0 : fPDF.Nonce.Length;
			int StopCount2 = len - 1;
			for (int i = 0; i <= StopCount2; i++)
				result.fPDF.Nonce[i] = fPDF.Nonce[i];
			result.fPDF.PRF_Key = new uint[fPDF.PRF_Key == null ? 0 : fPDF.PRF_Key.Length];
			len = fPDF.PRF_Key == null ? 0 : fPDF.PRF_Key.Length;
			int StopCount3 = len - 1;
			for (int i = 0; i <= StopCount3; i++)
				result.fPDF.PRF_Key[i] = fPDF.PRF_Key[i];
			result.fHash.Msg_Len = fHash.Msg_Len;
			result.fHash.Hash.Next_Data_Empty = fHash.Hash.Next_Data_Empty;
			result.fHash.Hash.Bytes_Hashed = fHash.Hash.Bytes_Hashed;
			__Global.Copy_Array(ref result.fHash.Hash.NH_Key, fHash.Hash.NH_Key);
			__Global.Copy_Array(ref result.fHash.Hash.Data, fHash.Hash.Data);
			__Global.Copy_Array(ref result.fHash.Hash.State, fHash.Hash.State);
			__Global.Copy_Array(ref result.fHash.Poly_Key_8, fHash.Poly_Key_8);
			__Global.Copy_Array(ref result.fHash.Poly_Accum, fHash.Poly_Accum);
			__Global.Copy_Array(ref result.fHash.IP_Keys, fHash.IP_Keys);
			__Global.Copy_Array(ref result.fHash.IP_Trans, fHash.IP_Trans);

			return result;
		}
		
		/// <summary>
		/// Clears buffered NH input and Msg_Len and sets the accumulators back to 1 while keeping
		/// all derived keys; Final calls it afterwards and Calculate calls it first.
		/// </summary>
		public void Reset()
		{
			__Global.NH_Reset(ref fHash.Hash);
			
			fHash.Msg_Len = 0;
			int StopCount = (fHash.Poly_Accum == null ? 0 : fHash.Poly_Accum.Length) - 1;
			for (int i = 0; i <= StopCount; i++)
				fHash.Poly_Accum[i] = 1;
		}

		/// <summary>
		/// Streamed input: while Msg_Len stays within 1024, bytes are only buffered through
		/// HashChunk; beyond that, completed blocks are finished by NH and folded in by Poly_Hash.
		/// </summary>
		public void Update(byte[] In_Buf, uint StartIndex, uint Len)
		{
			uint partial, n;
			byte[] mtag = null;
			SBUtils.__Global.SetLength(ref mtag, fStreams * 8);
			
			if (fHash.Msg_Len + Len <= 1024) 
				HashChunk(0, Len, In_Buf, StartIndex);
			else 
			{
				uint index = 0;
				// partial is the byte count of the current unfinished block; exactly 1024 buffered
				// bytes give 0 modulo 1024, so partial is forced to 1024 and that full block is
				// finalized with n = 0.
				partial = fHash.Msg_Len % 1024;
				
				if (fHash.Msg_Len == 1024) 
					partial = 1024;
				
				if (partial + Len >= 1024) 
				{
					// Example: Msg_Len 1000 and Len 100 give n = 24, which completes the block; 76
					// bytes remain from index 24.
					if (partial > 0) 
					{
						n = 1024 - partial;
						HashChunk(0, n, In_Buf, StartIndex);
						__Global.NH_Final(ref fHash.Hash, ref mtag, fOutputLen);
						__Global.Poly_Hash(ref fHash, ref mtag, fStreams);
						
						Len -= n;
						index += n;
					}
					
					// Whole blocks are hashed directly from the caller's buffer, bypassing
					// HashChunk, so Msg_Len is advanced here.
					while (true) 
					{
						if (Len < 1024)
							break;
						__Global.NH(ref fHash.Hash, In_Buf, StartIndex + index, 1024, 1024, ref mtag, fOutputLen);
						__Global.Poly_Hash(ref fHash, ref mtag, fStreams);
						Len -= 1024;
						index += 1024;
						fHash.Msg_Len = fHash.Msg_Len + 1024;

					}
				}
				
				// A remainder of under 1024 bytes is buffered for the next Update or Final.
				if (Len > 0)
					HashChunk(index, Len, In_Buf, StartIndex);
			}

			mtag = null;
		}

		/// <summary>
		/// Over 1024 bytes, any unfinished block goes through the polynomial stage before IP_Long;
		/// shorter messages go straight from NH_Final to IP_Short. The nonce pad is XORed over the
		/// fOutputLen-byte tag, and the instance is then reset.
		/// </summary>
		public void Final(byte[] Nonce, out byte[] Tag)
		{
			Tag = null;
			SBUtils.__Global.SetLength(ref Tag, fOutputLen);
			byte[] mtag = null;
			SBUtils.__Global.SetLength(ref mtag, fStreams * 8);

			if (fHash.Msg_Len > 1024) 
			{
				// When Msg_Len is a multiple of 1024, Update has already folded in the last block.
				if (fHash.Msg_Len % 1024 != 0) 
				{
					__Global.NH_Final(ref fHash.Hash, ref mtag, fOutputLen); 
					__Global.Poly_Hash(ref fHash, ref mtag, fStreams);
				}

				__Global.IP_Long(ref fHash, ref Tag, fStreams);
			}
			else 
			{
				__Global.NH_Final(ref fHash.Hash, ref mtag, fOutputLen);
				__Global.IP_Short(ref fHash, mtag, ref Tag, fOutputLen);
			}

			__Global.PDF_gen_XOR(ref fPDF, Nonce, ref Tag, fOutputLen);
			Reset();
			mtag = null;
		}

		/// <summary>
		/// One-shot tagging: the opening Reset discards any earlier Update state, and nothing
		/// resets afterwards.
		/// </summary>
		public void Calculate(byte[] In_Buf, uint StartIndex, uint Len, byte[] Nonce, out byte[] Tag)
		{
			this.Reset();
			Tag = null;
			SBUtils.__Global.SetLength(ref Tag, fOutputLen);

			byte[] paddedData = null;
			byte[] mtag = null;
			int zeroMem = 0;
				
			SBUtils.__Global.SetLength(ref paddedData, 1024);
			SBUtils.__Global.SetLength(ref mtag, fStreams * 8);

			if (Len <= 1024) 
			{
				uint n = 0;

				// The NH length is rounded up to a multiple of 32 with a minimum of 32: Len 50
				// gives 64 with 14 zero bytes, and Len 0 gives 32. NH receives both the padded
				// length and the true Len.
				if (Len == 0)  
					n = 32;
				else 
					n = (Len + 31) & 0x0FFFFE0;

				zeroMem = (int)(n - Len);
				__Global.Copy_Array(ref paddedData, 0, In_Buf, (int)StartIndex, (int)Len);
				__Global.Clear_Array(ref paddedData, (int)Len, zeroMem);

				__Global.NH(ref fHash.Hash, paddedData, 0, n, Len, ref mtag, fOutputLen);
				__Global.IP_Short(ref fHash, mtag, ref Tag, fOutputLen);
			}
			else 
			{
				uint index = 0;

				// Whole blocks are read from In_Buf directly and the tail is padded the same way;
				// a 1100-byte input gives one block plus 76 bytes padded to 96.
				while (true) 
				{
					if (Len < 1024)
						break;

					__Global.NH(ref fHash.Hash, In_Buf, StartIndex + index, 1024, 1024, ref mtag, fOutputLen);
					__Global.Poly_Hash(ref fHash, ref mtag, fStreams);

					Len -= 1024;
					index += 1024;
				}

				if (Len > 0) 
				{
					uint n = (Len + 31) & 0x0FFFFE0;
					zeroMem = (int)(n - Len);
					__Global.Copy_Array(ref paddedData, 0, In_Buf, (int)(StartIndex + index), (int)Len);
					__Global.Clear_Array(ref paddedData, (int)Len, zeroMem);
					__Global.NH(ref fHash.Hash, paddedData, 0, n, Len, ref mtag, fOutputLen);
					__Global.Poly_Hash(ref fHash, ref mtag, fStreams);
				}

				__Global.IP_Long(ref fHash, ref Tag, fStreams);
			}

			__Global.PDF_gen_XOR(ref fPDF, Nonce, ref Tag, fOutputLen);
			
			paddedData = null;
			mtag = null;
		}

		/// <summary>
		/// Buffers Len bytes from StartIndex+Offset through NH_Update and advances Msg_Len by the
		/// same amount.
		/// </summary>
		void HashChunk(uint Offset, uint Len, byte[] In_Buf, uint StartIndex)
		{
			__Global.NH_Update(ref fHash.Hash, In_Buf, StartIndex + Offset, Len, (uint) fOutputLen);
			fHash.Msg_Len = fHash.Msg_Len + Len;
		}
	}
}
