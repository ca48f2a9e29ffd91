namespace SBCryptoProv
{
	/// <summary>
	/// Raised when a provider creates or destroys one of its objects (a key, a context...).
	/// </summary>
	public delegate void TSBCryptoProviderObjectEvent(object Sender, object Obj);
}
