namespace SBHMAC {

	public class Unit : __Global {
		public Unit() {
		}
	}

	/* HMAC-MD5 context. */
	public struct TMACMD5Context {

		public void Initialize() {

			// Initialize must run before use: a default struct has null arrays. Pads and buffer
			// hold one 64-byte MD5 block.
			NKey = new byte[64];
			iKey = new byte[64];
			// The outer pad gets 16 extra bytes, room to append the 16-byte inner MD5 digest.
			oKey = new byte[80];
			Buffer = new byte[64];
		}
		public byte[] NKey;
		/* secret key */
		public byte[] iKey;
		/* inner pad  */
		public byte[] oKey;
		/* outer pad  */
		public uint Size;
		/* file size in bytes */
		public byte[] Buffer;
		/* underlying file buffer (64 bytes) */
		public uint BufSize;
		/* amt of bytes in Buffer */
		public uint A; public uint B; public uint C;
		public uint D;
		/* IV */
	}

	/* HMAC-SHA1 context. */
	public struct TMACSHA1Context {

		public void Initialize() {

			NKey = new byte[64];
			iKey = new byte[64];
			// The outer pad gets 20 extra bytes, room to append the 20-byte inner SHA-1 digest.
			oKey = new byte[84];
			Buffer = new byte[64];
		}
		public byte[] NKey;
		/* secret key */
		public byte[] iKey;
		/* inner pad */
		public byte[] oKey;
		/* outer pad */
		public uint Size;
		/* file size in bytes */
		public byte[] Buffer;
		/* underlying file buffer (64 bytes) */
		public uint BufSize;
		/* amt of bytes in Buffer */
		public uint A; public uint B; public uint C;
		/// <summary>
		/// A to E hold the five 32-bit SHA-1 chaining words.
		/// </summary>
		public uint D; public uint E;
		/* IV */
	}

	/* HMAC-SHA256 context. */
	public struct TMACSHA256Context {

		public void Initialize() {

			// SHA-256 works on 64-byte blocks, so the outer pad is one block long.
			oKey = new byte[64];
			Ctx.Initialize();
		}
		public byte[] oKey;
		/* outer pad */
		public SBSHA2.TSHA256Context Ctx;
		/* underlying Hash context */
	}

	/* HMAC-SHA384 and HMAC-SHA512 context. */
	public struct TMACSHA512Context {

		public void Initialize() {

			// SHA-384 and SHA-512 share a 128-byte block, so one context type serves both.
			oKey = new byte[128];
			Ctx.Initialize();
		}
		public byte[] oKey;
		/* outer pad */
		public SBSHA2.TSHA512Context Ctx;
		/* underlying Hash context */
	}
}
