// Stand-in for the crypto library's SBASN1 unit: the callback types the stream writer names.
namespace SBASN1
{
	/// <summary>Writes Size bytes of Data to the output Stream.</summary>
	public delegate void asn1tWriteFunc(byte[] Stream, byte[] Data, int Size, int Reserved);

	/// <summary>Receives each tag that asn1ParseStream reads.</summary>
	public delegate void asn1tCallBackFunc(object Sender, short TagType, bool TagConstrained, byte[] Tag, int TagSize, long Size, byte[] Data, int BitRest, ref SBUtils.TSBBoolean Valid);
}
