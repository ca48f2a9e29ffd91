/*
 * Supplies helpers for the built-in symmetric modes: GCMInc32 and CCMInc24 step the big-endian
 * counter held in the low bytes of a 16-byte counter block, GMULT multiplies two 128-bit blocks in
 * GCM's binary field, and GHASH and GHASHData chain that multiply over one block or a run of
 * blocks. Each helper that checks its sizes returns quietly on a mismatch and leaves its output
 * untouched, so a caller sees no error. BitCount reports the bit length of a long.
 */
namespace SBCryptoProvBuiltInSym {
    using System;
    
    #region auxilliary classes and functions for the Builtin symmetric crypto plug-in class
    using SBUtils;
    using SBCryptoProv;
    public class __Global {
        public const int SYMMETRIC_BLOCK_SIZE = 0x4000;
        public const TSBBuiltInSymmetricCryptoMode SYMMETRIC_DEFAULT_MODE = TSBBuiltInSymmetricCryptoMode.cmCBC;

        internal static void GCMInc32(ref byte[] Buffer, ref byte[] OutBuffer)
        {
            uint tmp;

            // Only the length of Buffer and matching lengths are checked here, but bytes 12 to 15
            // are read below, so the counter block is expected to be 16 bytes.
            if (((Buffer) == null ? 0 : ((Array) (Buffer)).Length) < 0x04 || 
                ((OutBuffer) == null ? 0 : ((Array) (OutBuffer)).Length) != 
                ((Buffer) == null ? 0 : ((Array) (Buffer)).Length))
            {
                return;
            }
            
            // Reads bytes 12 to 15 as a big-endian 32-bit counter and adds one; uint arithmetic
            // wraps, so FF FF FF FF becomes 00 00 00 00 with no carry into byte 11, while 00 00 01
            // FF becomes 00 00 02 00.
            tmp = (uint) ((uint) Buffer[0x0F] + (uint) (Buffer[0x0E] << 8) + (uint) (Buffer[0x0D] << 0x10) + (uint) (Buffer[0x0C] << 0x18) + 1);
            OutBuffer[0x0F] = (byte) (tmp & 0xFF);
            OutBuffer[0x0E] = (byte) ((tmp >> 8) & 0xFF);
            OutBuffer[0x0D] = (byte) ((tmp >> 0x10) & 0xFF);
            OutBuffer[0x0C] = (byte) ((tmp >> 0x18) & 0xFF);
            // When the output is a separate array, the 12 leading bytes are copied so it holds the
            // whole next counter block; in-place calls skip the copy.
            if (Buffer != OutBuffer)
            {
                for (int i = 0, step_ = 1, stop_ = (12 - 1); i <= stop_; i += step_)
                {
                    OutBuffer[i] = Buffer[i];
                }
            }
        }

        internal static void CCMInc24(ref byte[] Buffer, ref byte[] OutBuffer)
        {
            uint tmp;

            if (((Buffer) == null ? 0 : ((Array) (Buffer)).Length) != 0x10 || 
                ((OutBuffer) == null ? 0 : ((Array) (OutBuffer)).Length) != 
                ((Buffer) == null ? 0 : ((Array) (Buffer)).Length))
            {
                return;
            }
            
            // Only the low 24 bits, bytes 13 to 15, form the counter; a sum of 0x1000000 writes
            // back as 00 00 00, so the counter wraps without touching byte 12.
            tmp = (uint) ((uint) (Buffer[0x0F] + (Buffer[0x0E] << 8) + (Buffer[0x0D] << 0x10)) + 1);
            OutBuffer[0x0F] = (byte) (tmp & 0xFF);
            OutBuffer[0x0E] = (byte) ((tmp >> 8) & 0xFF);
            OutBuffer[0x0D] = (byte) ((tmp >> 0x10) & 0xFF);
            if (Buffer != OutBuffer)
            {
                // Bytes 0 to 12 are carried over unchanged when the output is a separate array.
                for (int i = 0, step_ = 1, stop_ = (13 - 1); i <= stop_; i += step_)
                {
                    OutBuffer[i] = Buffer[i];
                }
            }
        }

