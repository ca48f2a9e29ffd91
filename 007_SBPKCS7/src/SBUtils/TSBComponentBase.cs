/*
 * TSBComponentBase
 */

namespace SBUtils
{
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	/// <summary>
	/// Adds only a free-form Tag to the disposable base.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TSBComponentBase : TSBDisposableBase
	{
		// base class for much of components in this package.
		// The sole feature is for Tagging components
		private object FTag;

		public TSBComponentBase()
			: base()
		{
		}

		/// <summary>
		/// Stored as given; this class never reads it.
		/// </summary>
		public object Tag
		{
			get
			{
				return FTag;
			}
			set
			{
				FTag = value;
			}
		}
	}
}
