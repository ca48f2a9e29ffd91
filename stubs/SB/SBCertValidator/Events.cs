// Stand-in for the event types of the crypto library's SBCertValidator unit (TElX509CertificateValidator's events).
using SBUtils;
using SBX509;
using SBX509Ext;
using SBCRL;
using SBCRLStorage;
using SBOCSPClient;

namespace SBCertValidator
{
	public delegate void TSBCRLRetrievedEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, TElCertificateRevocationList CRL);

	public delegate void TSBCRLNeededEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs);

	public delegate void TSBBeforeCRLRetrieverUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever);

	public delegate void TSBBeforeOCSPClientUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, string OCSPLocation, ref TElOCSPClient OCSPClient);

	public delegate void TSBBeforeCertificateValidationEvent(object Sender, TElX509Certificate Certificate);

	public delegate void TSBAfterCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TSBCertificateValidity Validity, ref int Reason, ref TSBBoolean DoContinue);

	public delegate void TSBCACertificateNeededEvent(object Sender, TElX509Certificate Certificate, ref TElX509Certificate CACertificate);

	public delegate void TSBAfterCRLUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElCertificateRevocationList CRL);

	public delegate void TSBAfterOCSPResponseUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response);

	public delegate void TSBCertificateValidatorCRLErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElCustomCRLRetriever Retriever, int ErrorCode);

	public delegate void TSBCertificateValidatorOCSPErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElOCSPClient Client, int ErrorCode);

	/// <summary>The side of an SSL connection a certificate is validated for.</summary>
	public enum TSBHostRole
	{
		hrServer, hrClient, hrBoth
	}
}
