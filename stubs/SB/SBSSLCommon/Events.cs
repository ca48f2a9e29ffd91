// Stands in for the library's SBSSLCommon unit (not shipped): the event types of its SSL/TLS clients that the HTTPS client raises.
using SBUtils;
using SBX509;

namespace SBSSLCommon
{
	public delegate void TSBDataEvent(object Sender, byte[] Buffer);

	public delegate void TSBCertificateValidateEvent(object Sender, TElX509Certificate X509Certificate, ref TSBBoolean Validate);
}
