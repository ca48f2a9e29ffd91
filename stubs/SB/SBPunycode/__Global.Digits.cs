// Stand-in for the crypto library's SBPunycode unit: the digit encoder of RFC 3492 (the decoder is in the unit's file).
namespace SBPunycode
{
	public partial class __Global
	{
		/// <summary>0-25 give a-z (A-Z when Flag is set), 26-35 give 0-9.</summary>
		internal static char EncodeDigit(int d, bool Flag)
		{
			return (char)(d + 22 + 75 * (d < 26 ? 1 : 0) - ((Flag ? 1 : 0) << 5));
		}
	}
}
