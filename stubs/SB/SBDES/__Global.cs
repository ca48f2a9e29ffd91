// Stands in for the crypto library's DES unit (SBDES): BouncyCastle's DES key schedule and rounds.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBDES
{
	public class __Global : DesEngine
	{
		// The expanded key is the 32-word DES schedule for one direction, and last that direction
		// (1 encrypts); the engines bound to it do the rounds.
		static void Expand(byte[] Key, bool Encrypt, ref uint[] ExpandedKey)
		{
			int[] w = GenerateWorkingKey(Encrypt, Key);
			ExpandedKey = new uint[w.Length + 1];
			for (int i = 0; i < w.Length; i++)
				ExpandedKey[i] = (uint)w[i];
			ExpandedKey[w.Length] = Encrypt ? 1u : 0u;
			TElBlockEngines.Bind(ExpandedKey, () => new DesEngine(), new KeyParameter(Key));
		}

		public static void ExpandKeyForEncryption(byte[] Key, ref uint[] ExpandedKey) { Expand(Key, true, ref ExpandedKey); }
		public static void ExpandKeyForDecryption(byte[] Key, ref uint[] ExpandedKey) { Expand(Key, false, ref ExpandedKey); }

		static void Block(byte[] b, uint[] Key)
		{
			TElBlockEngines.Get(Key, Key[Key.Length - 1] == 1).ProcessBlock(b, 0, b, 0);
		}

		static byte[] ToBytes(uint B0, uint B1)
		{
			byte[] b = new byte[8];
			for (int i = 0; i < 4; i++) { b[i] = (byte)(B0 >> (i * 8)); b[i + 4] = (byte)(B1 >> (i * 8)); }
			return b;
		}

		static void FromBytes(byte[] b, out uint B0, out uint B1)
		{
			B0 = 0; B1 = 0;
			for (int i = 0; i < 4; i++) { B0 |= (uint)b[i] << (i * 8); B1 |= (uint)b[i + 4] << (i * 8); }
		}

		public static void Encrypt(ref uint B0, ref uint B1, uint[] Key)
		{
			byte[] b = ToBytes(B0, B1);
			Block(b, Key);
			FromBytes(b, out B0, out B1);
		}

		public static void EncryptEDE(ref uint B0, ref uint B1, uint[] Key1, uint[] Key2, uint[] Key3)
		{
			byte[] b = ToBytes(B0, B1);
			Block(b, Key1);
			Block(b, Key2);
			Block(b, Key3);
			FromBytes(b, out B0, out B1);
		}
	}
}
