// Stand-in for the crypto library's SBX509.TPVKHeader: the header of a PVK private-key file (six little-endian DWORDs).
namespace SBX509
{
	public struct TPVKHeader
	{
		public uint magic;
		public uint reserved;
		public uint keytype;
		public uint encrypted;
		public uint saltlen;
		public uint keylen;
	}
}
