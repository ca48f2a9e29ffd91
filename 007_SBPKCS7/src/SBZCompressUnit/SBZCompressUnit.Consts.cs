/*
 * Declares a compression step callback that takes the state and the flush value by ref and returns
 * a byte.
 */
using SBUtils;
using SBConstants;


namespace SBZCompressUnit
{
	public delegate byte compress_func(ref internal_state_s s, ref int flush);
	
}
