// Stand-in for the crypto library's SBUtils unit: the forms the crypto providers and public-key units call.
namespace SBUtils
{
	public partial class __Global
	{
		/// <summary>Fills the first Count bytes of Buffer with random bytes.</summary>
		public static void SBRndGenerate(ref byte[] Buffer, int Count)
		{
			SBRndGenerate(Buffer, 0, Count);
		}

		/// <summary>Compares a buffer with a buffer constant (a text constant converts to one).</summary>
		public static bool CompareContent(byte[] A, TBufferTypeConst B)
		{
			return CompareContent(A, (byte[])B);
		}
	}
}
