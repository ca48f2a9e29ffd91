using System.Runtime.InteropServices;
using System.Security;
using System.Runtime;


namespace SBRC4
{
	/// <summary>
	/// K and L are the two stream indices. As bytes they wrap modulo 256 without explicit masking.
	/// TK is the 256-entry permutation.
	/// </summary>
	public struct TRC4Context
	{
		public byte L;
		public byte K;
		public byte[] TK;

		public void Initialize()
		{
			L = 0;
			K = 0;
			TK = new byte[256];
		}
	}
				
		/// <summary>
		/// Allows for RC4 stream encryption
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
        internal static void ExpandKey(byte[] Key, out byte[] ExpandedKey)
        {
            int i, c;
            byte j;
            byte[] tmp = new byte[256];

            try
            {
                c = Key != null ? Key.Length : 0;

                // Keys must be 1 to 32 bytes long. A null key counts as length 0 and is rejected.
                if (c <= 0 || c > 32)
                    throw new SBUtils.EElEncryptionError("Invalid key size");

                ExpandedKey = new byte[256];
                i = 0;
                // The loop is unrolled by eight. Since 256 is a multiple of 8, i + 7 never goes
                // past 255.
                do
                {
                    ExpandedKey[i] = (byte) i;
                    // The key is repeated cyclically. For example, with a 5-byte key, tmp[7] is
                    // Key[2].
                    tmp[i] = Key[i%c];
                    ExpandedKey[i + 1] = (byte)(i + 1);
                    tmp[i + 1] = Key[(i + 1)%c];
                    ExpandedKey[i + 2] = (byte)(i + 2);
                    tmp[i + 2] = Key[(i + 2)%c];
                    ExpandedKey[i + 3] = (byte)(i + 3);
                    tmp[i + 3] = Key[(i + 3)%c];
                    ExpandedKey[i + 4] = (byte)(i + 4);
                    tmp[i + 4] = Key[(i + 4)%c];
                    ExpandedKey[i + 5] = (byte)(i + 5);
                    tmp[i + 5] = Key[(i + 5)%c];
                    ExpandedKey[i + 6] = (byte)(i + 6);
                    tmp[i + 6] = Key[(i + 6)%c];
                    ExpandedKey[i + 7] = (byte)(i + 7);
                    tmp[i + 7] = Key[(i + 7)%c];
                    i = i + 8;
                } while (i <= 255);

            }
            catch
            {
                throw;
            }

            i = 0;
            j = 0;
            do
            {
                // j is a byte, so the sum wraps modulo 256 and always indexes inside the table.
                j += (byte)(ExpandedKey[i] + tmp[i]);
                j = (byte)j;
                byte ttmp = ExpandedKey[i];
                ExpandedKey[i] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;
                j += (byte)(ExpandedKey[i + 1] + tmp[i + 1]);
                j = (byte)j;
                ttmp = ExpandedKey[i + 1];
                ExpandedKey[i + 1] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;
                j += (byte)(ExpandedKey[i + 2] + tmp[i + 2]);
                j = (byte)j;
                ttmp = ExpandedKey[i + 2];
                ExpandedKey[i + 2] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;
                j += (byte)(ExpandedKey[i + 3] + tmp[i + 3]);
                j = (byte)j;
                ttmp = ExpandedKey[i + 3];
                ExpandedKey[i + 3] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;
                j += (byte)(ExpandedKey[i + 4] + tmp[i + 4]);
                j = (byte)j;
                ttmp = ExpandedKey[i + 4];
                ExpandedKey[i + 4] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;
                j += (byte)(ExpandedKey[i + 5] + tmp[i + 5]);
                j = (byte)j;
                ttmp = ExpandedKey[i + 5];
                ExpandedKey[i + 5] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;
                j += (byte)(ExpandedKey[i + 6] + tmp[i + 6]);
                j = (byte)j;
                ttmp = ExpandedKey[i + 6];
                ExpandedKey[i + 6] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;
                j += (byte)(ExpandedKey[i + 7] + tmp[i + 7]);
                j = (byte)j;
                ttmp = ExpandedKey[i + 7];
                ExpandedKey[i + 7] = ExpandedKey[(j)];
                ExpandedKey[j] = ttmp;

                i = i + 8;

            } while (i <= 255);
        }	

		/// <summary>
		/// Prepares the specified RC4 stream cipher context for encryption/decryption by creating a working table based on the specified key.
		/// </summary>
		/// <param name="Context">the RC4 stream cipher context to prepare</param>
		/// <param name="Key">the encryption key</param>
		public static void Initialize(ref TRC4Context Context, byte[] Key)
        {
            // Replaces a missing or wrongly sized table, so a default-constructed context also
            // works.
            if ((Context.TK != null ? Context.TK.Length : 0) != 256)
                Context.TK = new byte[256];

            byte[] exKey;
            // ExpandKey throws on a bad key before the context is touched, so the previous state
            // survives a failure.
            ExpandKey(Key, out exKey);

            Context.L = 0;
            Context.K = 0;

            SBUtils.__Global.Move(exKey, 0, Context.TK, 0, 256);
        }
	
