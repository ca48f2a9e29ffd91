/*
 * Declares allocate and free callbacks over byte arrays that take an application data argument,
 * plus an internal delegate with no parameters.
 */
using System;

using SBUtils;
using SBConstants;


namespace SBZCommonUnit
{
	public delegate byte[] TAlloc(byte[] AppData, Int32 Items, Int32 Size);
	public delegate void TFree(byte[] AppData, byte[] Block);
	
	internal delegate void voidpf();
}