        internal static void GMULT(byte[] X, byte[] Y, 
            ref byte[] Res)
        {
            uint[] tmp;
            uint[] tmp1;
            bool carry;

            // X is loaded as four big-endian words, with word 0 holding bytes 0 to 3; this is the
            // value that is shifted right one bit per step.
            tmp = new uint[] { 
                (
                    (uint) X[0x03] + 
                    (uint) (X[0x02] << 8) + 
                    (uint) (X[1] << 16) + 
                    (uint) (X[0] << 24)
                ), 
                (
                    (uint) X[0x07] + 
                    (uint) (X[0x06] << 8) + 
                    (uint) (X[0x05] << 16) + 
                    (uint) (X[4] << 24)
                ), 
                (
                    (uint) X[11] + 
                    (uint) (X[0x0A] << 8) + 
                    (uint) (X[9] << 16) + 
                    (uint) (X[8] << 24)
                ), 
                (
                    (uint) X[0x0F] + 
                    (uint) (X[14] << 8) + 
                    (uint) (X[13] << 16) + 
                    (uint) (X[12] << 24)
                )
            };
            tmp1 = new uint[4];
            for (int i = 0, step_ = 1, stop_ = (4 - 1); i <= stop_; i += 
                step_)
            {
                tmp1[i] = 0;
            }
            // Walks the 128 bits of Y from byte 0 downward and, within each byte, from the highest
            // bit to the lowest; each set bit XORs the current shifted X into the accumulator.
            for (int i2 = 0, step_2 = 1, stop_2 = 127; i2 <= stop_2; i2 += 
                step_2)
            {
                if ((Y[(i2 >> 3)] & gk[(i2 & 0x07)]) != 0)
                {
                    tmp1[0] = tmp1[0] ^ tmp[0];
                    tmp1[1] = tmp1[1] ^ tmp[1];
                    tmp1[2] = tmp1[2] ^ tmp[2];
                    tmp1[3] = tmp1[3] ^ tmp[3];
                }
                // Shifting right by one divides by x in the field; a bit falling off word 3 is
                // folded back by XORing 0xE1 into the top byte, GCM's reduction constant.
                carry = (tmp[3] & 0x01) != 0;
                tmp[3] = (uint) ((tmp[3] >> 1) | (tmp[2] << 31));
                tmp[2] = (uint) ((tmp[2] >> 1) | (tmp[1] << 31));
                tmp[1] = (uint) ((tmp[1] >> 1) | (tmp[0] << 31));
                tmp[0] = (uint) (tmp[0] >> 1);
                if (carry) tmp[0] = tmp[0] ^ (0xE1u << 24);
            }
            // Res is written only here, after all reads of X and Y, so GHASH and GHASHData can
            // pass the same array as X and Res.
            Res[0x00] = (byte) ((tmp1[0] >> 24) & 0xFF);
            Res[0x01] = (byte) ((tmp1[0] >> 16) & 0xFF);
            Res[0x02] = (byte) ((tmp1[0] >> 8) & 0xFF);
            Res[0x03] = (byte) (tmp1[0] & 0xFF);
            Res[0x04] = (byte) ((tmp1[1] >> 24) & 0xFF);
            Res[0x05] = (byte) ((tmp1[1] >> 16) & 0xFF);
            Res[0x06] = (byte) ((tmp1[1] >> 8) & 0xFF);
            Res[0x07] = (byte) (tmp1[1] & 0xFF);
            Res[0x08] = (byte) ((tmp1[2] >> 24) & 0xFF);
            Res[0x09] = (byte) ((tmp1[2] >> 16) & 0xFF);
            Res[0x0A] = (byte) ((tmp1[2] >> 8) & 0xFF);
            Res[0x0B] = (byte) (tmp1[2] & 0xFF);
            Res[0x0C] = (byte) ((tmp1[3] >> 24) & 0xFF);
            Res[0x0D] = (byte) ((tmp1[3] >> 16) & 0xFF);
            Res[14] = (byte) ((tmp1[3] >> 8) & 0xFF);
            Res[0x0F] = (byte) (tmp1[3] & 0xFF);
        }