		/// <summary>
		/// Encrypts the specified input data buffer and writes the resulting data into the supplied output buffer. 
		/// </summary>
		/// <param name="Context">RC4 stream cipher context</param>
		/// <param name="Buf">data to encrypt</param>
		/// <param name="OutBuf">an output buffer to write the output data to. If the buffer's length differs from the Size parameter, the buffer is reallocated.</param>
		/// <param name="Size">the size of the data to encrypt</param>
		public static bool Encrypt(ref TRC4Context Context, byte[] Buf, ref byte[] OutBuf, uint Size)
		{
			// OutBuf is reallocated whenever its length differs from Size, so a caller's buffer
			// can be replaced.
			if ((OutBuf != null ? OutBuf.Length : 0) != Size)
			    OutBuf = new byte[Size];
			int i;
			byte k = Context.K;
			byte l = Context.L;

            // When Size is 0, Size - 1 wraps to uint.MaxValue, which casts to -1, so the loop does
            // not run.
            for (i = 0; i <= (int)(Size - 1); ++i)
            {
                // The index update, the swap and the output lookup all use byte arithmetic and
                // wrap modulo 256.
                k++;
                byte tm = Context.TK[(k)];
                l += tm;
                Context.TK[(k)] = Context.TK[(l)];
                Context.TK[(l)] = tm;
                tm += Context.TK[(k)];
                OutBuf[i] = (byte)(Buf[i] ^ Context.TK[(tm)]);
            }
			// The indices are stored back so the next call continues the same keystream. Data
			// split across calls gives the same result as one call.
			Context.L = l;
			Context.K = k;
			return true;
		}

		/// <summary>
		/// Encrypts the specified input data buffer and writes the resulting data into the supplied output buffer. 
		/// </summary>
		/// <param name="Context">RC4 stream cipher context</param>
		/// <param name="Buf">data to encrypt</param>
		/// <param name="InSize">size of input data</param>
		/// <param name="OutBuf">an output buffer to write the output data to. If OutSize is less than InSize, the method fails and sets OutSize to InSize</param>
		/// <param name="OutSize">size of output data</param>
		public static bool Encrypt(ref TRC4Context Context, byte[] Buf, uint InSize, ref byte[] OutBuf, ref uint OutSize)
		{
			int i;
			byte k, l, tmp;

			// On failure it reports the required size through OutSize and leaves the context
			// unchanged.
			if (OutSize < InSize)
			{
				OutSize = InSize;
				return false;
			}

			k = Context.K;
			l = Context.L;

			// OutBuf is not reallocated here, so it must already hold at least InSize bytes.
			for (i = 0; i <= (int)(InSize - 1); ++i)
			{
				k ++;
				tmp = Context.TK[(k)];
				l += tmp;
				Context.TK[(k)] = Context.TK[(l)];
				Context.TK[(l)] = tmp;
				tmp += Context.TK[(k)];
                OutBuf[i] = (byte)(Buf[i] ^ Context.TK[(tmp)]);
			}

			Context.L = l;
			Context.K = k;
			OutSize = InSize;

			return true;
		}

		/// <summary>
		/// Decrypts the specified input data buffer and writes the resulting data into the supplied output buffer. 
		/// </summary>
		/// <param name="Context">RC4 stream cipher context</param>
		/// <param name="Buf">data to decrypt</param>
		/// <param name="OutBuf">an output buffer to write the output data to. If the buffer's length differs from the Size parameter, the buffer is reallocated.</param>
		/// <param name="Size">size of data to decrypt</param>
		public static bool Decrypt(ref TRC4Context Context, byte[] Buf, ref byte[] OutBuf, uint Size)
		{
			if ((OutBuf != null ? OutBuf.Length : 0) != Size)
			    OutBuf = new byte[Size];

			int i;
			byte k = Context.K;
			byte l = Context.L;

			// Decryption is the same XOR with the keystream as encryption. The same key and
			// position undo it.
			for (i = 0; i <= (int)(Size - 1); ++i)
			{
				k ++;
                byte tm = Context.TK[(k)];
                l += tm;
                Context.TK[(k)] = Context.TK[(l)];
                Context.TK[(l)] = tm;
                tm += Context.TK[(k)];
                OutBuf[i] = (byte)(Buf[i] ^ Context.TK[(tm)]);
			}

			Context.L = l;
			Context.K = k;

			return true;
		}

		/// <summary>
		/// Decrypts the specified input data buffer and writes the resulting data into the supplied output buffer. 
		/// </summary>
		/// <param name="Context">RC4 stream cipher context</param>
		/// <param name="Buf">data to decrypt</param>
		/// <param name="InSize">size of input data</param>
		/// <param name="OutBuf">an output buffer to write the output data to. If OutSize is less than InSize, the method fails and sets OutSize to InSize</param>
		/// <param name="OutSize">size of output data</param>
		public static bool Decrypt(ref TRC4Context Context, byte[] Buf, uint InSize, ref byte[] OutBuf, ref uint OutSize)
		{
			int i;
			byte k, l, tmp;

			if (OutSize < InSize)
			{
				OutSize = InSize;
				return false;
			}

			k = Context.K;
			l = Context.L;

			for (i = 0; i <= (int)(InSize - 1); ++i)
			{
				k ++;
				tmp = Context.TK[(k)];
				l += tmp;
				Context.TK[(k)] = Context.TK[(l)];
				Context.TK[(l)] = tmp;
				tmp += Context.TK[(k)];
                OutBuf[i] = (byte)(Buf[i] ^ Context.TK[(tmp)]);
			}

			Context.L = l;
			Context.K = k;
			OutSize = InSize;

			return true;
		}

		/// <summary>
		/// Finalizes the specified RC4 stream cipher context
		/// </summary>
		/// <param name="Context">the context to finalize</param>
		public static bool NFinalize(ref TRC4Context Context)
		{
			// The context holds only managed arrays, so there is nothing to release.
			return true;
		}
	
	}
}
