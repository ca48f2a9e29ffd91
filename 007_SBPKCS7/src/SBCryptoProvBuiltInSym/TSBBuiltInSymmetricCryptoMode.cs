namespace SBCryptoProvBuiltInSym
{
	public enum TSBBuiltInSymmetricCryptoMode
	{
		cmDefault, cmECB, cmCBC, cmCTR, cmCFB8, cmGCM, cmCCM
	}
}
