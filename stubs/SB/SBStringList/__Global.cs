// Stand-in for the crypto library's SBStringList unit: the string comparison the list picks by its case flag.
using System;

namespace SBStringList
{
	public sealed partial class __Global
	{
		/// <summary>Index 0 when the list ignores case, 1 when it is case-sensitive.</summary>
		public static readonly StringComparison[] BoolStringCompareOption = { StringComparison.OrdinalIgnoreCase, StringComparison.Ordinal };
	}
}
