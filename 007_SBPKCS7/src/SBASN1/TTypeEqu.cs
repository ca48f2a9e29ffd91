/*
 * Holds a pair of tagged byte values, each with a type code and length; the constructor allocates
 * arrays of exactly TagSize1 and TagSize2 bytes and fills them from the given arrays through Move.
 */
using System;
using SBASN1;
using SBUtils;
namespace SBASN1 {
internal class TTypeEqu
{
	public TTypeEqu( Int16 aTagType1, byte[] aTag1, int aTagSize1,
      Int16 aTagType2, byte[] aTag2, int aTagSize2)
	{
		TagType1 = aTagType1;
		TagType2 = aTagType2;
		TagSize1 = aTagSize1;
		TagSize2 = aTagSize2;
		Tag1 = new byte[TagSize1];
		Tag2 = new byte[TagSize2];
		SBUtils.__Global.Move(aTag1, 0, Tag1, 0, TagSize1);
		SBUtils.__Global.Move(aTag2, 0, Tag2, 0, TagSize2);
	}
    public Int16 TagType1;
    public Int16 TagType2;
    public byte[] Tag1;
    public byte[] Tag2;
    public Int32 TagSize1;
    public Int32 TagSize2;
}
}
