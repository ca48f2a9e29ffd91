/*
 * Creates SASL client objects by mechanism name and holds the SASL error codes, numbered upward
 * from SB_SASL_ERROR_BASE.
 */
using SBStringList;
using SBUtils;
namespace SBSASL {
public class __Global {
  // Error code base
  public const int SB_SASL_ERROR_BASE = 47696;

  public const int SB_SASL_CRAM_ERROR_EMPTY_CHALLENGE = 47697;
  public const int SB_SASL_CRAM_ERROR_INVALID_CHALLENGE = 47698;
  public const int SB_SASL_DIGEST_ERROR_INVALID_CHALLENGE = 47699;
  public const int SB_SASL_DIGEST_ERROR_INVALID_REALM = 47700;
  public const int SB_SASL_DIGEST_ERROR_PARAMETER_NOT_SPECIFIED = 47701;

// Creates an SASL client.
// Mechanism - name of the mechanism to use.

  public static TElSASLClient CreateSASLClient(string Mechanism) {
    string LMechanism;
    TElSASLClient result = null;
    if (Mechanism == null) return result;
    // Matching is case-insensitive through ToUpper. Only PLAIN, LOGIN and CRAM-MD5 are recognised;
    // any other name, or null, returns null.
    LMechanism = Mechanism.ToUpper();
    if (LMechanism == "PLAIN") result = new TElSASLPlainClient(); else if (LMechanism == "LOGIN") result = new TElSASLLoginClient(); else if (LMechanism == "CRAM-MD5") result = new TElSASLCRAMMD5Client();
    return result;
  }

  public static TElSASLClient CreateSASLClient(string[] Mechanisms) {
    int pos;
    TElSASLClient result = null;
    int i1 = (Mechanisms != null ? Mechanisms.Length : 0) - 1;
    // Returns the client for the first supported name in list order. Null elements are skipped,
    // and a null or empty array yields null.
    for (pos = 0; pos <= i1; pos = pos + 1) {
      result = CreateSASLClient(Mechanisms[pos]);
      if (result != null) return result;
    }
    return result;
  }

}

public class Unit : __Global {
}

} /* namespace SBSASL */
