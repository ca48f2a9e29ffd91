/*
 * Declares a callback that gets a key alias, can set its password through the ref parameter and
 * returns a bool.
 */
using SBUtils;
using SBConstants;


namespace SBJKS
{
	public delegate bool TElJKSPasswordEvent(string Alias, ref string Password);
	
}
