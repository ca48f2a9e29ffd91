// Stand-in for the crypto library's SBASN1 tag numbers that the X.509 extension classes name (class bits apart).
namespace SBASN1
{
	public partial class __Global
	{
		public const int ASN1OBJECT = 0x06;
		public const int ASN1SEQUENCE = 0x10;
		public const int ASN1SET = 0x11;
		public const int ASN1CONSTRUCTED = 0x20;
	}
}
