/*
 * Declares an internal enum whose only member is rkHK.
 */
using SBUtils;
using SBConstants;


namespace SBLicenseManager
{
	internal enum TSBLicenseKeyRegKey
	{
		rkHK
	}
	
}
