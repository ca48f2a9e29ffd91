/*
 * Declares an output callback that gets a buffer, its size and a caller parameter, and returns a
 * bool.
 */
using System;

using SBUtils;
using SBConstants;


namespace SBZlib
{
	public delegate bool TSBZLibOutputFunc(byte[] Buffer, Int32 Size, object Param);
}
