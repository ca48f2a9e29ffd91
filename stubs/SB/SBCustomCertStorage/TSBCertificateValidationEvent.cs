// Stand-in for the crypto library's TSBCertificateValidationEvent: asks the handler to judge a certificate.
using SBUtils;
using SBX509;

namespace SBCustomCertStorage
{
	public delegate void TSBCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, ref TSBCertificateValidity Validity, ref int Reason, ref TSBBoolean DoContinue);
}
