/*
 * Declares an empty Unit class in SBEncoding whose only content is its base, __Global.
 */
#pragma warning disable 1573, 1591

namespace SBEncoding
{



[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class Unit : __Global
{
}

}	// namespace SBEncoding

#pragma warning restore 1573, 1591
