// Stands in for the block-cipher plumbing of the crypto library: binds an expanded key to a BouncyCastle engine.
using System.Runtime.CompilerServices;
using Org.BouncyCastle.Crypto;

namespace SBBlockCipher
{
	public static class TElBlockEngines
	{
		sealed class TPair { public IBlockCipher Enc, Dec; }

		static readonly ConditionalWeakTable<object, TPair> Engines = new ConditionalWeakTable<object, TPair>();

		/// <summary>Binds to Key (an expanded-key object) two engines made by Make, one per direction.</summary>
		public static void Bind(object Key, System.Func<IBlockCipher> Make, ICipherParameters Params)
		{
			TPair p = new TPair { Enc = Make(), Dec = Make() };
			p.Enc.Init(true, Params);
			p.Dec.Init(false, Params);
			Engines.AddOrUpdate(Key, p);
		}

		public static IBlockCipher Get(object Key, bool Encrypt)
		{
			TPair p;
			if (Key == null || !Engines.TryGetValue(Key, out p))
				throw new System.InvalidOperationException("Key not expanded");
			return Encrypt ? p.Enc : p.Dec;
		}

		public static byte[] WordsToBytes(uint[] W, int Count)
		{
			byte[] r = new byte[Count];
			for (int i = 0; i < Count; i++)
				r[i] = (byte)(W[i >> 2] >> ((i & 3) * 8));
			return r;
		}

		public static uint[] BytesToWords(byte[] B)
		{
			uint[] r = new uint[(B.Length + 3) / 4];
			for (int i = 0; i < B.Length; i++)
				r[i >> 2] |= (uint)B[i] << ((i & 3) * 8);
			return r;
		}

		static void Put(uint W, byte[] B, int Off)
		{
			for (int i = 0; i < 4; i++)
				B[Off + i] = (byte)(W >> (i * 8));
		}

		static uint Take(byte[] B, int Off)
		{
			return (uint)(B[Off] | (B[Off + 1] << 8) | (B[Off + 2] << 16) | (B[Off + 3] << 24));
		}

		/// <summary>Runs one 8-byte block given as two words holding its bytes little-endian, as the callers pack them.</summary>
		public static void Run8(IBlockCipher E, ref uint B0, ref uint B1)
		{
			byte[] b = new byte[8];
			Put(B0, b, 0); Put(B1, b, 4);
			E.ProcessBlock(b, 0, b, 0);
			B0 = Take(b, 0); B1 = Take(b, 4);
		}

		public static void Run16(IBlockCipher E, ref uint B0, ref uint B1, ref uint B2, ref uint B3)
		{
			byte[] b = new byte[16];
			Put(B0, b, 0); Put(B1, b, 4); Put(B2, b, 8); Put(B3, b, 12);
			E.ProcessBlock(b, 0, b, 0);
			B0 = Take(b, 0); B1 = Take(b, 4); B2 = Take(b, 8); B3 = Take(b, 12);
		}
	}
}
