/*
 * Decodes a DSA signature blob into r and s by delegating to SBUtils.DecodeDSASignature, with
 * sizes passed by reference.
 */
namespace SBDSA
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class __Global
	{
		public static bool DecodeSignature(byte[] Blob, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			return SBUtils.__Global.DecodeDSASignature(Blob, ref R, ref RSize, ref S, ref SSize);
		}
	}
}
