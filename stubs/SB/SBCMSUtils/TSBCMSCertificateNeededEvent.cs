// Stand-in for the crypto library's SBCMSUtils.TSBCMSCertificateNeededEvent: asks for the certificate a lookup describes.
namespace SBCMSUtils
{
	public delegate void TSBCMSCertificateNeededEvent(object Sender, SBCustomCertStorage.TElCertificateLookup Lookup, ref SBX509.TElX509Certificate Certificate);
}
