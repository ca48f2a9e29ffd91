/*
 * Declares the kinds of X.509 general name, with gnUnknown placed before gnPermanentIdentifier.
 */
using SBUtils;
using SBConstants;

namespace SBX509Ext
{
	public enum TSBGeneralName
	{
		gnRFC822Name, gnDNSName, gnDirectoryName, gnEdiPartyName, gnUniformResourceIdentifier, 
		gnIPAddress, gnRegisteredID, gnOtherName, gnUnknown, gnPermanentIdentifier

	}
}
