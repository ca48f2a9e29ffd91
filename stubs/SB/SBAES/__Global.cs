// Stands in for the crypto library's AES unit (SBAES): the block work is BouncyCastle's AesEngine.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBAES
{
	public class __Global
	{
		// The expanded key holds the key's words and, last, the direction (1 encrypts); the
		// engines bound to it do the rounds.
		static void Expand(byte[] Key, int Size, uint Encrypt, out uint[] ExpandedKey)
		{
			byte[] k = new byte[Size];
			System.Array.Copy(Key, k, System.Math.Min(Size, Key.Length));
			ExpandedKey = new uint[Size / 4 + 1];
			TElBlockEngines.BytesToWords(k).CopyTo(ExpandedKey, 0);
			ExpandedKey[Size / 4] = Encrypt;
			TElBlockEngines.Bind(ExpandedKey, () => new AesEngine(), new KeyParameter(k));
		}

		static void Invert(ref uint[] ExpandedKey)
		{
			byte[] k = TElBlockEngines.WordsToBytes(ExpandedKey, (ExpandedKey.Length - 1) * 4);
			Expand(k, k.Length, 0, out ExpandedKey);
		}

		public static void ExpandKeyForEncryption128(byte[] Key, out uint[] ExpandedKey) { Expand(Key, 16, 1, out ExpandedKey); }
		public static void ExpandKeyForEncryption192(byte[] Key, out uint[] ExpandedKey) { Expand(Key, 24, 1, out ExpandedKey); }
		public static void ExpandKeyForEncryption256(byte[] Key, out uint[] ExpandedKey) { Expand(Key, 32, 1, out ExpandedKey); }
		public static void ExpandKeyForDecryption128(ref uint[] ExpandedKey) { Invert(ref ExpandedKey); }
		public static void ExpandKeyForDecryption192(ref uint[] ExpandedKey) { Invert(ref ExpandedKey); }
		public static void ExpandKeyForDecryption256(ref uint[] ExpandedKey) { Invert(ref ExpandedKey); }

		static void Run(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[] Key)
		{
			TElBlockEngines.Run16(TElBlockEngines.Get(Key, Key[Key.Length - 1] == 1), ref B0, ref B1, ref B2, ref B3);
		}

		public static void Encrypt128(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[] Key) { Run(ref B0, ref B1, ref B2, ref B3, Key); }
		public static void Encrypt192(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[] Key) { Run(ref B0, ref B1, ref B2, ref B3, Key); }
		public static void Encrypt256(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[] Key) { Run(ref B0, ref B1, ref B2, ref B3, Key); }
		public static void Decrypt128(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[] Key) { Run(ref B0, ref B1, ref B2, ref B3, Key); }
		public static void Decrypt192(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[] Key) { Run(ref B0, ref B1, ref B2, ref B3, Key); }
		public static void Decrypt256(ref uint B0, ref uint B1, ref uint B2, ref uint B3, uint[] Key) { Run(ref B0, ref B1, ref B2, ref B3, Key); }

		public static void Encrypt128(byte[] InBuf, uint[] Key, out byte[] OutBuf)
		{
			OutBuf = new byte[16];
			TElBlockEngines.Get(Key, true).ProcessBlock(InBuf, 0, OutBuf, 0);
		}
	}
}
