// Stands in for the crypto library's RIPEMD-160 state record (SBRIPEMD).
namespace SBRIPEMD
{
	public struct TRMD160Context
	{
		public uint h1, h2, h3, h4, h5;
		public byte[] Buffer;
		public uint BufSize;
		public uint MessageSizeLo, MessageSizeHi;
	}
}
