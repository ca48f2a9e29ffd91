/*
 * Installs the UTF-8/UTF-16 converter as SBUtils' global string converter when Initialize is
 * called.
 */
using SBUtils;

namespace SBUnicode {
using System.Runtime.InteropServices;
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
		public static void Initialize() 
		{
			SBUtils.__Global.SetGlobalConverter(new TElUnicodeConverter());
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : SBUnicode.__Global
	{
	}
}
