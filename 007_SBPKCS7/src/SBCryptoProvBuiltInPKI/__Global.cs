/*
 * Holds the tag strings that name RSA key formats and a helper that removes leading zero bytes
 * from a byte array.
 */
using System;
using System.Runtime.InteropServices;

namespace SBCryptoProvBuiltInPKI {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public sealed class __Global
	{
		private __Global()
		{
		}
		
		internal static readonly SBUtils.TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_PKCS1 = ( SBUtils.TBufferTypeConst ) "pkcs#1";

		internal static readonly SBUtils.TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_OAEP = ( SBUtils.TBufferTypeConst ) "oaep";

		internal static readonly SBUtils.TBufferTypeConst SB_KEYPROP_RSA_KEYFORMAT_PSS = ( SBUtils.TBufferTypeConst ) "pss";

		/// <summary>
		/// Counts the leading zero bytes, then copies the rest. If that leaves nothing, as with an
		/// all-zero input, the result is the one-byte array {0} rather than an empty one. Example:
		/// {0,0,5,7} gives {5,7}.
		/// </summary>
		internal static byte[] TrimParam(byte[] Par)
		{
			int i = 0;
			while (i < ((Par != null) ? ((System.Array) Par).Length : 0) && Par[i] == 0)
				i = i + 1;
			byte[] Buf = SBUtils.__Global.Copy(Par, i, ((Par != null) ? ((System.Array) Par).Length : 0) - i);
			if (((Buf != null) ? ((System.Array) Buf).Length : 0) == 0) {
				SBUtils.__Global.SetLength(ref Buf, 1);
				Buf[0] = 0;
			}
			return Buf;
		}
	}
}
