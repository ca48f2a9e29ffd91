/*
 * Maps one certificate extension (OID, criticality flag and raw content) onto the matching slot of
 * a shared TElCertificateExtensions object. The constructor stores that target and a strict flag.
 * ParseExtension is then called once per extension, and the Extensions property hands back the
 * same object. A recognized OID selects that object's existing extension and ORs a distinct bit
 * into Included. Any other OID gets a new generic extension appended to FOtherList, and the
 * content is then stored on whichever extension was chosen.
 */
using SBCustomCertStorage;
using SBPEM;
using SBRDN;
using SBUtils;
using SBX509;
using SBASN1;
using SBASN1Tree;
using SBPublicKeyCrypto;
using SBDSA;
using SBConstants;
using System.Security.Cryptography;



namespace SBX509Ext {
	/* TElExtensionReader */
public class TElExtensionReader
{
	/// <summary>
	/// Target that every ParseExtension call writes into; the reader fills this object but does not
	/// create it.
	/// </summary>
	private TElCertificateExtensions FCertificateExtensions;
	/// <summary>
	/// When true, a critical flag on any of the four extensions checked below raises an error, and
	/// so does a failure to store a critical extension's content.
	/// </summary>
	private bool FStrictMode;
	public TElExtensionReader( TElCertificateExtensions Exts , bool StrictMode )
	{
		FCertificateExtensions = Exts;
		FStrictMode = StrictMode;
	}

	/// <summary>
	/// Works as a first-match if/else chain on OID, so the order of the branches matters only if
	/// two constants share a value. A second OID for an extension already seen reuses the same
	/// object and overwrites its Critical, Value and OID.
	/// </summary>
	public void ParseExtension( byte[] OID , bool Critical , byte[] Content )
	{
		TElCustomExtension exten;
		// Both the named constant and a second literal byte form select BasicConstraints.
		if ( ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_BASIC_CONSTRAINTS ) )
			|| ( SBUtils.__Global.CompareContent( OID , (SBUtils.TBufferTypeConst)"U\u001D\n" ) ) )
		{
			exten = FCertificateExtensions.BasicConstraints;
			// Included bits are distinct powers of two, from 1 up to 8388608, so each recognized
			// extension sets its own flag. Example: BasicConstraints (256) followed by KeyUsage
			// (4) gives Included = 260.
			FCertificateExtensions.Included = FCertificateExtensions.Included | 256;
		}
		else if ( ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER ) )
			|| ( SBUtils.__Global.CompareContent( OID , (SBUtils.TBufferTypeConst)"U\u001D\u0001" ) ) )
		{
			exten = FCertificateExtensions.AuthorityKeyIdentifier;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 1;
			// The Included bit is set before this check, so a strict-mode rejection still leaves
			// the flag set.
			if ( ( FStrictMode ) && ( Critical ) )
				throw new EElCertificateError( "Non-critical extension is marked as critical" );
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_SUBJECT_KEY_IDENTIFIER ) )
		{
			exten = FCertificateExtensions.SubjectKeyIdentifier;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 2;
			if ( ( FStrictMode ) && ( Critical ) )
				throw new EElCertificateError( "Non-critical extension is marked as critical" );
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_KEY_USAGE ) )
		{
			exten = FCertificateExtensions.KeyUsage;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 4;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_PRIVATE_KEY_USAGE_PERIOD ) ) {
			exten = FCertificateExtensions.PrivateKeyUsagePeriod;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 8;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_CERTIFICATE_POLICIES ) )
		{
			exten = FCertificateExtensions.CertificatePolicies;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 16;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_POLICY_MAPPINGS ) )
		{
			exten = FCertificateExtensions.PolicyMappings;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 32;
			if ( ( FStrictMode ) && ( Critical ) )
				throw new EElCertificateError( "Non-critical extension is marked as critical" );
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_POLICY_CONSTRAINTS ) )
		{
			exten = FCertificateExtensions.PolicyConstraints;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 1024;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_EXTENDED_KEY_USAGE ) ) {
			exten = FCertificateExtensions.ExtendedKeyUsage;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 2048;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_AUTHORITY_INFORMATION_ACCESS ) )
		{
			exten = FCertificateExtensions.AuthorityInformationAccess;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 8192;
			if ( ( FStrictMode ) && ( Critical ) )
				throw new EElCertificateError( "Non-critical extension is marked as critical" );
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NAME_CONSTRAINTS ) )
		{
			exten = FCertificateExtensions.NameConstraints;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 512;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_CRL_DISTRIBUTION_POINTS ) )
		{
			exten = FCertificateExtensions.CRLDistributionPoints;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 4096;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_ISSUER_ALTERNATIVE_NAME ) )
		{
			exten = FCertificateExtensions.IssuerAlternativeName;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 128;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_SUBJECT_ALTERNATIVE_NAME ) )
		{
			exten = FCertificateExtensions.SubjectAlternativeName;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 64;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_CERT_TYPE ) )
		{
			exten = FCertificateExtensions.NetscapeCertType;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 16384;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_BASE_URL ) )
		{
			exten = FCertificateExtensions.NetscapeBaseURL;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 32768;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_REVOKE_URL ) )
		{
			exten = FCertificateExtensions.NetscapeRevokeURL;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 65536;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_CA_REVOKE_URL ) )
		{
			exten = FCertificateExtensions.NetscapeCARevokeURL;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 131072;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_RENEWAL_URL ) )
		{
			exten = FCertificateExtensions.NetscapeRenewalURL;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 262144;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_CA_POLICY ) )
		{
			exten = FCertificateExtensions.NetscapeCAPolicy;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 524288;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_SERVER_NAME ) )
		{
			exten = FCertificateExtensions.NetscapeServerName;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 1048576;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_NETSCAPE_COMMENT ) )
		{
			exten = FCertificateExtensions.NetscapeComment;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 2097152;
		}
		else if ( SBUtils.__Global.CompareContent( OID , SBUtils.__Global.SB_CERT_OID_COMMON_NAME ) )
		{
			exten = FCertificateExtensions.CommonName;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 4194304;
		}
		else if ( SBUtils.__Global.CompareContent( OID , __Global.SB_CERT_OID_SUBJECT_DIRECTORY_ATTRIBUTES ) )
		{
			exten = FCertificateExtensions.SubjectDirectoryAttributes;
			FCertificateExtensions.Included = FCertificateExtensions.Included | 8388608;
		}
		else
		{
			// Unrecognized OIDs never touch Included. Each call adds a new entry, so a repeated
			// unknown OID is listed twice.
			exten = new TElCustomExtension();
			FCertificateExtensions.FOtherList.Add( exten );
		}
		// Recognized branches read an existing property. If that property returns null, the
		// extension is skipped silently.
		if ( exten != null )
		{
			// Critical is set before Value, so it is kept even if storing the content fails.
			exten.Critical = Critical;
			try
			{
				// Assigning Value can throw, presumably while the content is being decoded; the
				// catch below decides whether that failure propagates.
				exten.Value = Content;
			}
			catch
			{
				// Only a critical extension in strict mode rethrows, and then OID is left unset.
				// In every other case the failure is swallowed, the extension keeps its previous
				// Value, and OID is still assigned.
				if ( ( Critical ) && ( FStrictMode ) )
					throw;
			}
			// OID is recorded last, so for unknown extensions it is the only place where the
			// identifier is stored.
			exten.OID = OID;
		}
	}

	/// <summary>
	/// Returns the same object passed to the constructor, now holding every extension parsed so
	/// far.
	/// </summary>
	public TElCertificateExtensions Extensions { get { return FCertificateExtensions; } }
}
}
