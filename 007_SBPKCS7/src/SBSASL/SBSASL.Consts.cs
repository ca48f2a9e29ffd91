/*
 * Declares SASL callbacks and security levels. One callback gets a string list of options, and the
 * other must assign a named value, because its parameter is out.
 */
using SBUtils;
using SBConstants;


namespace SBSASL
{
	public delegate void TSBSASLChallengeEvent(SBStringList.TElStringList Options);
	
	public delegate void TSBSASLGetValueEvent(string Name, out string Value);
	
	public enum TSBSASLSecurityLevel
	{
		saslAuthOnly, saslAuthIntegrity, saslAuthConfidentiality
	}
	
}
