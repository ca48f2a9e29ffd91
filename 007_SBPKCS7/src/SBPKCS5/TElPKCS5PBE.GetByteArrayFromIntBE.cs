/*
 * Encodes a 32-bit integer as four big-endian bytes. PBKDF2 appends this to the salt as its block
 * counter, so 1 becomes 00 00 00 01.
 */
using SBUtils;
using SBConstants;
using SBASN1Tree;
namespace SBPKCS5
{
	public partial class TElPKCS5PBE : TSBDisposableBase
	{
		private byte[] GetByteArrayFromIntBE(int Value)
		{
			byte[] result = null;
			SBUtils.__Global.SetLength(ref result, 4);

			result[0] = (byte)(Value >> 24);
			result[1] = (byte)((Value >> 16) & 0xFF);
			result[2] = (byte)((Value >> 8) & 0xFF);
			result[3] = (byte)(Value & 0xFF);

			return result;
		}
	}
}
