namespace SBCryptoProvBuiltInSym
{
	public enum TSBBuiltInSymmetricCipherPadding
	{
		cpNone, cpPKCS5
	}
}
