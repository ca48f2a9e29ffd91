namespace SBCryptoProvBuiltIn
{
	public enum TSBBuiltInCryptoContextType
	{
		cctUndefined, cctSymCrypto, cctHash, cctPKICrypto
	}
}
