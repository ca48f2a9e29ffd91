// Stand-in for the crypto library's SBUtils unit: the string helper the charset streams call.
namespace SBUtils
{
	public partial class __Global
	{
		/// <summary>The string's UTF-16 (little-endian) bytes, the counterpart of WideStringOf.</summary>
		public static byte[] WideBytesOf(string S)
		{
			return System.Text.Encoding.Unicode.GetBytes(S ?? "");
		}
	}
}
