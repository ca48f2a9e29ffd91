/*
 * Exposes the members of its __Global base under the name Unit and adds nothing of its own.
 */
using System.Runtime.InteropServices;

namespace SBPKCS7
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{

	}

	
}
