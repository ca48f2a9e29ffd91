using SBUtils;
using SBConstants;


namespace SBTSPClient
{
	public delegate void TSBTSPBeforeSignEvent(object Sender, object Signer);
	
	/// <summary>
	/// The handler obtains a timestamp reply for the request stream, writes it into ReplyStream,
	/// and sets Succeeded.
	/// </summary>
	public delegate void TSBTimestampNeededEvent(object Sender, System.IO.Stream RequestStream, System.IO.Stream ReplyStream, ref TSBBoolean Succeeded);
}
