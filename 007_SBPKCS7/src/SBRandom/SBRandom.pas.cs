using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Runtime;

namespace SBRandom
{
	/// <summary>
	/// Holds the RC4-style state: a 256-byte permutation S and two indices CI and CJ, both kept in
	/// 0..255.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElRandom
	{
		private byte[] S = new byte[256];
		private int CI;
		private int CJ;

		/// <summary>
		/// Seeds the random number generator
		/// </summary>
		public TElRandom()
		{
			// 64 seed bytes give 256 key bytes with no wrap, because each seed byte fills four key
			// bytes.
			byte[] SeedBytes = new byte[64];
			RNGCryptoServiceProvider Provider = new RNGCryptoServiceProvider();
			Provider.GetBytes(SeedBytes);
			Randomize(SeedBytes);
		}
	
		/// <summary>
		/// Initializes the random number generator with the specified random seed
		/// </summary>
		public TElRandom(uint TimeSeed)
		{
		    // The four bytes of TimeSeed are reused cyclically, so each one fills 16 slots of the
		    // 256-byte key.
		    Randomize(BitConverter.GetBytes(TimeSeed));
		}

		/// <summary>
		/// Seeds the random number generator with the specified value.
		/// </summary>
		/// <param name="Seed"> an array containing data to seed the random number generator</param>
		public void Randomize(byte[] Seed)
		{
			int i;
			byte t;
			byte[] k = new byte[256];

			// Randomize always starts from the identity permutation, so the result depends only on
			// Seed and not on earlier state.
			for (i = 0; i <= 255; ++i) 
			{
				S[i] = (byte)i;
			}
			
			ushort ki = 0;
			ushort si = 0;

			t = 0;
			while (true)
			{
				if (si >= 256)
				    break;
				// Each seed byte is used four times, shifted right by 0, 1, 2 and 3 bits, before
				// ki moves on. ki wraps to 0, so short seeds repeat. An empty Seed throws on
				// Seed[0].
				k[si] = (byte)(((uint)Seed[ki] >> (int)t) & 255);
                t++;
			    if (t > 3)
			    {
				    ki++;
				    t = 0;
				}
			    if (ki >= Seed.Length)
				    ki = 0;

				si ++;
			}
			CJ = 0;
			// Key scheduling: every S[i] is swapped with S[CJ], so S stays a permutation of
			// 0..255.
			for (i = 0; i <= 255; ++i)
			{
				CJ = (CJ + S[i] + k[i])%256;
				byte u = S[i];
				S[i] = S[CJ];
				S[CJ] = u;
			}
			// Both indices are reset so the output starts at the beginning of the stream for this
			// key.
			CJ = 0;
			CI = 0;
		}

		/// <summary>
		/// Seeds the random number generator with data from the specified stream. If no count
		/// is specified, the entire stream is used for seeding (the stream Position property
		/// is set to 0); if a count is specified, it is only the data left in the stream that
		/// is used for seeding (i.e. no data is skipped prior to seeding).
		/// </summary>
		/// <param name="Stream">the stream to read the seed data from</param>
		/// <param name="Count">if specified, the amount of data to read from the stream</param>
		public void Randomize(Stream Stream, int Count = 0)
		{
		    // A Count of 0 means the whole stream from position 0. Any other Count is capped at
		    // the bytes left after the current position.
		    if (Count == 0)
		    {
		        Stream.Position = 0;
		        Count = (int)Stream.Length;
		    }
		    else
		        Count = (int)SBUtils.__Global.Min(Stream.Length - Stream.Position, Count);

		    byte[] ss = new byte[Count];
			Stream.Read(ss, 0, ss.Length);
			Randomize(ss);
		}
	
		/// <summary>
		/// Generates a random sequence of the specified length
		/// </summary>
		/// <param name="Count">the amount of bytes in the desired sequence</param>
		/// <returns>an array containing the generated random sequence</returns>
		public byte[] Generate(int Count)
		{
			byte[] b = new byte[Count];
			Generate(ref b, Count);
			return b;
		}

		/// <summary>
		/// Fills the buffer with a random byte sequence. 
		/// Make sure the array has length of at least Count elements.
		/// </summary>
		/// <param name="Buffer">the buffer to fill</param>
		/// <param name="Count">the amount of bytes to generate</param>
	    public void Generate(ref byte[] Buffer, int Count)
		{
	        int n = 0;
	        while (Count > 0)
	        {
	            // CI is advanced before CJ, and both wrap modulo 256. The swap keeps S a
	            // permutation.
	            CI = (ushort)(CI + 1)%256;
	            CJ = (int)((ushort) (CJ + S[CI])%256);
	            byte t = S[CI];
	            S[CI] = S[CJ];
	            S[CJ] = t;

	            // The output index is the sum of the two swapped entries modulo 256. For example,
	            // 200 + 100 gives 44.
	            ushort idx = (ushort)((S[CI] + S[CJ])%256);
	            // Output always starts at Buffer[0], so Buffer must hold at least Count bytes.
	            Buffer[n] = S[idx];
	            n++;
	            Count--;
	        }
		}
	
		/// <summary>
		/// Fills the specified section of the specified buffer with a random byte sequence of the specified length. 
		/// </summary>
		/// <param name="Buffer">the target buffer</param>
		/// <param name="Offset">offset within the target buffer (bytes) where the generated sequence should be written</param>
		/// <param name="Count">the length of the sequence to generate</param>
        public void Generate(byte[] Buffer, int Offset, int Count)
		{
			// Bytes are generated into a temporary array and then copied, so Offset is honoured.
			byte[] b = new byte[Count];
			Generate(ref b, Count);
			SBUtils.__Global.Move(b, 0, Buffer, Offset, Count);
		}

		/// <summary>
		/// Seeds the random number generator with the specified random seed sequence.
		/// </summary>
		/// <param name="Buffer">the seed sequence</param>
	    public void Seed(byte[] Buffer)
        {
            // Null or empty input is ignored and leaves the state unchanged.
            if (Buffer == null || Buffer.Length == 0)
                return;

            byte[] k = new byte[256];
            byte t;
            ushort ki = 0;
	        int i;
	        ushort si = 0;
	        // Same expansion as Randomize: each byte is used four times at shifts 0 to 3, and the
	        // index wraps when it reaches the buffer end.
	        for (t = 0; si < 256; )
            {
				k[si] = (byte)((Buffer[ki] >> t) & 255);
				t++;
				if (t > 3)
				{
					ki = (ushort)(ki + 1);
					t = 0;
				}
				if (ki >= Buffer.Length)
					ki = 0;

				si ++;
			}
        	CJ = 0;
	        // Unlike Randomize, S is not reset to the identity here, so the new seed is mixed into
	        // the current permutation.
	        for (i = 0; i <= 255; ++i)
			{
				CJ = (CJ + S[i] + k[i])%256;
				byte uu = S[i];
				S[i] = S[CJ];
				S[CJ] = uu;
			}
			CJ = 0;
			CI = 0;
		}
	
		/// <summary>
		/// Generates a random sequence of bytes and writes it into the specified stream. 
		/// </summary>
		public void Generate(System.IO.Stream Stream, int Count)
		{
			byte[] b = new byte[Count];
			Generate(ref b, b.Length);
			Stream.Write(b, 0, b.Length);
		}
	}

}
