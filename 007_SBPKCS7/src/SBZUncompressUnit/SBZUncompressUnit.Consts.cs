/*
 * Declares an internal enum of code table kinds and a public enum of the states an inflate decoder
 * moves through.
 */
using SBUtils;
using SBConstants;


namespace SBZUncompressUnit
{
	internal enum codetype
	{
		CODES, LENS, DISTS
	}
	
	public enum inflate_mode
	{
		HEAD, DICTID, DICT, TYPEB, TYPEDO, STORED, COPY, TABLE, 
		LENLENS, CODELENS, LEN, LENEXT, DIST, DISTEXT, MATCH, LIT, 
		CHECK, DONE, BAD, MEM, SYNC
	}
	
}
