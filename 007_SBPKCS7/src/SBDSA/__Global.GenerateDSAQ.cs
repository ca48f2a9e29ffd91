/*
 * Makes an odd 160-bit q candidate. Twenty-five random bytes are hashed with SHA-1, then hashed
 * again with the last byte replaced by Seed[24] + 1, and the two digests are XORed. The top and
 * bottom bits are forced on, and the random bytes are stored back into Seed.
 */
using SBUtils;
using SBConstants;
using SBSHA;
using SBMath;
using System.Security.Cryptography;

namespace SBDSA
{
	public partial class __Global
	{
		internal static void GenerateDSAQ(ref TLInt Q, ref byte[] Seed)
		{
			byte[] ARandom = new byte[25];
			byte[] Tmp2 = new byte[20];

			int i;
			SBUtils.TMessageDigest160 Digest1, Digest2;
			byte[] Buf1, Buf2;

			using (RandomNumberGenerator Rng = RandomNumberGenerator.Create())
				Rng.GetBytes(ARandom);
			Digest1 = SBSHA.__Global.HashSHA1(ARandom, 25);
			ARandom[24] = (byte)(Seed[24] + 1);
			Digest2 = SBSHA.__Global.HashSHA1(ARandom, 25);
			Buf1 = SBUtils.__Global.DigestToByteArray160(Digest1);
			Buf2 = SBUtils.__Global.DigestToByteArray160(Digest2);
			for (i = 0; i <= 19; i++)
				Tmp2[i] = (byte)(Buf1[i] ^ Buf2[i]);

			if ((Tmp2[0] & 0x80) == 0)
				Tmp2[0]=(byte)((Tmp2[0]&0x7F)|0x80);

			Tmp2[19] |= 1;

			SBUtils.__Global.PointerToLInt(ref Q, Tmp2, 20);
			SBUtils.__Global.Move(ARandom, 0, Seed, 0, 25);
		}
	}
}
