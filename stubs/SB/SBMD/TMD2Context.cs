// Stands in for the crypto library's MD2 state record (SBMD).
namespace SBMD
{
	public struct TMD2Context
	{
		public long Size;
		public byte[] Buffer;
		public uint BufSize;
		public byte[] Checksum;
		public byte[] State;
	}
}
