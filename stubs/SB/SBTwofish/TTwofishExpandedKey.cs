// Stands in for the crypto library's Twofish key schedule type (SBTwofish): the key bytes, with engines bound to it.
namespace SBTwofish
{
	public class TTwofishExpandedKey
	{
		public byte[] Key;
	}
}
