// Stands in for the crypto library's SEED unit (SBSeed): BouncyCastle's SeedEngine.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBSeed
{
	public class __Global
	{
		sealed class TBound { public byte[] Key; }

		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<byte[], TBound> Keys = new System.Runtime.CompilerServices.ConditionalWeakTable<byte[], TBound>();

		/// <summary>Codes one block with the raw 16-byte key: Direction 0 encrypts, 1 decrypts.</summary>
		public static void SeedCoding(ref uint B0, ref uint B1, ref uint B2, ref uint B3, byte[] Key, int Direction)
		{
			// The caller keeps one key array and may overwrite it, so engines are rebound when its content changes.
			TBound b = Keys.GetOrCreateValue(Key);
			if (b.Key == null || !System.Linq.Enumerable.SequenceEqual(b.Key, Key))
			{
				b.Key = (byte[])Key.Clone();
				TElBlockEngines.Bind(b, () => new SeedEngine(), new KeyParameter(b.Key));
			}
			TElBlockEngines.Run16(TElBlockEngines.Get(b, Direction == 0), ref B0, ref B1, ref B2, ref B3);
		}
	}
}
