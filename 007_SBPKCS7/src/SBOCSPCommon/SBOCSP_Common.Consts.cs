/*
 * Declares OCSP event callbacks that pass data in and let the handler return results through ref
 * parameters.
 */
using System;

using SBUtils;
using SBConstants;


namespace SBOCSPCommon
{
	/// <summary>
	/// The certificate identifiers arrive as byte arrays, and the handler fills in status, reason
	/// and the three times through ref.
	/// </summary>
	public delegate void TSBCertificateOCSPCheckEvent(object Sender, byte[] HashAlgOID, byte[] IssuerNameHash, byte[] IssuerKeyHash, byte[] CertificateSerial, ref short CertStatus, ref int Reason, ref DateTime RevocationTime, ref DateTime ThisUpdate, ref DateTime NextUpdate);
	
	public delegate void TSBOCSPCertificateNeededEvent(object Sender, ref SBX509.TElX509Certificate Certificate);
	
	public delegate void TSBOCSPSignatureValidateEvent(object Sender, ref TSBBoolean Valid);
	
}
