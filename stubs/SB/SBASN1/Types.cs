// Stand-in for the crypto library's SBASN1 unit: the callback types the stream writer names.
namespace SBASN1
{
	/// <summary>Writes Size bytes of Data to the output Stream.</summary>
	public delegate void asn1tWriteFunc(byte[] Stream, byte[] Data, int Size, int Reserved);

	/// <summary>Receives each tag that asn1ParseStream reads.</summary>
	public delegate void asn1tCallBackFunc(object Sender, short TagType, bool TagConstrained, byte[] Tag, int TagSize, long Size, byte[] Data, int BitRest, ref SBUtils.TSBBoolean Valid);
}

namespace SBASN1
{
	/// <summary>The tag numbers the files read through this unit; they are the tree unit's own.</summary>
	public partial class __Global
	{
		public const int SB_ASN1_INTEGER = SBASN1Tree.__Global.SB_ASN1_INTEGER;
		public const int SB_ASN1_OCTETSTRING = SBASN1Tree.__Global.SB_ASN1_OCTETSTRING;
		public const int SB_ASN1_OBJECT = SBASN1Tree.__Global.SB_ASN1_OBJECT;
		public const int SB_ASN1_SEQUENCE = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
	}
}
