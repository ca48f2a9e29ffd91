// Stand-in for the images the wallet hosts draw (captcha, visual PIN): the digits drawn as a plain baseline JPEG.
using System.Collections.Generic;
using System.IO;

namespace Stubs.Servers
{
    public static class DigitsImage
    {
        // 3x5 glyphs, one 8x8 block per dot
        private static readonly string[] Font =
        {
            "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
            "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111"
        };

        public static byte[] Jpeg(string digits)
        {
            int width = digits.Length * 4 + 1, height = 7;
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0, 67, 0 }, 0, 7);
            for (int i = 0; i < 64; i++) ms.WriteByte(8);
            ms.Write(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(height * 8 >> 8), (byte)(height * 8), (byte)(width * 8 >> 8), (byte)(width * 8), 1, 1, 0x11, 0 }, 0, 13);
            var dcBits = new byte[] { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
            ms.Write(new byte[] { 0xFF, 0xC4, 0, 31, 0x00 }, 0, 5);
            ms.Write(dcBits, 0, 16);
            for (byte i = 0; i < 12; i++) ms.WriteByte(i);
            ms.Write(new byte[] { 0xFF, 0xC4, 0, 20, 0x10, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, 0, 22);
            ms.Write(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0x00, 0, 63, 0 }, 0, 10);

            // canonical codes of the DC table
            var codes = new int[12];
            var lengths = new int[12];
            int code = 0, k = 0;
            for (int len = 1; len <= 16; len++, code <<= 1)
                for (int n = 0; n < dcBits[len - 1]; n++, code++, k++)
                {
                    codes[k] = code;
                    lengths[k] = len;
                }

            var bits = new List<bool>();
            int previous = 0;
            for (int by = 0; by < height; by++)
                for (int bx = 0; bx < width; bx++)
                {
                    int dc = Dot(digits, bx, by) ? -128 : 127;
                    int diff = dc - previous, size = 0;
                    previous = dc;
                    for (int a = diff < 0 ? -diff : diff; a > 0; a >>= 1) size++;
                    Put(bits, codes[size], lengths[size]);
                    Put(bits, diff < 0 ? diff - 1 : diff, size);
                    bits.Add(false); // end of block: no AC coefficients
                }
            while (bits.Count % 8 != 0) bits.Add(true);
            for (int i = 0; i < bits.Count; i += 8)
            {
                int b = 0;
                for (int j = 0; j < 8; j++) b = (b << 1) | (bits[i + j] ? 1 : 0);
                ms.WriteByte((byte)b);
                if (b == 0xFF) ms.WriteByte(0);
            }
            ms.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
            return ms.ToArray();
        }

        private static bool Dot(string digits, int bx, int by)
        {
            int x = bx - 1, y = by - 1;
            if (x < 0 || y < 0 || y >= 5 || x % 4 == 3) return false;
            int index = x / 4, c = digits[index] - '0';
            return c >= 0 && c <= 9 && Font[c][y * 3 + x % 4] == '1';
        }

        private static void Put(List<bool> bits, int value, int count)
        {
            for (int i = count - 1; i >= 0; i--) bits.Add(((value >> i) & 1) != 0);
        }
    }
}
