// Stand-in for the crypto library's SBX509Ext.TElOtherName: the otherName form of a general name (type OID and value).
using SBUtils;

namespace SBX509Ext
{
	public class TElOtherName : TSBDisposableBase
	{
		protected internal byte[] FOID;
		protected internal byte[] FValue;

		public byte[] OID
		{
			get { return FOID; }
			set { FOID = SBUtils.__Global.CloneBuffer(value); }
		}

		public byte[] Value
		{
			get { return FValue; }
			set { FValue = SBUtils.__Global.CloneBuffer(value); }
		}
	}
}
