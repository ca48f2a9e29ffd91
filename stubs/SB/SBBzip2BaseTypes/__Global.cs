// Stands in for the tables of the library's bzip2 units (not shipped): bzip2's CRC-32 table and its randomisation table.
namespace SBBzip2BaseTypes
{
	public class __Global
	{
		/// <summary>CRC-32 with polynomial 0x04C11DB7, most significant bit first, as bzip2 uses.</summary>
		public static readonly uint[] BZ2_crc32Table = MakeCrcTable();

		/// <summary>bzip2's randomisation table, as SharpZipLib keeps it (in a class it does not make public).</summary>
		public static readonly int[] BZ2_rNums = (int[])typeof(ICSharpCode.SharpZipLib.BZip2.BZip2InputStream).Assembly
			.GetType("ICSharpCode.SharpZipLib.BZip2.BZip2Constants").GetField("RandomNumbers").GetValue(null);

		private static uint[] MakeCrcTable()
		{
			uint[] t = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i << 24;
				for (int k = 0; k < 8; k++)
					c = (c & 0x80000000) != 0 ? (c << 1) ^ 0x04C11DB7 : c << 1;
				t[i] = c;
			}
			return t;
		}
	}
}
