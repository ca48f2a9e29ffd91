namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// Error raised by the built-in symmetric ciphers (bad key material, mode or algorithm).
	/// </summary>
	public class EElSymmetricCryptoError : SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError
	{
		public EElSymmetricCryptoError(string Message) : base(Message)
		{
		}
	}
}
