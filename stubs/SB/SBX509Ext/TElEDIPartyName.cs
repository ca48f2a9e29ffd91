// Stand-in for the crypto library's SBX509Ext.TElEDIPartyName: the ediPartyName form of a general name.
using SBUtils;

namespace SBX509Ext
{
	public class TElEDIPartyName : TSBDisposableBase
	{
		protected internal string FNameAssigner = "";
		protected internal string FPartyName = "";

		public string NameAssigner
		{
			get { return FNameAssigner; }
			set { FNameAssigner = value; }
		}

		public string PartyName
		{
			get { return FPartyName; }
			set { FPartyName = value; }
		}
	}
}
