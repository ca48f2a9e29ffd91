/*
 * Encodes r and s into a DSA signature blob through SBUtils.EncodeDSASignature.
 */
using SBUtils;
using SBASN1Tree;
using SBConstants;

namespace SBDSA
{
	public partial class __Global
	{
		public static bool EncodeSignature(byte[] R, byte[] S, ref byte[] Blob, ref int BlobSize)
		{
			return SBUtils.__Global.EncodeDSASignature(R, S, ref Blob, ref BlobSize);
		}
	}
}
