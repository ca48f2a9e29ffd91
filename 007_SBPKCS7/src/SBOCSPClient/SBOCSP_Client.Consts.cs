/*
 * Declares a callback that gets a URL with request and reply streams and reports success through a
 * ref flag.
 */
using SBUtils;
using SBConstants;


namespace SBOCSPClient
{
	public delegate void TSBOCSPValidationNeededEvent(object Sender, string URL, System.IO.Stream RequestStream, System.IO.Stream ReplyStream, ref TSBBoolean Succeeded);
}
