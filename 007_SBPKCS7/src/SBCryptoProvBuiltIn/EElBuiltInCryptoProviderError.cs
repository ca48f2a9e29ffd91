namespace SBCryptoProvBuiltIn
{
	/// <summary>
	/// Error raised by the built-in crypto provider.
	/// </summary>
	public class EElBuiltInCryptoProviderError : SBCryptoProv.EElCryptoProviderError
	{
		public EElBuiltInCryptoProviderError(string Message) : base(Message)
		{
		}
	}
}
