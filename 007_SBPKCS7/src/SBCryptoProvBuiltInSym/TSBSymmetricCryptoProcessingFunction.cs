namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// One mode's block routine (ECB, CBC, CTR...), chosen when encryption or decryption starts.
	/// </summary>
	public delegate void TSBSymmetricCryptoProcessingFunction(byte[] Buffer, int InIndex, ref byte[] OutBuffer, int OutIndex, int Size);
}
