/*
 * Plain mutable struct holding a Tail buffer, its size and an alphabet flag.
 */
#pragma warning disable 1573, 1591

namespace SBEncoding
{



public struct TSBBase32Context
{
    public byte[] Tail;
    public int TailSize;
    public bool UseExtAlphabet;
}


}	// namespace SBEncoding

#pragma warning restore 1573, 1591
