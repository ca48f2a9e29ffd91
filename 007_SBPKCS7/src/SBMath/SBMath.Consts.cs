/*
 * Declares a progress callback that takes one untyped data argument and returns a bool.
 */
using SBUtils;
using SBConstants;


namespace SBMath
{
	public delegate bool TSBMathProgressFunc(object Data);
	
}