        internal static void GHASH(byte[] Y, byte[] X, byte[] H, 
            ref byte[] NewY)
        {
            // All four blocks must be exactly 16 bytes; otherwise NewY is left as it was.
            if ((((Y) == null ? 0 : ((Array) (Y)).Length) != 0x10) || 
                (((X) == null ? 0 : ((Array) (X)).Length) != 0x10) || 
                (((H) == null ? 0 : ((Array) (H)).Length) != 0x10) || 
                (((NewY) == null ? 0 : ((Array) (NewY)).Length) != 0x10))
            {
                return;
            }
            for (int i = 0, step_ = 1, stop_ = 15; i <= stop_; i += step_)
            {
                NewY[i] = (byte) (Y[i] ^ X[i]);
            }
            // NewY becomes (Y XOR X) times H, one step of the GHASH chain.
            GMULT(NewY, H, ref NewY);
        }

        // GCM auxilliary functions
        internal static void GHASHData(byte[] X, byte[] H, ref byte[] Res)
        {
            byte[] tmp;

            // X must be a whole number of 16-byte blocks, including zero blocks; for empty X the
            // loop never runs and Res receives 16 zero bytes.
            if ((((X) == null ? 0 : ((Array) (X)).Length) & 15) != 0 || 
                ((H) == null ? 0 : ((Array) (H)).Length) != 0x10 || 
                ((Res) == null ? 0 : ((Array) (Res)).Length) != 0x10)
            {
                return;
            }
            tmp = null;
            try
            {
                SBUtils.__Global.SetLength(ref tmp, 16);
                SBUtils.__Global.FillChar(tmp, 16, 0, 0);
                // Starting from a zero block, each block is XORed in and the result multiplied by
                // H; for 32 bytes this gives ((X0 times H) XOR X1) times H.
                for (int i = 0, step_ = 1, 
                    stop_ = ((((X) == null ? 0 : 
                    ((Array)(X)).Length) >> 4) - 1); i <= stop_; i += step_)
                {
                    for (int j = 0, step_1 = 1, stop_1 = 15; j <= stop_1; j += step_1)
                    {
                        tmp[j] = (byte) (tmp[j] ^ X[(i << 4) + j]);
                    }
                    GMULT(tmp, H, ref tmp);
                }
                for (int i0 = 0, step_0 = 1, stop_0 = 15; i0 <= stop_0; i0 += 
                    step_0)
                {
                    Res[i0] = tmp[i0];
                }
            } finally
            {
                tmp = null;
            }
        }

        /// <summary>
        /// Single-bit masks indexed by bit position within a byte, highest bit first, matching
        /// GMULT's bit order.
        /// </summary>
        private readonly static byte[] gk = new byte[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

        /// <summary>
        /// Calculates the number of significant bits of the given long integer value.
        /// </summary>
        /// <param name="A">
        /// The positive integer value.
        /// </param>
        /// <returns>
        /// The position of the highest bit set, or 0 if <i>A</i> is not positive.
        /// </returns>
        internal static int BitCount(long A)
        {
            int Result = 0;
            
            // Shifts A right until it is zero, counting the steps: 5 (binary 101) gives 3, and 0
            // or any negative value gives 0 at once.
            while (true)
            {
                if (A <= 0)
                {
                    break;
                }
                A >>= 1;
                Result++;
            }
            return Result;
        }
        
    }

    #endregion
    #region auxilliary classes and functions for the Builtin symmetric crypto plug-in class
    /// <summary>
    /// Derives from __Global only, so its static helpers and constants can be reached through this
    /// name as well.
    /// </summary>
    public class Unit : __Global {}
    #endregion
}
