// Stands in for the crypto library's Twofish unit (SBTwofish): BouncyCastle's TwofishEngine.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBTwofish
{
	public class __Global
	{
		public static void ExpandKey(byte[] Key, ref TTwofishExpandedKey ExpandedKey)
		{
			ExpandedKey = new TTwofishExpandedKey { Key = (byte[])Key.Clone() };
			TElBlockEngines.Bind(ExpandedKey, () => new TwofishEngine(), new KeyParameter(Key));
		}

		public static void EncryptBlock(TTwofishExpandedKey ExpandedKey, ref uint B0, ref uint B1, ref uint B2, ref uint B3)
		{
			TElBlockEngines.Run16(TElBlockEngines.Get(ExpandedKey, true), ref B0, ref B1, ref B2, ref B3);
		}

		public static void DecryptBlock(TTwofishExpandedKey ExpandedKey, ref uint B0, ref uint B1, ref uint B2, ref uint B3)
		{
			TElBlockEngines.Run16(TElBlockEngines.Get(ExpandedKey, false), ref B0, ref B1, ref B2, ref B3);
		}
	}
}
