// Stands in for the crypto library's Camellia unit (SBCamellia): BouncyCastle's CamelliaEngine.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBCamellia
{
	public class __Global
	{
		static void Expand(byte[] Key, bool Encrypt, out TSBCamelliaExpandedKey ExpandedKey)
		{
			ExpandedKey = new TSBCamelliaExpandedKey { Key = (byte[])Key.Clone(), Encrypt = Encrypt };
			TElBlockEngines.Bind(ExpandedKey, () => new CamelliaEngine(), new KeyParameter(Key));
		}

		public static void ExpandKeyForEncryption(byte[] Key, out TSBCamelliaExpandedKey ExpandedKey) { Expand(Key, true, out ExpandedKey); }
		public static void ExpandKeyForDecryption(byte[] Key, out TSBCamelliaExpandedKey ExpandedKey) { Expand(Key, false, out ExpandedKey); }

		/// <summary>The direction is the one the key was expanded for; LongKey (24/32-byte keys) is implied by the key.</summary>
		public static void EncryptBlock(ref uint B0, ref uint B1, ref uint B2, ref uint B3, TSBCamelliaExpandedKey ExpandedKey, bool LongKey)
		{
			TElBlockEngines.Run16(TElBlockEngines.Get(ExpandedKey, ExpandedKey.Encrypt), ref B0, ref B1, ref B2, ref B3);
		}
	}
}
