/*
 * Declares a delegate for a method that takes no parameters and returns nothing.
 */
using SBUtils;
using SBConstants;


namespace SBThreading
{
	public delegate void TThreadMethod();
	
}
