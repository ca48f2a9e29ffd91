namespace SBCryptoProvBuiltIn
{
	public enum TSBBuiltInCryptoContextOperation
	{
		ccoUndefined, ccoEncrypt, ccoDecrypt, ccoSign, ccoSignDetached, ccoVerify, ccoVerifyDetached, ccoHash
	}
}
