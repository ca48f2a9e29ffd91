// Stands in for the MD2 part of the crypto library's SBMD unit (RFC 1319), kept in its state record.
using SBUtils;

namespace SBMD
{
	public partial class __Global
	{
		static byte[] MD2S;

		/// <summary>RFC 1319's permutation of 0..255 built from pi's digits, as BouncyCastle's MD2 holds it.</summary>
		static byte[] PiSubst()
		{
			if (MD2S == null)
				MD2S = (byte[])typeof(Org.BouncyCastle.Crypto.Digests.MD2Digest)
					.GetField("S", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			return MD2S;
		}

		static void MD2Block(ref TMD2Context Ctx, byte[] Block)
		{
			byte[] s = PiSubst();
			byte[] x = new byte[48];
			System.Array.Copy(Ctx.State, x, 16);
			for (int i = 0; i < 16; i++)
			{
				x[16 + i] = Block[i];
				x[32 + i] = (byte)(Ctx.State[i] ^ Block[i]);
			}
			int t = 0;
			for (int j = 0; j < 18; j++)
			{
				for (int k = 0; k < 48; k++)
					t = x[k] ^= s[t];
				t = (t + j) & 0xFF;
			}
			System.Array.Copy(x, Ctx.State, 16);
			byte l = Ctx.Checksum[15];
			for (int i = 0; i < 16; i++)
				l = Ctx.Checksum[i] ^= s[Block[i] ^ l];
		}

		public static void InitializeMD2(ref TMD2Context Context)
		{
			Context.Size = 0;
			Context.Buffer = new byte[16];
			Context.BufSize = 0;
			Context.Checksum = new byte[16];
			Context.State = new byte[16];
		}

		public static void HashMD2(ref TMD2Context Context, byte[] Chunk, int Start, int Count)
		{
			Context.Size += Count;
			for (int i = Start; i < Start + Count; i++)
			{
				Context.Buffer[Context.BufSize++] = Chunk[i];
				if (Context.BufSize == 16)
				{
					MD2Block(ref Context, Context.Buffer);
					Context.BufSize = 0;
				}
			}
		}

		public static TMessageDigest128 FinalizeMD2(ref TMD2Context Context)
		{
			byte pad = (byte)(16 - Context.BufSize);
			for (uint i = Context.BufSize; i < 16; i++)
				Context.Buffer[i] = pad;
			MD2Block(ref Context, Context.Buffer);
			MD2Block(ref Context, (byte[])Context.Checksum.Clone());
			byte[] s = Context.State;
			return new TMessageDigest128(System.BitConverter.ToUInt32(s, 0), System.BitConverter.ToUInt32(s, 4), System.BitConverter.ToUInt32(s, 8), System.BitConverter.ToUInt32(s, 12));
		}
	}
}
