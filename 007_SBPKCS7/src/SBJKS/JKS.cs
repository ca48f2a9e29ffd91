namespace SBJKS
{
	using System;

	/* JKS entry. */
	struct TEntry {
		internal string Alias;
		internal System.DateTime CreationDate;
		/* when was added to the store */
		internal byte[] EncodedKey;
		internal SBX509.TElX509Certificate[] Certificate_Chain;
		internal int Cert_Count;
		/* number of certificates in above chain */
	};

	public class __Global {
		public const int E_JKS_FORMAT_ERROR     = 1;
		public const int E_JKS_READ_ERROR       = 2;
		public const int E_JKS_WRITE_ERROR      = 3;
		public const int E_JKS_VERSION_ERROR    = 4;
		public const int E_JKS_KEY_FORMAT_ERROR = 5;
		public const int E_JKS_UNKNOWN_CERT     = 6;
		public const int E_JKS_CHECKSUM         = 7;
		public const int E_JKS_SIGNATURE        = 8;
		public const int E_JKS_NO_SPACE         = 9;

		internal static DateTime IncDay(DateTime ADate, int Delta) {
			return ADate.AddDays((double)Delta);
		}

		internal static DateTime IncMilliSecond(DateTime ATime, int Delta) {
			return ATime.AddMilliseconds((double)Delta);
		}

		internal static int DaysBetween(DateTime ADate1, DateTime ADate2) {
			TimeSpan timeDiff = ADate1.Subtract(ADate2);
			// Counts whole days only, rounded toward zero, then made non-negative, so argument
			// order does not matter.
			int result = timeDiff.Days;
			if (result<0)
				result = -result;
			return result;
		}

		internal static int MilliSecondOfTheDay(DateTime ADate) {
			return (int)ADate.TimeOfDay.TotalMilliseconds;
		}

		/// <summary>
		/// Only lengths 1, 2 and 4 are read; any other length gives 0. Example: {0x01,0x02} gives
		/// 258.
		/// </summary>
		internal static uint BEData2Int(byte[] Buffer, int Len) {
			switch (Len) {
				case 1:
					return Buffer[0];
				case 2:
					return ((uint)Buffer[0] << 8) + Buffer[1];
				case 4:
					return ((uint)Buffer[0] << 24) + ((uint)Buffer[1] << 16) +
						((uint)Buffer[2] << 8) + (uint)Buffer[3];
			}
			return 0;
		}

		internal static void Int2BEData(uint Data, ref byte[] Buffer, int Len) {
			int i;

			// Fills from the last byte backward; bytes beyond Len are dropped. Example: 258 with
			// Len 2 gives {0x01,0x02}.
			for (i = Len; i >= 1; i--) {
				Buffer[i-1] = (byte)(Data & 255);
				Data >>= 8;
			}
		}

		internal static byte[] StringToWide(string St) {
			System.Text.Encoding enc;
			byte[] b;
			enc = System.Text.Encoding.UTF8;
			b = enc.GetBytes(St);

			// Each char becomes two output bytes, low byte first, so the length is twice the
			// char count.
			int l = (St!=null?St.Length:0)*2;
			byte[] sb = new byte[l];
			for (int i = 0; i < l / 2; i++) {
				if (St[i]<= 127)
				{
					sb[i*2] = (byte) St[i];
					sb[i*2 + 1] = 0;
				}
				else {
					// Chars above 127 keep both bytes of their UTF-16 code unit.
					sb[i * 2] = (byte) (St[i] & 0xFF);
					sb[i * 2 + 1] = (byte) ((St[i] >> 8) & 0xFF);
				}
			}

			return sb;
		}

		internal static byte[] StringToUniBe(string St) {
			if ((St != null?St.Length:0) > 0) {
				byte[] sb = StringToWide(St);
				// Swaps St.Length pairs; the wide form holds one pair per char, so every pair is
				// swapped.
				for (int i = 1; i <= (St != null?St.Length:0); i++) {
					byte c = sb[(i-1)*2];
					sb[(i-1)*2] = sb[(i-1)*2 + 1];
					sb[(i-1)*2 + 1] = c;
				}
				return sb;
			}
			else
				return SBUtils.__Global.EmptyArray;
		}
	}

	public class Unit : __Global {
		public Unit() {
		}
	}
}
