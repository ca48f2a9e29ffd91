// Stands in for the crypto library's CRC unit (SBCRC): the CRC-32 of zlib/PKZIP (polynomial 0xEDB88320).
namespace SBCRC
{
	public class __Global
	{
		static uint[] Table;

		/// <summary>CRC-32 of Count bytes from Start, continuing from Crc (0 to start).</summary>
		public static uint CRC32(byte[] Buffer, int Start, int Count, uint Crc = 0)
		{
			if (Table == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				Table = t;
			}
			uint r = ~Crc;
			for (int i = Start; i < Start + Count; i++)
				r = Table[(r ^ Buffer[i]) & 0xFF] ^ (r >> 8);
			return ~r;
		}
	}
}
