// Stand-in for the crypto library's SBX509Ext.TElPermanentIdentifier: the permanent identifier otherName (RFC 4043).
using SBUtils;

namespace SBX509Ext
{
	public class TElPermanentIdentifier : TSBDisposableBase
	{
		protected internal byte[] FPermanentIdentifier;
		protected internal byte[] FAssigner;

		public byte[] PermanentIdentifier
		{
			get { return FPermanentIdentifier; }
			set { FPermanentIdentifier = SBUtils.__Global.CloneBuffer(value); }
		}

		public byte[] Assigner
		{
			get { return FAssigner; }
			set { FAssigner = SBUtils.__Global.CloneBuffer(value); }
		}
	}
}
