// Stands in for the crypto library's Serpent unit (SBSerpent): BouncyCastle's SerpentEngine.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBSerpent
{
	public class __Global
	{
		/// <summary>The table's first row holds the key's words; the engines bound to it do the rounds.</summary>
		public static void ExpandKey(byte[] Key, ref uint[,] ExpandedKey)
		{
			uint[] w = TElBlockEngines.BytesToWords(Key);
			ExpandedKey = new uint[33, 8];
			for (int i = 0; i < w.Length && i < 8; i++)
				ExpandedKey[0, i] = w[i];
			TElBlockEngines.Bind(ExpandedKey, () => new SerpentEngine(), new KeyParameter(Key));
		}

		public static void EncryptBlock(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[,] ExpandedKey)
		{
			TElBlockEngines.Run16(TElBlockEngines.Get(ExpandedKey, true), ref B0, ref B1, ref B2, ref B3);
		}

		public static void DecryptBlock(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[,] ExpandedKey)
		{
			TElBlockEngines.Run16(TElBlockEngines.Get(ExpandedKey, false), ref B0, ref B1, ref B2, ref B3);
		}
	}
}
