// Stands in for the crypto library's Rabbit stream cipher unit (SBRabbit): RFC 4503, which BouncyCastle lacks.
namespace SBRabbit
{
	public class __Global
	{
		static readonly uint[] A = { 0x4D34D34D, 0xD34D34D3, 0x34D34D34, 0x4D34D34D, 0xD34D34D3, 0x34D34D34, 0x4D34D34D, 0xD34D34D3 };

		static uint Rotl(uint X, int N) { return (X << N) | (X >> (32 - N)); }

		static uint G(uint U)
		{
			ulong h = (ulong)U * U;
			return (uint)h ^ (uint)(h >> 32);
		}

		static void NextState(uint[] X, uint[] C, ref uint Carry)
		{
			for (int i = 0; i < 8; i++)
			{
				ulong t = (ulong)C[i] + A[i] + Carry;
				C[i] = (uint)t;
				Carry = (uint)(t >> 32);
			}
			uint[] g = new uint[8];
			for (int i = 0; i < 8; i++)
				g[i] = G(X[i] + C[i]);
			X[0] = g[0] + Rotl(g[7], 16) + Rotl(g[6], 16);
			X[1] = g[1] + Rotl(g[0], 8) + g[7];
			X[2] = g[2] + Rotl(g[1], 16) + Rotl(g[0], 16);
			X[3] = g[3] + Rotl(g[2], 8) + g[1];
			X[4] = g[4] + Rotl(g[3], 16) + Rotl(g[2], 16);
			X[5] = g[5] + Rotl(g[4], 8) + g[3];
			X[6] = g[6] + Rotl(g[5], 16) + Rotl(g[4], 16);
			X[7] = g[7] + Rotl(g[6], 8) + g[5];
		}

		static uint Le(byte[] B, int Off) { return (uint)(B[Off] | (B[Off + 1] << 8) | (B[Off + 2] << 16) | (B[Off + 3] << 24)); }

		/// <summary>Key setup from a 16-byte key; the working state starts as the master state.</summary>
		public static void Rabbit_Init(ref Rabbit_Context Context, byte[] Key)
		{
			if (Context == null)
				Context = new Rabbit_Context();
			uint k0 = Le(Key, 0), k1 = Le(Key, 4), k2 = Le(Key, 8), k3 = Le(Key, 12);
			uint[] x = Context.MasterX, c = Context.MasterC;
			x[0] = k0; x[2] = k1; x[4] = k2; x[6] = k3;
			x[1] = (k3 << 16) | (k2 >> 16); x[3] = (k0 << 16) | (k3 >> 16);
			x[5] = (k1 << 16) | (k0 >> 16); x[7] = (k2 << 16) | (k1 >> 16);
			c[0] = Rotl(k2, 16); c[2] = Rotl(k3, 16); c[4] = Rotl(k0, 16); c[6] = Rotl(k1, 16);
			c[1] = (k0 & 0xFFFF0000) | (k1 & 0xFFFF); c[3] = (k1 & 0xFFFF0000) | (k2 & 0xFFFF);
			c[5] = (k2 & 0xFFFF0000) | (k3 & 0xFFFF); c[7] = (k3 & 0xFFFF0000) | (k0 & 0xFFFF);
			Context.MasterCarry = 0;
			for (int i = 0; i < 4; i++)
				NextState(x, c, ref Context.MasterCarry);
			for (int i = 0; i < 8; i++)
				c[i] ^= x[(i + 4) & 7];
			x.CopyTo(Context.X, 0);
			c.CopyTo(Context.C, 0);
			Context.Carry = Context.MasterCarry;
		}

		/// <summary>IV setup from the first 8 bytes of IV, starting again from the master state.</summary>
		public static void Rabbit_IVInit(ref Rabbit_Context Context, byte[] IV)
		{
			uint i0 = Le(IV, 0), i2 = Le(IV, 4);
			uint i1 = (i0 >> 16) | (i2 & 0xFFFF0000), i3 = (i2 << 16) | (i0 & 0xFFFF);
			uint[] iv = { i0, i1, i2, i3 };
			for (int i = 0; i < 8; i++)
			{
				Context.C[i] = Context.MasterC[i] ^ iv[i & 3];
				Context.X[i] = Context.MasterX[i];
			}
			Context.Carry = Context.MasterCarry;
			for (int i = 0; i < 4; i++)
				NextState(Context.X, Context.C, ref Context.Carry);
		}

		/// <summary>XORs Input (a whole number of 16-byte blocks) with the keystream into Output.</summary>
		public static void Rabbit_Cipher(ref Rabbit_Context Context, byte[] Input, ref byte[] Output)
		{
			if (Output == null || Output.Length < Input.Length)
				Output = new byte[Input.Length];
			uint[] x = Context.X;
			for (int off = 0; off + 16 <= Input.Length; off += 16)
			{
				NextState(x, Context.C, ref Context.Carry);
				uint[] s = { x[0] ^ (x[5] >> 16) ^ (x[3] << 16), x[2] ^ (x[7] >> 16) ^ (x[5] << 16),
					x[4] ^ (x[1] >> 16) ^ (x[7] << 16), x[6] ^ (x[3] >> 16) ^ (x[1] << 16) };
				for (int i = 0; i < 16; i++)
					Output[off + i] = (byte)(Input[off + i] ^ (s[i >> 2] >> ((i & 3) * 8)));
			}
		}
	}
}
