namespace SBCryptoProvBuiltInPKI
{
	public enum TSBBuiltInPublicKeyOperation
	{
		pkoEncrypt, pkoDecrypt, pkoSign, pkoSignDetached, pkoVerify, pkoVerifyDetached
	}
}
