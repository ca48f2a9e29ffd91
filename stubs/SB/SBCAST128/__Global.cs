// Stands in for the crypto library's CAST-128 unit (SBCAST128): BouncyCastle's Cast5Engine.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBCAST128
{
	public class __Global
	{
		/// <summary>The expanded key holds the key's words; the engines bound to it do the rounds.</summary>
		public static void ExpandKey(byte[] Key, out uint[] ExpandedKey)
		{
			ExpandedKey = TElBlockEngines.BytesToWords(Key);
			TElBlockEngines.Bind(ExpandedKey, () => new Cast5Engine(), new KeyParameter(Key));
		}

		public static void Encrypt16(ref uint B0, ref uint B1, ref uint[] ExpandedKey)
		{
			TElBlockEngines.Run8(TElBlockEngines.Get(ExpandedKey, true), ref B0, ref B1);
		}

		public static void Decrypt16(ref uint B0, ref uint B1, ref uint[] ExpandedKey)
		{
			TElBlockEngines.Run8(TElBlockEngines.Get(ExpandedKey, false), ref B0, ref B1);
		}
	}
}
