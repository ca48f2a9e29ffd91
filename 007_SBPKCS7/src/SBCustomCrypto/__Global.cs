/*
 * Empty holder class for this namespace; its private constructor prevents any instances.
 */
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace SBCustomCrypto
{
	// Types
    [StructLayout(LayoutKind.Auto)]
	public sealed class __Global
	{
		private __Global() {  }
	}

} // Namespace
