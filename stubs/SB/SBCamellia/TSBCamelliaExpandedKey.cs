// Stands in for the crypto library's Camellia key schedule type (SBCamellia): the key bytes and direction, with engines bound to it.
namespace SBCamellia
{
	public class TSBCamelliaExpandedKey
	{
		public byte[] Key;
		public bool Encrypt;
	}
}
