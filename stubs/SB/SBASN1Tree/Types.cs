// Stand-in for the crypto library's SBASN1Tree unit: the enumerations its tag classes name.
namespace SBASN1Tree
{
	public enum TSBASN1DataSourceType
	{
		dstBuffer, dstStream, dstVirtual
	}

	public enum TSBASN1StreamAccess
	{
		saStoreStream, saReadStream
	}
}
