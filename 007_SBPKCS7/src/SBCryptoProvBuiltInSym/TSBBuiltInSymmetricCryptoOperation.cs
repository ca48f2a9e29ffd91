namespace SBCryptoProvBuiltInSym
{
	public enum TSBBuiltInSymmetricCryptoOperation
	{
		coNone, coEncryption, coDecryption
	}
}
