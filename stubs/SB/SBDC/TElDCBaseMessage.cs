// Stand-in for the constructor of the crypto library's SBDC.TElDCBaseMessage that its file calls and does not hold:
// a message made in reply to another keeps its own copy of that original.
namespace SBDC
{
	public partial class TElDCBaseMessage
	{
		public TElDCBaseMessage(TElDCBaseMessage OrigMessage) : this()
		{
			FOriginalMessage = OrigMessage == null ? null : OrigMessage.Clone();
		}
	}
}
